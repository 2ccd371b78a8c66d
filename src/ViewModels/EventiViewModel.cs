/*
 * Loads events into an observable list, after first asking RicorrenzeEventoService to generate any
 * missing recurring occurrences. Deletion removes the event by Id, writes an audit entry and
 * reloads the list.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Dati/logica del repository eventi (schermata Gestione eventi).</summary>
public class EventiViewModel : ObservableObject
{
    private readonly EventoRepository _repo = new();

    public ObservableCollection<Evento> Eventi { get; } = new();

    public EventiViewModel() => Carica();

    public void Carica()
    {
        // Any exception from generating occurrences is swallowed, so the list still loads from
        // whatever is already stored.
        try { RicorrenzeEventoService.GeneraOccorrenzeMancanti(); } catch { /* non blocca il caricamento */ }
        Eventi.Clear();
        foreach (var e in _repo.Elenca())
            Eventi.Add(e);
    }

    public void Elimina(Evento e)
    {
        // Only the Id is used to delete; the title for the log entry is read from the object
        // passed in.
        _repo.Elimina(e.Id);
        var operatore = SessionService.UtenteCorrente;
        LogRepository.Registra(operatore?.Id, operatore?.Username ?? "?",
            TipoAzione.Cancellazione, $"Eliminato evento {e.Titolo}");
        Carica();
    }
}
