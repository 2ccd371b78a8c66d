/*
 * Backs the licensed operators page: the list reloads on every change of the search text. It uses
 * the full listing when the text is empty and the repository search otherwise. Deletions are
 * logged under the session user and followed by a reload.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Pagina "Radioamatori abilitati": lista e ricerca.</summary>
public partial class RadioamatoriViewModel : ObservableObject {
    private readonly RadioamatoreRepository _repo = new();

    public ObservableCollection<Radioamatore> Radioamatori { get; } = new();

    [ObservableProperty] private string _testoRicerca = string.Empty;

    public RadioamatoriViewModel() => Carica();

    public void Carica() {
        // Text made only of whitespace counts as no filter.
        var elenco = string.IsNullOrWhiteSpace(TestoRicerca) ? _repo.Elenca() : _repo.Cerca(TestoRicerca);
        Radioamatori.Clear();
        foreach (var r in elenco) Radioamatori.Add(r);
    }

    partial void OnTestoRicercaChanged(string value) => Carica();

    public void Elimina(Radioamatore v) {
        _repo.Elimina(v.Id);
        var ut = SessionService.UtenteCorrente;
        LogRepository.Registra(ut?.Id, ut?.Username ?? "?", TipoAzione.Cancellazione, $"Eliminato radioamatore {v.NomeCompleto}");
        Carica();
    }
}
