/*
 * Backs the document register page: it keeps a descending list of the years that have registered
 * documents, plus the current year, and lists the entries for the selected year. Choosing another
 * year reloads the list through the generated change hook. Deleting an entry removes it from the
 * repository, writes a log entry for the session user and reloads.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Pagina "Protocolli": lista e ricerca.</summary>
public partial class ProtocolloViewModel : ObservableObject {
    private readonly ProtocolloRepository _repo = new();

    [ObservableProperty] private int _anno = DateTime.Today.Year;

    public ObservableCollection<int> AnniDisponibili { get; } = new();
    public ObservableCollection<Protocollo> Voci { get; } = new();

    public ProtocolloViewModel() {
        RicaricaAnni();
        Carica();
    }

    /// <summary>Ricalcola la lista degli anni che hanno almeno un protocollo.
    /// Mantiene la selezione corrente se ancora valida; altrimenti sceglie
    /// l'ultimo anno (che sarà anche quello di default).</summary>
    public void RicaricaAnni() {
        // The constructor still calls Carica after this because, when Anno keeps its value, the
        // generated setter does not invoke OnAnnoChanged.
        var precedente = Anno;
        AnniDisponibili.Clear();
        foreach (var a in _repo.ElencaAnni().Union([DateTime.Today.Year]).OrderByDescending(a => a))
            AnniDisponibili.Add(a);
        if (!AnniDisponibili.Contains(precedente))
            precedente = AnniDisponibili.First();
        Anno = precedente;
    }

    public void Carica() {
        Voci.Clear();
        foreach (var p in _repo.ElencaAnno(Anno)) Voci.Add(p);
    }

    // Quando cambia l'anno, ricarica automaticamente la lista (comportamento
    // standard per i ViewModel, è il generatore CommunityToolkit a invocarlo).
    partial void OnAnnoChanged(int value) => Carica();

    public void Elimina(Protocollo p) {
        _repo.Elimina(p.Id);
        var ut = SessionService.UtenteCorrente;
        // With no session user, the log entry carries a null id and "?" as the name.
        LogRepository.Registra(ut?.Id, ut?.Username ?? "?", TipoAzione.Cancellazione,
            $"Eliminato protocollo {p.NumeroTesto} ({p.Oggetto})");
        Carica();
    }
}
