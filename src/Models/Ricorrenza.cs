/*
 * A member's recurring availability: an RRULE, a validity span in days and an hour band.
 * RicorrenzeService expands it into one-hour slots.
 */
namespace ZalbeZo.Models;

/// <summary>Regola di ricorrenza di un radioamatore, espressa come RRULE.</summary>
/// <remarks>
/// Ogni occorrenza della regola copre le ore da <see cref="OraInizio"/>
/// (inclusa) a <see cref="OraFine"/> (esclusa), tra
/// <see cref="DataInizio"/> e <see cref="DataFine"/>.
/// </remarks>
public class Ricorrenza
{
    public long Id { get; set; }
    /// <summary>
    /// Member to whom every slot produced by this rule is attributed.
    /// </summary>
    public long RadioamatoreId { get; set; }

    /// <summary>Inizio di validità della regola.</summary>
    public DateTime DataInizio { get; set; }

    /// <summary>Fine di validità della regola (inclusa); null = senza limite.</summary>
    public DateTime? DataFine { get; set; }

    /// <summary>Descrizione libera della ricorrenza.</summary>
    public string? Descrizione { get; set; }

    /// <summary>Ora di inizio (inclusa) e di fine (esclusa).</summary>
    public int OraInizio { get; set; }
    /// <summary>
    /// Exclusive: the band yields OraFine - OraInizio slots, so 18 to 21 gives hours 18, 19 and 20.
    /// A value not above OraInizio yields none.
    /// </summary>
    public int OraFine { get; set; }

    /// <summary>Regola RRULE (es. "FREQ=WEEKLY;BYDAY=WE").</summary>
    public string RRule { get; set; } = string.Empty;
}
