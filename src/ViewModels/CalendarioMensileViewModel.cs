/*
 * Builds a Monday-first month grid of day cells, each holding counts of red, orange and green
 * hours and the events that touch that day. Carica does all the work. It merges one-off and
 * recurring availability into distinct member/day/hour tuples and counts them per day and hour. It
 * then rates each hourly slot from 06 to 21 through RegolaCopertura and pads the grid with blank
 * cells at both ends. The navigation commands shift Anno and Mese and rerun Carica, which also
 * refreshes the uncovered-hours total and the title.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZalbeZo.ViewModels;

public partial class CalendarioMensileViewModel : ObservableObject
{
    private static readonly System.Globalization.CultureInfo Italiano = new("it-IT");

    private readonly DisponibilitaRepository _repo = new();
    private readonly RicorrenzeService _ricorrenze = new();
    private readonly EventoRepository _eventoRepo = new();

    [ObservableProperty] private int _anno;
    [ObservableProperty] private int _mese;
    [ObservableProperty] private int _totaleOreScoperte;

    /// <summary>
    /// Italian month names come out lower case, so ToTitleCase turns, for example, "marzo" into
    /// "Marzo"; bindings see a new value only when Carica raises the notification for it.
    /// </summary>
    public string TestoMeseAnno => System.Globalization.CultureInfo.InvariantCulture.TextInfo
        .ToTitleCase(new DateTime(Anno, Mese, 1).ToString("MMMM yyyy", Italiano));

    public ObservableCollection<GiornoCalendario> Giorni { get; } = new();

    public CalendarioMensileViewModel()
    {
        // The backing fields are set directly, so no change notifications fire before the first
        // Carica.
        var oggi = DateTime.Today;
        _anno = oggi.Year;
        _mese = oggi.Month;
        Carica();
    }

    [RelayCommand]
    private void MesePrecedente()
    {
        // Taking the first of the month and calling AddMonths handles the year rollover, so
        // January steps back to December of the previous year.
        var d = new DateTime(Anno, Mese, 1).AddMonths(-1);
        Anno = d.Year;
        Mese = d.Month;
        Carica();
    }

    [RelayCommand]
    private void MeseSuccessivo()
    {
        var d = new DateTime(Anno, Mese, 1).AddMonths(1);
        Anno = d.Year;
        Mese = d.Month;
        Carica();
    }

    public void Carica()
    {
        var primoGiorno = new DateTime(Anno, Mese, 1);
        // This is the last day of the month, for example the 30th for April, and it bounds the
        // event filter below.
        var ultimoGiorno = primoGiorno.AddMonths(1).AddDays(-1);

        // Conta le disponibilita' distinte per giorno/ora entro la fascia operativa
        // (una disponibilita' e una ricorrenza aprono la stessa ora: non vanno contate due volte).
        var specifiche = _repo.PerMese(Anno, Mese)
            .Select(d => (d.RadioamatoreId, Data: d.InizioSlot.Date, Ora: d.InizioSlot.Hour))
            .Where(x => x.Ora >= 6
                     && x.Ora <= 21);
        var generate = _ricorrenze.Espandi(primoGiorno, primoGiorno.AddMonths(1))
            .Where(o => o.Ora >= 6
                     && o.Ora <= 21)
            .Select(o => (o.RadioamatoreId, Data: o.Giorno, o.Ora));
        // The dictionary is keyed by (date, hour); slots where nobody is available get no entry,
        // which is why the loop below defaults to zero.
        var perGiornoOra = specifiche.Concat(generate).Distinct()
            .GroupBy(x => (x.Data, Ora: x.Ora))
            .ToDictionary(g => g.Key, g => g.Count());

        var eventi = _eventoRepo.Elenca()
            .Where(ev => ev.DataInizio.Date <= ultimoGiorno && ev.DataFine.Date >= primoGiorno)
            .ToList();

        Giorni.Clear();

        // Celle vuote per allineare il 1o del mese al giorno della settimana (lun=0)
        int offset = ((int)primoGiorno.DayOfWeek + 6) % 7;
        // For a month that starts on Sunday, DayOfWeek is 0, so (0+6)%7 = 6 leading blank cells; a
        // month that starts on Wednesday gives 2.
        for (int i = 0; i < offset; i++)
            Giorni.Add(new GiornoCalendario { InMeseCorrente = false });

        int giorni = DateTime.DaysInMonth(Anno, Mese);
        for (int g = 1; g <= giorni; g++)
        {
            var data = new DateTime(Anno, Mese, g);
            int rossi = 0, arancio = 0, verdi = 0;
            // There are sixteen slots, from 06 through 21 inclusive, matching the filter applied
            // to the counts above.
            for (int ora = 6; ora <= 21; ora++)
            {
                int n = perGiornoOra.GetValueOrDefault((data, ora), 0);
                switch (RegolaCopertura.Valuta(n))
                {
                    case LivelloCopertura.Rosso: rossi++; break;
                    case LivelloCopertura.Arancio: arancio++; break;
                    case LivelloCopertura.Verde: verdi++; break;
                }
            }
            Giorni.Add(new GiornoCalendario
            {
                Data = data,
                InMeseCorrente = true,
                OreRosso = rossi,
                OreArancio = arancio,
                OreVerde = verdi,
                Eventi = eventi.Where(ev => ev.DataInizio.Date <= data && ev.DataFine.Date >= data).ToList(),
            });
        }

        // Celle vuote in coda per chiudere la settimana
        while (Giorni.Count % 7 != 0)
            Giorni.Add(new GiornoCalendario { InMeseCorrente = false });

        // Only real days of the month are summed; the padding cells are left out.
        TotaleOreScoperte = Giorni.Where(g => g.InMeseCorrente).Sum(g => g.OreScoperte);
        // This call is needed because TestoMeseAnno is derived from Anno and Mese and gets no
        // notification of its own.
        OnPropertyChanged(nameof(TestoMeseAnno));
    }
}
