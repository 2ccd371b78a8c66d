/*
 * Opens WhatsApp once for each ticked member with recorded consent, each time with a message
 * composed for that member and the document's file path. The file is produced once in the
 * temporary folder and shared by all recipients. Members without a valid phone, or whose opening
 * throws, are collected and reported together in one summary at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class DialogoInvioWhatsAppDocumentoWindow : Window
{
    private readonly DialogoInvioWhatsAppDocumentoViewModel _vm;

    public DialogoInvioWhatsAppDocumentoWindow(Models.DocumentoInterno documento)
    {
        InitializeComponent();
        FinestraEstensioni.AdattaASchermo(this);
        _vm = new DialogoInvioWhatsAppDocumentoViewModel(documento);
        DataContext = _vm;
    }

    private void Invia_Click(object sender, RoutedEventArgs e)
    {
        LblMessaggio.Text = string.Empty;
        // Members who are ticked but have no consent are dropped silently here and are not listed
        // among the skipped ones.
        var destinatari = _vm.Radioamatori.Where(r => r.Selezionato && r.Radioamatore.ConsensoWhatsApp)
            .Select(r => r.Radioamatore).ToList();
        if (destinatari.Count == 0)
        {
            LblMessaggio.Text = "Seleziona almeno un destinatario con consenso registrato.";
            return;
        }

        string percorso;
        try
        {
            // A failure here stops the whole send, since no recipient could get the file.
            percorso = DocumentiInterniService.DecifraInCartella(_vm.Documento,
                PromemoriaService.CartellaPdfTemporanei);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Impossibile preparare il file: " + ex.Message, "Errore",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        var utente = SessionService.UtenteCorrente;
        int aperte = 0;
        var errori = new List<string>();

        foreach (var r in destinatari)
        {
            // An invalid number skips only this member, and the loop goes on.
            if (!PromemoriaService.TelefonoValido(r.Telefono))
            {
                errori.Add($"{r.NomeCompleto} (nessun numero di telefono salvato)");
                continue;
            }
            try
            {
                string messaggio = PromemoriaService.ComponiMessaggioDocumento(r, _vm.Documento);
                // The aperte count and the log entry follow only when this call returns without
                // throwing.
                PromemoriaService.ApriWhatsApp(r.Telefono, messaggio, percorso);
                aperte++;
                LogRepository.Registra(utente?.Id, utente?.Username ?? "?", TipoAzione.Export,
                    $"Documento interno \"{_vm.Documento.NomeVisualizzato}\" inviato via WhatsApp a {r.NomeCompleto}");
            }
            catch (Exception ex)
            {
                errori.Add($"{r.NomeCompleto} (errore: {ex.Message})");
            }
        }

        // The summary is shown even when aperte is zero.
        var msg = new StringBuilder()
            .Append($"WhatsApp aperto per {aperte} destinatario/i: nella finestra di Esplora ")
            .Append("risorse trovi il file gia' selezionato, trascinalo in ogni chat per allegarlo.");
        // For example, five recipients, one with no phone and one whose opening fails, give "3
        // destinatario/i" plus two skipped lines.
        if (errori.Count > 0)
            msg.Append("\n\nSaltati:\n").Append(string.Join("\n", errori));
        MessageBox.Show(msg.ToString(), "Invia via WhatsApp", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void Chiudi_Click(object sender, RoutedEventArgs e) => Close();
}
