/*
 * Rebuilds the home screen's state: Carica regenerates recurring occurrences, reads every event
 * and the recently published internal documents, fills a Monday-first 42-day grid grouped into six
 * weeks, and fills the two upcoming-event panels. The month commands change Anno and Mese and then
 * call Carica. The delete methods remove an item, write a log entry and then call Carica.
 * Collections are cleared and refilled in place, so bound views keep the same instances.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZalbeZo.ViewModels;

public partial class HomeViewModel : ObservableObject
{
    private readonly EventoRepository _repo = new();
    /// <summary>
    /// Documents stay visible from their publication day through 15 days later, both days included.
    /// </summary>
    private const int GiorniVisibilitaComunicazione = 15;

    [ObservableProperty] private int _anno;
    [ObservableProperty] private int _mese;

    public ObservableCollection<SettimanaHome> Settimane { get; } = new();

    /// <summary>Eventi che iniziano da oggi entro un mese (panel "Prossimo mese").</summary>
    public ObservableCollection<Evento> EventiProssimoMese { get; } = new();

    /// <summary>Eventi che iniziano dopo un mese da oggi ed entro 3 mesi (panel "Prossimi 3 mesi").</summary>
    public ObservableCollection<Evento> EventiProssimi3Mesi { get; } = new();

    /// <summary>Comunicazioni engagement attive (pubblicate oggi o negli ultimi 15 giorni).</summary>
    public ObservableCollection<DocumentoInterno> ComunicazioniAttive { get; } = new();

    public bool EAdmin => SessionService.IsAdmin;

    public bool HaComunicazioniAttive => ComunicazioniAttive.Count > 0;

    private static readonly CultureInfo Italiano = new("it-IT");

    /// <summary>
    /// The month name comes out lowercase in Italian, and ToTitleCase capitalises its first letter
    /// for the header.
    /// </summary>
    public string TestoMeseAnno =>
        CultureInfo.InvariantCulture.TextInfo.ToTitleCase(
            new DateTime(Anno, Mese, 1).ToString("MMMM yyyy", Italiano));

    /// <summary>
    /// The backing fields are set directly, so no change notifications fire before the first
    /// Carica.
    /// </summary>
    public HomeViewModel()
    {
        var oggi = DateTime.Today;
        _anno = oggi.Year;
        _mese = oggi.Month;
        Carica();
    }

    [RelayCommand]
    private void MesePrecedente()
    {
        // AddMonths on the first of the month handles the year rollover, so stepping back from
        // January gives December of the previous year.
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
        // Propaga alle occorrenze figlie le eventuali modifiche delle ricorrenze
        // master prima di leggere gli eventi per il rendering.
        try { RicorrenzeEventoService.GeneraOccorrenzeMancanti(); } catch { }

        // This single read feeds both the grid and the panels.
        var tutti = _repo.Elenca().ToList();

        // Comunicazioni engagement attive (pubblicate oggi o negli ultimi 15 giorni)
        var oggiData = DateTime.Today;
        var comunicazioni = DocumentiInterniService.Elenca()
            .Where(d => d.DataPubblicazione.HasValue &&
                        oggiData >= d.DataPubblicazione.Value.Date &&
                        oggiData <= d.DataPubblicazione.Value.Date.AddDays(GiorniVisibilitaComunicazione))
            .OrderByDescending(d => d.DataPubblicazione)
            .ToList();
        var primoGiorno = new DateTime(Anno, Mese, 1);
        var ultimoGiorno = primoGiorno.AddMonths(1).AddDays(-1);

        // This is an overlap test, so multi-day events that start before the month or end after it
        // are still included.
        var eventiMese = tutti
            .Where(e => e.DataInizio.Date <= ultimoGiorno && e.DataFine.Date >= primoGiorno)
            .ToList();

        // DayOfWeek counts Sunday as 0. For a month starting on Sunday, (0+6)%7 = 6, so the grid
        // opens on the Monday six days earlier.
        var offset = ((int)primoGiorno.DayOfWeek + 6) % 7; // lun=0 ... dom=6
        var primoVisibile = primoGiorno.AddDays(-offset);
        var giorni = new List<GiornoHome>();
        // Forty-two cells cover six full weeks. A 31-day month with offset 6 needs 37 cells, so
        // every month fits.
        for (int i = 0; i < 42; i++)
        {
            var d = primoVisibile.AddDays(i);
            // Documents in a cell come from the already filtered active list, so older
            // publications never show in the grid.
            giorni.Add(new GiornoHome
            {
                Data = d,
                InMeseCorrente = d.Month == Mese && d.Year == Anno,
                Eventi = eventiMese
                    .Where(e => e.DataInizio.Date <= d && e.DataFine.Date >= d)
                    .ToList(),
                Comunicazioni = comunicazioni
                    .Where(c => c.DataPubblicazione!.Value.Date == d)
                    .ToList(),
            });
        }

        Settimane.Clear();
        for (int s = 0; s < 6; s++)
        {
            // Each row starts on a Monday, which gives ISOWeek the first day of its ISO week.
            var primoLunedi = primoVisibile.AddDays(s * 7);
            Settimane.Add(new SettimanaHome
            {
                NumeroSettimana = ISOWeek.GetWeekOfYear(primoLunedi),
                Giorni = giorni.Skip(s * 7).Take(7).ToList(),
            });
        }

        // TestoMeseAnno is computed from Anno and Mese, so it needs an explicit notification.
        OnPropertyChanged(nameof(TestoMeseAnno));

        // Panel "Prossimo mese" e "Prossimi 3 mesi"
        var oggi = DateTime.Today;
        // Both panels are measured from today, not from the displayed month.
        var unMese = oggi.AddMonths(1);
        var treMesi = oggi.AddMonths(3);

        EventiProssimoMese.Clear();
        foreach (var e in tutti
            .Where(e => e.DataInizio.Date >= oggi && e.DataInizio.Date <= unMese)
            .OrderBy(e => e.DataInizio))
            EventiProssimoMese.Add(e);

        // The strict > here keeps an event starting exactly on unMese only in the first panel.
        EventiProssimi3Mesi.Clear();
        foreach (var e in tutti
            .Where(e => e.DataInizio.Date > unMese && e.DataInizio.Date <= treMesi)
            .OrderBy(e => e.DataInizio))
            EventiProssimi3Mesi.Add(e);

        // Popola Comunicazioni engagement
        ComunicazioniAttive.Clear();
        foreach (var c in comunicazioni) ComunicazioniAttive.Add(c);
        // HaComunicazioniAttive depends on the count, so it is notified after refilling.
        OnPropertyChanged(nameof(HaComunicazioniAttive));
    }

    public void Elimina(Evento ev)
    {
        _repo.Elimina(ev.Id);
        var u = SessionService.UtenteCorrente;
        // When no user is logged in, the entry gets a null Id and "?" as the username.
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Cancellazione,
            "Eliminato evento " + ev.Titolo + " del " + ev.PeriodoTesto);
        Carica();
    }

    public void EliminaComunicazione(DocumentoInterno d)
    {
        DocumentiInterniService.Elimina(d);
        var u = SessionService.UtenteCorrente;
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Cancellazione,
            "Eliminato documento interno \"" + d.NomeVisualizzato + "\"");
        Carica();
    }
}
