/*
 * One hour of a member's availability, identified by its start time.
 */
namespace ZalbeZo.Models;

/// <summary>Un'ora di disponibilità di un radioamatore.</summary>
public class Disponibilita
{
    public long Id { get; set; }
    public long RadioamatoreId { get; set; }
    public DateTime InizioSlot { get; set; }

    /// <summary>Ricorrenza di origine; NULL per una disponibilità singola.</summary>
    public long? RicorrenzaId { get; set; }

    /// <summary>
    /// Computed, not stored: always one hour after InizioSlot, so a slot starting at 21:00 ends at
    /// 22:00.
    /// </summary>
    public DateTime FineSlot => InizioSlot.AddHours(1);
}
