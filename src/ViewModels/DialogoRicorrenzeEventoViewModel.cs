/*
 * Holds the stored recurring events in an observable collection for a dialog and deletes them one
 * by one. Each deletion goes to the repository by id, is logged as a cancellation, and then
 * reloads the list.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.ViewModels;

public class DialogoRicorrenzeEventoViewModel : ObservableObject
{
    private readonly RicorrenzaEventoRepository _repo = new();
    public ObservableCollection<RicorrenzaEvento> Ricorrenze { get; } = new();

    public DialogoRicorrenzeEventoViewModel() => Carica();

    public void Carica()
    {
        // Clearing and refilling keeps the same collection instance, so bindings to Ricorrenze
        // stay attached.
        Ricorrenze.Clear();
        foreach (var r in _repo.Elenca()) Ricorrenze.Add(r);
    }

    public void Elimina(RicorrenzaEvento r)
    {
        _repo.Elimina(r.Id);
        var u = SessionService.UtenteCorrente;
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Cancellazione,
            $"Eliminata ricorrenza evento {r.TipoEventoNome}: {r.TestoRicorrenza} (rimosse le occorrenze future)");
        // The list is reloaded from the repository rather than edited in place, so it mirrors what
        // is stored.
        Carica();
    }
}
