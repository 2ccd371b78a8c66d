/*
 * Holds an observable list of internal documents taken from DocumentiInterniService. Elimina
 * deletes a document, records the deletion in the audit log under the current user, and then
 * reloads the whole list.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Repository dei documenti interni.</summary>
public class DocumentiInterniViewModel : ObservableObject
{
    public ObservableCollection<DocumentoInterno> Documenti { get; } = new();

    public DocumentiInterniViewModel() => Carica();

    public void Carica()
    {
        // The list is cleared first, so reloading replaces its contents rather than appending
        // duplicates.
        Documenti.Clear();
        foreach (var d in DocumentiInterniService.Elenca())
            Documenti.Add(d);
    }

    public void Elimina(DocumentoInterno d)
    {
        DocumentiInterniService.Elimina(d);
        var operatore = SessionService.UtenteCorrente;
        LogRepository.Registra(operatore?.Id, operatore?.Username ?? "?", TipoAzione.Cancellazione,
            $"Eliminato documento interno \"{d.NomeVisualizzato}\"");
        // The view refreshes by reloading from the service rather than removing the single item.
        Carica();
    }
}
