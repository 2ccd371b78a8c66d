/*
 * Lets the user mark who takes part in an event, save the marks, export the participant list as a
 * PDF and send selected members a reminder by WhatsApp or e-mail. The view model built from the
 * event holds the member rows, and every handler reads them at click time, so exports and
 * reminders use the current ticks even before Salva. Both send paths work the same way: filter the
 * recipients, skip those without a contact, try a personal PDF, send anyway, log each success and
 * show a summary.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;
using Microsoft.Win32;

namespace ZalbeZo.Views;

public partial class DialogoPartecipantiEventoWindow : Window
{
    private readonly DialogoPartecipantiEventoViewModel _vm;

    public DialogoPartecipantiEventoWindow(Evento evento)
    {
        InitializeComponent();
        FinestraEstensioni.AdattaASchermo(this);
        _vm = new DialogoPartecipantiEventoViewModel(evento);
        DataContext = _vm;
    }

    private void Salva_Click(object sender, RoutedEventArgs e)
    {
        // Changes are persisted only here; Annulla closes without ever calling Salva.
        _vm.Salva();
        DialogResult = true;
        Close();
    }

    private void Annulla_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void Stampa_Click(object sender, RoutedEventArgs e)
    {
        // Participants are the rows ticked in Partecipa, independent of the send selection used by
        // the reminder handlers.
        var partecipanti = _vm.Radioamatori.Where(r => r.Partecipa).Select(r => r.Radioamatore).ToList();
        // Drops characters not allowed in file names so the title fits the suggested name, e.g.
        // "Contest A/B?" becomes "Contest AB"; a title made only of such characters leaves an
        // empty segment between the underscores.
        var nomeArchivio = string.Concat(_vm.Evento.Titolo.Where(c => !Path.GetInvalidFileNameChars().Contains(c)));
        var dialog = new SaveFileDialog
        {
            Filter = "File PDF (*.pdf)|*.pdf",
            FileName = $"Partecipanti_{nomeArchivio}_{_vm.Evento.DataInizio:yyyy-MM-dd}.pdf"
        };
        if (dialog.ShowDialog() != true) return;
        try
        {
            PdfExportService.EsportaListaPartecipantiEvento(_vm.Evento, partecipanti, dialog.FileName);
            var u = SessionService.UtenteCorrente;
            // The log entry is written before the file is opened, so a failure to launch a viewer
            // still shows an export error although the PDF exists and was logged; without a
            // session user the id is null and the name "?".
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Export,
                "Export PDF partecipanti evento " + _vm.Evento.Titolo + " -> " + dialog.FileName);
            // On .NET 8, UseShellExecute is needed to open a document path with its associated
            // application instead of running it.
            Process.Start(new ProcessStartInfo(dialog.FileName) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show("Errore durante l'esportazione: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Recipients for both send buttons are rows ticked for sending whose PuoInviare is true;
    /// ticked rows without it are silently left out, so the warning can appear even with ticks.
    /// </summary>
    private List<Radioamatore> Selezionati() =>
        _vm.Radioamatori.Where(r => r.Selezionato && r.PuoInviare).Select(r => r.Radioamatore).ToList();

    private void InviaWhatsApp_Click(object sender, RoutedEventArgs e)
    {
        var scelti = Selezionati();
        if (scelti.Count == 0)
        {
            MessageBox.Show("Seleziona almeno un destinatario con consenso registrato (colonna Invia).",
                "Promemoria evento", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Every recipient's PDF lists all rows ticked in Partecipa, whether or not they are also
        // recipients.
        var partecipanti = _vm.Radioamatori
            .Where(r => r.Partecipa).Select(r => r.Radioamatore).ToList();

        var u = SessionService.UtenteCorrente;
        int inviati = 0;
        var saltati = new List<string>();
        foreach (var scelto in scelti)
        {
            if (!PromemoriaService.TelefonoValido(scelto.Telefono))
            {
                saltati.Add(scelto.NomeCompleto + " (nessun numero di telefono salvato)");
                continue;
            }
            try
            {
                // pdf stays null when generation fails and ApriWhatsApp is still called; that
                // member is then counted in inviati and also listed among the skipped with a note.
                string? pdf = null;
                try
                {
                    pdf = PromemoriaService.GeneraPdfPartecipantiEvento(
                        _vm.Evento, scelto, partecipanti, scelto.ConsensoWhatsAppColleghi);
                }
                catch (Exception exPdf)
                {
                    saltati.Add(scelto.NomeCompleto + " (PDF non generato: " + exPdf.Message + " — messaggio inviato comunque)");
                }

                var msg = PromemoriaService.ComponiMessaggioEvento(scelto, _vm.Evento);
                PromemoriaService.ApriWhatsApp(scelto.Telefono, msg, pdf);
                inviati++;
                LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Export,
                    "Promemoria evento \"" + _vm.Evento.Titolo + "\" inviato via WhatsApp a " + scelto.NomeCompleto);
            }
            catch (Exception ex)
            {
                saltati.Add(scelto.NomeCompleto + " (errore: " + ex.Message + ")");
            }
        }

        var sb = new StringBuilder(
            $"WhatsApp aperto per {inviati} destinatario/i: nella finestra di Esplora risorse " +
            "trovi il PDF gia' selezionato per ognuno, trascinalo nella chat corrispondente per allegarlo.");
        if (saltati.Count > 0)
            sb.Append("\n\nSaltati:\n").Append(string.Join("\n", saltati));
        MessageBox.Show(sb.ToString(), "Promemoria evento", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// async void because it is an event handler; members are sent one at a time, each await
    /// resuming on the UI thread, and failures are caught per member so the loop continues.
    /// </summary>
    private async void InviaEmail_Click(object sender, RoutedEventArgs e)
    {
        var scelti = Selezionati();
        if (scelti.Count == 0)
        {
            MessageBox.Show("Seleziona almeno un destinatario con consenso registrato (colonna Invia).",
                "Promemoria evento", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Checked once before the loop so a missing SMTP setup gives one warning instead of one
        // failure per recipient.
        if (!EmailSmtpService.Configurato)
        {
            MessageBox.Show(
                "Invio email non ancora configurato. Vai in Impostazioni > \"Invio Email (SMTP)\" e " +
                "completa email, server e password.",
                "Promemoria evento", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var partecipanti = _vm.Radioamatori
            .Where(r => r.Partecipa).Select(r => r.Radioamatore).ToList();

        var u = SessionService.UtenteCorrente;
        int inviati = 0;
        var saltati = new List<string>();
        foreach (var scelto in scelti)
        {
            if (!PromemoriaService.EmailValida(scelto.Email))
            {
                saltati.Add(scelto.NomeCompleto + " (nessuna email salvata)");
                continue;
            }
            try
            {
                string? pdf = null;
                try
                {
                    pdf = PromemoriaService.GeneraPdfPartecipantiEvento(
                        _vm.Evento, scelto, partecipanti, scelto.ConsensoWhatsAppColleghi);
                }
                catch (Exception exPdf)
                {
                    saltati.Add(scelto.NomeCompleto + " (PDF non generato: " + exPdf.Message + " — email inviata comunque)");
                }

                var msg = PromemoriaService.ComponiMessaggioEvento(scelto, _vm.Evento);
                // Email! relies on the EmailValida check above; each member gets a separate
                // message with the event title as subject.
                await EmailSmtpService.InviaAsync(new[] { scelto.Email! }, _vm.Evento.Titolo, msg, pdf);
                inviati++;
                LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Export,
                    "Promemoria evento \"" + _vm.Evento.Titolo + "\" inviato via email a " + scelto.NomeCompleto);
            }
            catch (Exception ex)
            {
                saltati.Add(scelto.NomeCompleto + " (errore: " + ex.Message + ")");
            }
        }

        var sb = new StringBuilder($"Email inviata a {inviati} destinatario/i.");
        if (saltati.Count > 0)
            sb.Append("\n\nSaltati:\n").Append(string.Join("\n", saltati));
        MessageBox.Show(sb.ToString(), "Promemoria evento", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
