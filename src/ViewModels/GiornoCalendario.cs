/*
 * Holds init-only values for one cell of the monthly grid: the day, whether it belongs to the
 * shown month, coverage hours split into three counts, and its events. It also derives the day
 * number and the uncovered-hours label from those values.
 */
using ZalbeZo.Models;

namespace ZalbeZo.ViewModels;

/// <summary>
/// Singolo giorno della griglia mensile in CalendarioMensileView.
/// Una classe normale (niente ObservableObject): viene sostituita per intero ad ogni cambio di mese, quindi non
/// servono notifiche di proprietà né DependsOn calcolati.
///
/// Semafori: rosso = ore scoperte (ora di apertura non coperta da nessun turno), arancio = ore coperte dal solo
/// secondo volontario, verde = ore coperte dal primo.
/// </summary>
public class GiornoCalendario
{
    /// <summary>Null = cella vuota (giorno fuori dal mese corrente, non deve sembrare un turno mancante).</summary>
    public DateTime? Data { get; init; }

    /// <summary>
    /// A day outside the current month gets an empty TestoOreScoperte, whatever its OreRosso.
    /// </summary>
    public bool InMeseCorrente { get; init; }

    /// <summary>
    /// For example, OreRosso = 3 on a current-month day gives the label "3 h scoperte", while 0 or
    /// a negative value gives an empty label.
    /// </summary>
    public int OreRosso { get; init; }

    public int OreArancio { get; init; }

    public int OreVerde { get; init; }

    /// <summary>Alias di <see cref="OreRosso"/>.</summary>
    public int OreScoperte => OreRosso;

    /// <summary>
    /// The list starts empty rather than null, so a day with no events can be bound to without a
    /// null check.
    /// </summary>
    public List<Evento> Eventi { get; init; } = new();

    public string GiornoNumero => Data?.Day.ToString() ?? string.Empty;

    /// <summary>Etichetta mostrata in cella: vuota per i giorni fuori dal mese corrente o senza ore scoperte, altrimenti il numero di ore scoperte.</summary>
    public string TestoOreScoperte => !InMeseCorrente || OreScoperte <= 0 ? string.Empty : $"{OreScoperte} h scoperte";
}
