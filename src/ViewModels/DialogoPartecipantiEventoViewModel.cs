/*
 * Edits who attends an event. The constructor marks the members already stored as attendees, and
 * the user toggles Partecipa on each row. Salva replaces the event's attendee list with the ticked
 * ids and logs the count. Each row also carries a send tick tied to attendance and WhatsApp
 * consent.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

public partial class RadioamatoreSelezionabile : ObservableObject
{
    public Radioamatore Radioamatore { get; }

    [ObservableProperty] private bool _partecipa;
    [ObservableProperty] private bool _selezionato;

    /// <summary>Il tasto "Invia a tutti" resta attivo solo per chi partecipa e ha dato il consenso WhatsApp.</summary>
    public bool PuoInviare => Partecipa && Radioamatore.ConsensoWhatsApp;

    public RadioamatoreSelezionabile(Radioamatore radioamatore, bool partecipa)
    {
        Radioamatore = radioamatore;
        Partecipa = partecipa;
        Selezionato = PuoInviare;
    }

    /// <summary>
    /// PuoInviare is computed, so it is re-announced here. Unticking attendance clears the send
    /// tick, but ticking it again does not restore it.
    /// </summary>
    partial void OnPartecipaChanged(bool value)
    {
        OnPropertyChanged(nameof(PuoInviare));
        if (!PuoInviare) Selezionato = false;
    }
}

public class DialogoPartecipantiEventoViewModel : ObservableObject
{
    private readonly EventoRepository _repo = new();

    public Evento Evento { get; }
    public string Titolo => $"Partecipanti — {Evento.Titolo} ({Evento.PeriodoTesto})";
    public ObservableCollection<RadioamatoreSelezionabile> Radioamatori { get; } = [];

    public DialogoPartecipantiEventoViewModel(Evento evento)
    {
        Evento = evento;
        // The ids go into a set for quick lookup, and members not in it start as not attending.
        var giaSelezionati = _repo.PartecipantiDi(evento.Id).Select(r => r.Id).ToHashSet();
        foreach (Radioamatore r in new RadioamatoreRepository().Elenca())
            Radioamatori.Add(new RadioamatoreSelezionabile(r, giaSelezionati.Contains(r.Id)));
    }

    public void Salva()
    {
        // Only Partecipa decides what is saved; the send tick has no effect here.
        var ids = Radioamatori.Where(r => r.Partecipa).Select(r => r.Radioamatore.Id).ToList();
        _repo.ImpostaPartecipanti(Evento.Id, ids);
        var u = SessionService.UtenteCorrente;
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Modifica,
            $"Partecipanti aggiornati per evento {Evento.Titolo} ({ids.Count})");
    }
}
