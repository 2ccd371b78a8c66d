/*
 * Builds the recipient list for an event reminder from the event's stored attendees only. Each row
 * is ticked by default when the member has WhatsApp consent. The rows are filled from the
 * constructor, and nothing here sends or saves.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>
/// Riga partecipante con checkbox: preselezionato coi partecipanti che hanno dato il consenso
/// WhatsApp, ma direttamente modificabile nel dialogo.
/// </summary>
public partial class RadioamatoreEventoSelezionabile : ObservableObject
{
    public Radioamatore Radioamatore { get; }

    [ObservableProperty] private bool _selezionato;

    public RadioamatoreEventoSelezionabile(Radioamatore radioamatore, bool selezionatoDiDefault)
    {
        Radioamatore = radioamatore;
        // Only the starting value comes from the caller; afterwards the tick is freely editable
        // and not tied to consent.
        Selezionato = selezionatoDiDefault;
    }
}

public class DialogoPromemoriaEventoViewModel : ObservableObject
{
    private readonly EventoRepository _eventoRepo = new();

    public Evento Evento { get; }
    public ObservableCollection<RadioamatoreEventoSelezionabile> Partecipanti { get; } = [];

    public DialogoPromemoriaEventoViewModel(Evento evento)
    {
        Evento = evento;
        CaricaPartecipanti();
    }

    private void CaricaPartecipanti()
    {
        // Clearing first keeps a repeated call from duplicating rows.
        Partecipanti.Clear();
        // Solo chi prenota l'evento; spuntati di default quelli con consenso WhatsApp.
        foreach (Radioamatore r in _eventoRepo.PartecipantiDi(Evento.Id))
            Partecipanti.Add(new RadioamatoreEventoSelezionabile(r, r.ConsensoWhatsApp));
    }
}
