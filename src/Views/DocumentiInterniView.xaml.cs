/*
 * Code-behind for the internal documents list. It builds its own DocumentiInterniViewModel as
 * DataContext and hides the add button and delete column for non-administrators. Each row button
 * finds its DocumentoInterno through the clicked element's DataContext, then opens it, shares it
 * by WhatsApp or e-mail, or deletes it after confirmation. Adding and editing go through a modal
 * DialogoDocumentoInternoWindow, and only when that dialog returns true are its values trimmed,
 * saved through DocumentiInterniService, logged in LogRepository with the current user, and
 * followed by a call to Carica.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;
using Microsoft.Win32;

namespace ZalbeZo.Views;

public partial class DocumentiInterniView : UserControl
{
    private readonly DocumentiInterniViewModel _vm;

    public DocumentiInterniView()
    {
        InitializeComponent();
        _vm = new DocumentiInterniViewModel();
        DataContext = _vm;

        // The role is checked only here, so only the visibility of these two controls depends on
        // it, and a later change of session does not update this view.
        if (!SessionService.IsAdmin)
        {
            BtnAggiungi.Visibility       = Visibility.Collapsed;
            ColonnaElimina.Visibility    = Visibility.Collapsed;
        }
    }

    /// <summary>Aggiunge un nuovo documento interno: scelta file + nome + categoria via dialogo.</summary>
    private void Aggiungi_Click(object sender, RoutedEventArgs e)
    {
        var dialogoFile = new OpenFileDialog { Filter = "Tutti i file (*.*)|*.*" };
        // ShowDialog returns a nullable bool, so comparing with true treats both cancel (false)
        // and null as an abort.
        if (dialogoFile.ShowDialog() != true) return;

        var finestra = new DialogoDocumentoInternoWindow(dialogoFile.FileName)
        {
            Owner = Window.GetWindow(this)
        };
        if (finestra.ShowDialog() != true) return;

        var vm = finestra.Vm;
        var session = SessionService.UtenteCorrente;

        // Blank notes are stored as null instead of an empty string. With no signed-in user the
        // author becomes "?" and the log entry gets a null id.
        DocumentiInterniService.Salva(
            vm.PercorsoFile,
            vm.NomeVisualizzato.Trim(),
            vm.Categoria.Trim(),
            string.IsNullOrWhiteSpace(vm.Note) ? null : vm.Note.Trim(),
            session?.Username ?? "?",
            vm.DataPubblicazione);

        LogRepository.Registra(
            session?.Id, session?.Username ?? "?", TipoAzione.Inserimento,
            $"Aggiunto documento interno \"{vm.NomeVisualizzato}\" ({vm.Categoria})");

        _vm.Carica();
    }

    /// <summary>Modifica nome, categoria, note, percorso o data del documento interno selezionato.</summary>
    private void Modifica_Click(object sender, RoutedEventArgs e)
    {
        // The clicked button's DataContext is the row item; if it is not a DocumentoInterno, the
        // click is ignored.
        if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno selezionato) return;

        var finestra = new DialogoDocumentoInternoWindow(selezionato)
        {
            Owner = Window.GetWindow(this)
        };
        if (finestra.ShowDialog() != true) return;

        var vm = finestra.Vm;
        // The original object is passed along with the edited values, so the service receives the
        // existing record together with any new file path chosen in the dialog.
        DocumentiInterniService.Aggiorna(
            selezionato,
            vm.NomeVisualizzato.Trim(),
            vm.Categoria.Trim(),
            string.IsNullOrWhiteSpace(vm.Note) ? null : vm.Note.Trim(),
            vm.PercorsoFile,
            vm.DataPubblicazione);

        var session = SessionService.UtenteCorrente;
        LogRepository.Registra(
            session?.Id, session?.Username ?? "?", TipoAzione.Modifica,
            $"Modificato documento interno \"{vm.NomeVisualizzato}\" ({vm.Categoria})");

        _vm.Carica();
    }

    /// <summary>Apre il documento selezionato.</summary>
    private void Apri_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno selezionato) return;
        // Opening failures are shown to the user with the exception message instead of propagating
        // out of the event handler.
        try
        {
            DocumentiInterniService.Apri(selezionato);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Impossibile aprire il documento: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>Apre la finestra di invio WhatsApp per il documento selezionato.</summary>
    private void WhatsApp_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno selezionato) return;
        var finestra = new DialogoInvioWhatsAppDocumentoWindow(selezionato)
        {
            Owner = Window.GetWindow(this)
        };
        // The dialog result is ignored and Carica is not called afterwards.
        finestra.ShowDialog();
    }

    /// <summary>Apre la finestra di invio email multipla per il documento selezionato.</summary>
    private void Email_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno selezionato) return;
        var finestra = new DialogoInvioEmailMultiploWindow(selezionato)
        {
            Owner = Window.GetWindow(this)
        };
        finestra.ShowDialog();
    }

    private void Elimina_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno selezionato) return;

        if (MessageBox.Show(
                $"Eliminare il documento \"{selezionato.NomeVisualizzato}\"?",
                "Conferma eliminazione",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

        // Only a Yes answer reaches the view model's Elimina; any other answer, or closing the
        // box, leaves the document as it is.
        _vm.Elimina(selezionato);
    }
}
