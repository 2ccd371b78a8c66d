/*
 * A calendar event spanning whole days from DataInizio to DataFine. It carries copies of its
 * type's name and colour for display and a participant count compared against a minimum. The
 * read-only properties format the period and the participant ratio and flag events still under
 * their minimum.
 */
namespace ZalbeZo.Models;

/// <summary>
/// Evento del calendario.
///
/// Se DataFine = DataInizio l'evento è di una sola giornata.
///
/// `RicorrenzaEventoId` è NULL per un evento singolo.
/// </summary>
public class Evento
{
    public long Id { get; set; }

    /// <summary>
    /// The name and colour below are plain copies of the type's values; changing TipoEventoId alone
    /// does not update them.
    /// </summary>
    public long TipoEventoId { get; set; }

    /// <summary>Denormalizzato in lettura per il rendering (UI tabella).</summary>
    public string TipoEventoNome { get; set; } = string.Empty;

    /// <summary>Colore denormalizzato (es. "#DAECF8") per il rendering.</summary>
    public string TipoEventoColore { get; set; } = "#DAECF8";

    public string Titolo { get; set; } = string.Empty;
    public string? Descrizione { get; set; }

    /// <summary>Localita' dell'evento.</summary>
    public string? Luogo { get; set; }

    public DateTime DataInizio { get; set; }
    /// <summary>
    /// PeriodoTesto compares only the date parts, so differing times on the same day still show a
    /// single date.
    /// </summary>
    public DateTime DataFine { get; set; }

    /// <summary>
    /// SottoMinimo is true while NumPartecipanti is below this value, so with 0 an event is never
    /// under its minimum. Example: 3 participants against 5 shows "3/5" and SottoMinimo is true.
    /// </summary>
    public int MinPartecipanti { get; set; }

    /// <summary>Numero attuale di partecipanti.</summary>
    public int NumPartecipanti { get; set; }

    /// <summary>NULL per un evento singolo; valorizzato per occorrenze di ricorrenze.</summary>
    public long? RicorrenzaEventoId { get; set; }

    /// <summary>
    /// Holds the UTC time of construction until another value is assigned.
    /// </summary>
    public DateTime CreatoIl { get; set; } = DateTime.UtcNow;

    /// <summary>Testo del periodo aggregato per la tabella:
    /// "15/06/2026" se DataInizio == DataFine, altrimenti "15/06/2026 – 17/06/2026".</summary>
    public string PeriodoTesto =>
        DataFine.Date == DataInizio.Date
            ? DataInizio.ToString("dd/MM/yyyy")
            : $"{DataInizio:dd/MM/yyyy} – {DataFine:dd/MM/yyyy}";

    /// <summary>Testo della coppia "Postazioni" per la tabella: "1/2".</summary>
    public string TestoPartecipanti => $"{NumPartecipanti}/{MinPartecipanti}";

    /// <summary>True se sotto la copertura minima.</summary>
    public bool SottoMinimo => NumPartecipanti < MinPartecipanti;
}
