/*
 * Builds the tick-box recipient list for emailing one internal document to all club members. The
 * constructor first fills the subject and body from the document. It then wraps every member
 * returned by the repository in a row whose tick starts from that member's email flag. Both texts
 * and every tick stay editable through property notifications, and nothing is sent here.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Riga radioamatore con spunta per l'invio email broadcast.</summary>
public partial class RadioamatoreEmailSelezionabile : ObservableObject
{
    public Radioamatore Radioamatore { get; }

    [ObservableProperty]
    private bool _selezionato;

    public RadioamatoreEmailSelezionabile(Radioamatore radioamatore)
    {
        Radioamatore = radioamatore;
        // Starts ticked only when PuoRicevereEmail is true, and the user can change it afterwards.
        Selezionato = radioamatore.PuoRicevereEmail;
    }
}

/// <summary>Dialogo "Invia email a tutti" per un documento interno.</summary>
public partial class DialogoInvioEmailMultiploViewModel : ObservableObject
{
    public DocumentoInterno Documento { get; }

    public ObservableCollection<RadioamatoreEmailSelezionabile> Destinatari { get; } = [];

    [ObservableProperty]
    private string _oggetto;

    [ObservableProperty]
    private string _corpo;

    public DialogoInvioEmailMultiploViewModel(DocumentoInterno documento)
    {
        Documento = documento;
        Oggetto = documento.NomeVisualizzato;
        Corpo = PromemoriaService.ComponiMessaggioDocumentoBroadcast(documento);

        // Every listed member gets a row, so the dialog shows the full roster, ticked or not.
        foreach (Radioamatore r in new RadioamatoreRepository().Elenca())
            Destinatari.Add(new RadioamatoreEmailSelezionabile(r));
    }
}
