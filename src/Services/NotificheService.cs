/*
 * Looks ahead day by day and reports the days that have hours judged Rosso by RegolaCopertura.
 * Each operator is counted once per hour across saved availability and expanded recurrences.
 * CalcolaAvvisi builds that list and MostraToast turns it into a single Windows toast.
 * CalcolaAvvisiEventi separately lists events that start from today up to a few days ahead.
 */
using ZalbeZo.Data;
using ZalbeZo.Models;
using Microsoft.Toolkit.Uwp.Notifications;

namespace ZalbeZo.Services;

/// <summary>
/// Giorno con almeno un'ora a copertura critica (livello Rosso).
/// </summary>
public record AvvisoGiorno(DateTime Giorno, int OreRosso);

/// <summary>
/// Scansiona i prossimi giorni e segnala i casi di copertura critica (ore a livello Rosso).
/// Se trova criticita' puo' mostrare una notifica desktop (Toast Windows).
/// </summary>
public static class NotificheService
{
    /// <summary>
    /// The hours checked: 16 values starting at 6, that is 6 through 21.
    /// </summary>
    private static readonly int[] Ore = Enumerable.Range(6, 16).ToArray();

    public static IReadOnlyList<AvvisoGiorno> CalcolaAvvisi(int giorniAvanti = 7)
    {
        var disponibilitaRepo = new DisponibilitaRepository();
        var ricorrenzeService = new RicorrenzeService();

        // The scan starts at midnight today and each iteration adds one day, so the default of 7
        // covers today and the next six days.
        var oggi = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);

        var avvisi = new List<AvvisoGiorno>();
        for (int i = 0; i < giorniAvanti; i++)
        {
            var giorno = oggi.AddDays(i);

            // Disponibilita' salvate + ricorrenze espanse, deduplicate per radioamatore+ora,
            // e poi valutate contro la regola di copertura.
            var salvate = disponibilitaRepo.PerGiorno(giorno)
                .Select(d => (d.RadioamatoreId, Ora: d.InizioSlot.Hour));
            var virtuali = ricorrenzeService.Espandi(giorno, giorno.AddDays(1))
                .Select(v => (v.RadioamatoreId, v.Ora));

            // The HashSet removes duplicate (operator, hour) pairs. Someone with both a saved 9:00
            // slot and a recurring 9:00 slot counts once, and the remaining pairs are then counted
            // per hour.
            var conteggioPerOra = salvate.Concat(virtuali).ToHashSet()
                .GroupBy(d => d.Ora)
                .ToDictionary(g => g.Key, g => g.Count());

            // Hours with no entries count as zero before the rule is applied.
            int oreRosso = Ore.Count(ora =>
                RegolaCopertura.Valuta(conteggioPerOra.GetValueOrDefault(ora, 0))
                == LivelloCopertura.Rosso);

            if (oreRosso > 0)
            {
                avvisi.Add(new AvvisoGiorno(giorno, oreRosso));
            }
        }
        return avvisi;
    }

    public static IReadOnlyList<Evento> CalcolaAvvisiEventi(int giorniAvanti = 3)
    {
        var oggi = DateTime.Today;
        var limite = oggi.AddDays(giorniAvanti);

        // Filters by calendar date, so limite itself is included: with giorniAvanti 3, events
        // today and on the next three days qualify, sorted by start time.
        return new EventoRepository().Elenca()
            .Where(e => e.DataInizio.Date >= oggi && e.DataInizio.Date <= limite)
            .OrderBy(e => e.DataInizio)
            .ToList();
    }

    /// <summary>
    /// Emette la notifica; nessun effetto se non ci sono avvisi.
    /// Se la notifica non parte l'eccezione viene assorbita.
    /// </summary>
    public static void MostraToast(IReadOnlyList<AvvisoGiorno> avvisi)
    {
        if (avvisi.Count == 0)
        {
            return;
        }

        try
        {
            var oreTotali = avvisi.Sum(a => a.OreRosso);
            new ToastContentBuilder()
                .AddText("Calendario Circolo A.R.S. — copertura da verificare")
                .AddText($"{oreTotali} h con 0-1 radioamatore in {avvisi.Count} giorni nei prossimi 7")
                .Show();
        }
        catch
        {
            // Notifica soppressa da impostazioni/policy di Windows: si prosegue senza.
        }
    }
}
