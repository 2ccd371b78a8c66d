/*
 * Turns each recurring club event rule into concrete events. GeneraOccorrenzeMancanti reads every
 * RicorrenzaEvento, expands its RRULE through Ical.Net from the rule's first day up to its end date
 * (inclusive) but no further than three months after today, the furthest the home page looks, and
 * creates an event for each occurrence day that has none yet, so a second call creates nothing.
 */
using ZalbeZo.Data;
using ZalbeZo.Models;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace ZalbeZo.Services;

/// <summary>
/// Genera gli eventi concreti delle ricorrenze degli eventi del circolo
/// (stesso uso di Ical.Net di <see cref="RicorrenzeService"/>).
/// </summary>
public static class RicorrenzeEventoService
{
    /// <summary>Crea gli eventi mancanti di ogni ricorrenza, dall'inizio della regola a tre mesi da oggi.</summary>
    public static void GeneraOccorrenzeMancanti()
    {
        var eventoRepo = new EventoRepository();
        // Ical.Net 5 rifiuta le date di tipo Local: si lavora con date "floating".
        DateTime orizzonte = DateTime.SpecifyKind(DateTime.Today.AddMonths(3).AddDays(1), DateTimeKind.Unspecified);

        foreach (var r in new RicorrenzaEventoRepository().Elenca())
        {
            // La fine della ricorrenza e' inclusiva del suo ultimo giorno.
            DateTime fine = r.DataFine.HasValue && r.DataFine.Value.Date.AddDays(1) < orizzonte
                ? r.DataFine.Value.Date.AddDays(1)
                : orizzonte;
            DateTime inizio = DateTime.SpecifyKind(r.DataInizio.Date, DateTimeKind.Unspecified);
            if (inizio >= fine) continue;

            var evento = new CalendarEvent
            {
                DtStart = new CalDateTime(inizio, true),
                RecurrenceRule = new RecurrencePattern(r.RRule)
            };
            var giorni = evento.GetOccurrences(new CalDateTime(inizio, true))
                .TakeWhile(occ => occ.Period.StartTime.Value < fine)
                .Select(occ => occ.Period.StartTime.Value.Date);

            foreach (DateTime giorno in giorni)
            {
                if (eventoRepo.EsisteOccorrenza(r.Id, giorno)) continue;
                eventoRepo.Crea(new Evento
                {
                    TipoEventoId = r.TipoEventoId,
                    Titolo = r.Titolo,
                    Descrizione = r.Descrizione,
                    MinPartecipanti = r.MinPartecipanti,
                    DataInizio = giorno,
                    DataFine = giorno.AddDays(r.DurataGiorni - 1),
                    RicorrenzaEventoId = r.Id
                });
            }
        }
    }
}
