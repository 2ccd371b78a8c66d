/*
 * Backs a single-day grid with one row of hourly cells per member, plus a coverage row that counts
 * members per hour. The constructor builds every cell once, and AggiornaDisponibilita then fills
 * them from the union of one-off and recurring availability. Assegna and Rimuovi write to the
 * repository, log the action and rerun that refresh. Existing cells therefore update through
 * change notifications rather than being rebuilt.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

public partial class CellaOra : ObservableObject
{
    /// <summary>
    /// This is the member the cell belongs to; coverage cells use 0 and are not in Righe, so they
    /// are never looked up in the availability set.
    /// </summary>
    public long RadioamatoreId { get; init; }
    public int Ora { get; init; }

    [ObservableProperty] private bool _disponibile;
    [ObservableProperty] private int _numeroRadioamatori;

    public LivelloCopertura Livello => RegolaCopertura.Valuta(NumeroRadioamatori);

    /// <summary>
    /// Livello is derived from NumeroRadioamatori, so its change is raised here to refresh bindings
    /// to the rating.
    /// </summary>
    partial void OnNumeroRadioamatoriChanged(int value) => OnPropertyChanged(nameof(Livello));
}

public class RigaRadioamatoreGiorno
{
    public Radioamatore Radioamatore { get; }
    public ObservableCollection<CellaOra> Celle { get; } = new();

    public RigaRadioamatoreGiorno(Radioamatore radioamatore) => Radioamatore = radioamatore;
}

public partial class DettaglioGiornoViewModel : ObservableObject
{
    private readonly RadioamatoreRepository _radioamatoreRepo = new();
    private readonly DisponibilitaRepository _dispRepo = new();
    private readonly RicorrenzeService _ricorrenze = new();

    /// <summary>Fasce orarie operative del circolo, dalle 06:00 alle 21:00.</summary>
    public static readonly int[] Ore = Enumerable.Range(6, 16).ToArray();

    public DateTime Giorno { get; }
    public ObservableCollection<RigaRadioamatoreGiorno> Righe { get; } = new();
    public ObservableCollection<CellaOra> Copertura { get; } = new();

    [ObservableProperty] private int _oreScoperte;
    /// <summary>
    /// With the sixteen slots in Ore, this reads, for example, "3 h scoperte su 16".
    /// </summary>
    public string TestoStatistiche => $"{OreScoperte} h scoperte su {Ore.Length}";
    partial void OnOreScoperteChanged(int value) => OnPropertyChanged(nameof(TestoStatistiche));

    public DettaglioGiornoViewModel(DateTime giorno)
    {
        Giorno = giorno.Date;
        // The grid must exist before AggiornaDisponibilita runs, because that method only sets
        // values on cells that are already present.
        CostruisciGriglia();
        AggiornaDisponibilita();
    }

    private void CostruisciGriglia()
    {
        Righe.Clear();
        foreach (var rad in _radioamatoreRepo.Elenca())
        {
            var riga = new RigaRadioamatoreGiorno(rad);
            foreach (int ora in Ore)
                riga.Celle.Add(new CellaOra { RadioamatoreId = rad.Id, Ora = ora });
            Righe.Add(riga);
        }

        Copertura.Clear();
        foreach (int ora in Ore)
            Copertura.Add(new CellaOra { RadioamatoreId = 0, Ora = ora });
    }

    private void AggiornaDisponibilita()
    {
        var specifiche = _dispRepo.PerGiorno(Giorno)
            .Select(d => (d.RadioamatoreId, d.InizioSlot.Hour));
        var generate = _ricorrenze.Espandi(Giorno, Giorno.AddDays(1))
            .Select(o => (o.RadioamatoreId, o.Ora));
        // Unione: una disponibilita' in una data/ora bloccata da ricorrenza resta visibile.
        var unione = specifiche.Concat(generate).ToHashSet();

        // A member cell is available when its (member, hour) pair is in the set; a one-off slot
        // and a recurrence at the same hour collapse into one pair.
        foreach (var riga in Righe)
            foreach (var cella in riga.Celle)
                cella.Disponibile = unione.Contains((cella.RadioamatoreId, cella.Ora));

        // Copertura: quanti radioamatori distinti sono coperti in ogni fascia
        var perOra = unione.GroupBy(d => d.Item2).ToDictionary(g => g.Key, g => g.Count());
        // Counts come from the deduplicated set, so each is the number of distinct members for
        // that hour; hours with no pairs default to zero.
        foreach (var cella in Copertura)
        {
            int n = perOra.GetValueOrDefault(cella.Ora, 0);
            cella.NumeroRadioamatori = n;
            cella.Disponibile = n > 0;
        }

        // This counts the coverage cells rated Rosso; its change also refreshes TestoStatistiche.
        OreScoperte = Copertura.Count(c => c.Livello == LivelloCopertura.Rosso);
    }

    /// <summary>Assegna una fascia a un radioamatore e registra l'azione.</summary>
    public void Assegna(long radioamatoreId, int ora)
    {
        // Giorno is at midnight, so ora 9 gives the 09:00 slot start.
        _dispRepo.Aggiungi(radioamatoreId, Giorno.AddHours(ora));
        Log(TipoAzione.Inserimento, radioamatoreId, ora);
        // The repository is read again so that both the member cells and the coverage row reflect
        // the change.
        AggiornaDisponibilita();
    }

    /// <summary>Rimuove una fascia a un radioamatore e registra l'azione.</summary>
    public void Rimuovi(long radioamatoreId, int ora)
    {
        // This uses the same slot time as Assegna; after the refresh the cell stays available if a
        // recurrence still covers that hour.
        _dispRepo.Rimuovi(radioamatoreId, Giorno.AddHours(ora));
        Log(TipoAzione.Cancellazione, radioamatoreId, ora);
        AggiornaDisponibilita();
    }

    private void Log(TipoAzione azione, long radioamatoreId, int ora)
    {
        var u = SessionService.UtenteCorrente;
        // With no current user, the entry gets a null id and the name "?"; the hour is
        // zero-padded, so 7 becomes "07:00".
        LogRepository.Registra(u?.Id, u?.Username ?? "?", azione,
            $"Disponibilita' radioamatore {radioamatoreId}: {Giorno:yyyy-MM-dd} {ora:00}:00");
    }
}
