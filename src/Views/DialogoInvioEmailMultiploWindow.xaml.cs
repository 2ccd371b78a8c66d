/*
 * Sends one internal document as an e-mail attachment to the members ticked in the list. The view
 * model supplies the recipients, subject and body. The click handler filters the recipients,
 * checks the SMTP settings, produces the attachment file in the temporary folder, sends, and then
 * writes a log entry. Errors are shown in a message and leave the window open for another try.
 */
using System;
using System.Linq;
using System.Windows;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class DialogoInvioEmailMultiploWindow : Window
{
    private readonly DialogoInvioEmailMultiploViewModel _vm;

    public DialogoInvioEmailMultiploWindow(DocumentoInterno documento)
    {
        InitializeComponent();
        FinestraEstensioni.AdattaASchermo(this);
        _vm = new DialogoInvioEmailMultiploViewModel(documento);
        DataContext = _vm;
    }

    private async void Invia_Click(object sender, RoutedEventArgs e)
    {
        LblMessaggio.Text = string.Empty;
        // Only ticked members who are allowed to receive e-mail count: with three ticked and one
        // not allowed, two addresses go out.
        var destinatari = _vm.Destinatari
            .Where(d => d.Selezionato && d.Radioamatore.PuoRicevereEmail)
            .Select(d => d.Radioamatore.Email)
            .ToList();
        if (destinatari.Count == 0)
        {
            LblMessaggio.Text = "Seleziona almeno un destinatario.";
            return;
        }
        // This is checked before the file is produced, so nothing is written to the temporary
        // folder when sending cannot happen.
        if (!EmailSmtpService.Configurato)
        {
            LblMessaggio.Text = "Invio email non ancora configurato: vai in Impostazioni > \"Invio Email (SMTP)\".";
            return;
        }

        try
        {
            string percorso = DocumentiInterniService.DecifraInCartella(_vm.Documento,
                PromemoriaService.CartellaPdfTemporanei);
            await EmailSmtpService.InviaAsync(destinatari, _vm.Oggetto, _vm.Corpo, percorso);

            MessageBox.Show($"Email inviata a {destinatari.Count} destinatari (in CCN).",
                "Invia via email", MessageBoxButton.OK, MessageBoxImage.Information);

            var u = SessionService.UtenteCorrente;
            // The entry is logged only after a successful send. A null current user is logged with
            // a null id and "?" as the name.
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Export,
                $"Documento interno \"{_vm.Documento.NomeVisualizzato}\" inviato via email a {destinatari.Count} destinatari");
        }
        catch (Exception ex)
        {
            MessageBox.Show("Impossibile inviare: " + ex.Message, "Errore",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Chiudi_Click(object sender, RoutedEventArgs e) => Close();
}
