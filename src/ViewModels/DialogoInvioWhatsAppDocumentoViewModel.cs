/*
 * Lists every club member with a tick box for sending one internal document by WhatsApp. Each row
 * starts ticked only when the member has given WhatsApp consent. The document is just held for the
 * dialog, and the rows are filled once, in the constructor.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Riga radioamatore con spunta per l'invio WhatsApp broadcast.</summary>
public partial class RadioamatoreDocumentoSelezionabile : ObservableObject
{
    public Radioamatore Radioamatore { get; }

    [ObservableProperty]
    private bool _selezionato;

    public RadioamatoreDocumentoSelezionabile(Radioamatore radioamatore)
    {
        Radioamatore = radioamatore;
        // pre-seleziona solo i consenzienti
        Selezionato = radioamatore.ConsensoWhatsApp;
    }
}

/// <summary>Dialogo "Invia a tutti" per un documento interno: lista radioamatori con spunta.</summary>
public class DialogoInvioWhatsAppDocumentoViewModel : ObservableObject
{
    public DocumentoInterno Documento { get; }

    public ObservableCollection<RadioamatoreDocumentoSelezionabile> Radioamatori { get; } = [];

    public DialogoInvioWhatsAppDocumentoViewModel(DocumentoInterno documento)
    {
        Documento = documento;

        // Members without consent still get an unticked row, so consent sets only the starting
        // state.
        foreach (Radioamatore r in new RadioamatoreRepository().Elenca())
            Radioamatori.Add(new RadioamatoreDocumentoSelezionabile(r));
    }
}
