/*
 * Defines the cells of the monthly home view. GiornoHome is one day slot holding an optional date,
 * a current-month flag, that day's events and internal documents, and a holiday flag.
 * SettimanaHome groups the days of one row together with its week number.
 */
using ZalbeZo.Models;

namespace ZalbeZo.ViewModels;

/// <summary>Giorno della vista mese: numero (vuoto per i giorni fuori dal mese) + eventi del giorno.</summary>
public class GiornoHome
{
    /// <summary>
    /// A null Data marks a padding cell, for which GiornoNumero is empty and EFestivo is false.
    /// </summary>
    public DateTime? Data { get; init; }
    public bool InMeseCorrente { get; init; }
    public string GiornoNumero => Data?.Day.ToString() ?? string.Empty;

    /// <summary>Festivo (domenica o festività nazionale), per evidenziarlo nel calendario.</summary>
    public bool EFestivo => Data.HasValue
        && (Data.Value.DayOfWeek == DayOfWeek.Sunday || FestivitaNazionali.EFestivoNazionale(Data.Value));
    /// <summary>
    /// Defaults to an empty array, so bindings never see null when the creator does not set it.
    /// </summary>
    public IReadOnlyList<Evento> Eventi { get; init; } = Array.Empty<Evento>();
    /// <summary>Documenti interni del giorno.</summary>
    public IReadOnlyList<DocumentoInterno> Comunicazioni { get; init; } = Array.Empty<DocumentoInterno>();
}

/// <summary>Una settimana della vista mese (giorni + numero settimana).</summary>
public class SettimanaHome
{
    /// <summary>
    /// The week number is supplied by whoever builds the week; it is not computed here.
    /// </summary>
    public int NumeroSettimana { get; init; }
    public IReadOnlyList<GiornoHome> Giorni { get; init; } = Array.Empty<GiornoHome>();
}
