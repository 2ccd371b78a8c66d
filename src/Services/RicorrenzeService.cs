/*
 * Turns each stored availability rule into one-hour slots inside a requested window. Espandi reads
 * every Ricorrenza from its repository, clips the rule's end to the window and expands the RRULE
 * through Ical.Net. It then yields a (member, day, hour) tuple for each hour of each occurrence.
 * Being an iterator, it reads nothing until the caller enumerates the result.
 */
using ZalbeZo.Data;
using ZalbeZo.Models;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace ZalbeZo.Services;

/// <summary>
/// Espande le ricorrenze in disponibilità concrete usando la libreria
/// Ical.Net (gestione RRULE).
///
/// Per ogni ricorrenza espande le occorrenze del suo RRULE e produce una
/// slot per ciascuna COPPIA (giorno, ora) con ora ∈ [OraInizio, OraFine):
/// una slot da un'ora per ciascuna ora inclusa tra i due valori.
/// </summary>
public class RicorrenzeService
{
    private readonly RicorrenzaRepository _repo = new();

    /// <summary>
    /// Restituisce le coppie (radioamatoreId, giorno, ora) coperte da
    /// una ricorrenza nell'intervallo [da, aEsclusivo[.
    /// </summary>
    public IEnumerable<(long RadioamatoreId, DateTime Giorno, int Ora)> Espandi(
        DateTime da,
        DateTime aEsclusivo)
    {
        foreach (var r in _repo.Elenca())
        {
            // la fine ricorrenza è inclusiva del suo ultimo giorno:
            // confrontiamo con il limite di fine giornata, senza
            // superare la fine dell'intervallo richiesto
            DateTime fine = r.DataFine.HasValue && r.DataFine.Value.AddDays(1) < aEsclusivo
                ? r.DataFine.Value.AddDays(1)
                : aEsclusivo;
            // Example: with DataFine on day 10 of a month-long window, fine becomes day 11 at
            // 00:00, so day 10 still counts. A rule ending before da, or starting at or after
            // aEsclusivo, is skipped before any expansion.
            if (fine <= da || r.DataInizio >= aEsclusivo) continue;

            var evento = new CalendarEvent
            {
                DtStart = new CalDateTime(r.DataInizio, true),
                RecurrenceRule = new RecurrencePattern(r.RRule)
            };

            // Occurrences start from da and are taken in the order returned. Reading stops at the
            // first one whose start reaches fine.
            var occorrenze = evento.GetOccurrences(
                new CalDateTime(DateTime.SpecifyKind(da, DateTimeKind.Unspecified), true))
                .TakeWhile(occ => occ.Period.StartTime.Value < fine);

            foreach (var occ in occorrenze)
            {
                // Una slot da un'ora per ciascuna ora in
                // [OraInizio, OraFine). OraFine è ESCLUSO: una sola ora
                // = ricorrenza con OraFine = OraInizio+1; tre ore dalle
                // 10 alle 12 = OraInizio=10, OraFine=13 (slot 10,11,12).
                DateTime giorno = occ.Period.StartTime.Value.Date;
                // If OraFine is not above OraInizio the loop runs zero times. The occurrence's
                // time of day is dropped and only its date is kept.
                for (int ora = r.OraInizio; ora < r.OraFine; ora++)
                    yield return (r.RadioamatoreId, giorno, ora);
            }
        }
    }
}
