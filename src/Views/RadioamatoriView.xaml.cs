/*
 * Code-behind for the member list. It creates its own RadioamatoriViewModel as DataContext, hides
 * the add and action controls for non-admin sessions, and wires row buttons that take their
 * Radioamatore from the clicked element's DataContext. Adding, editing and deleting go through a
 * modal dialog or a Yes/No prompt and then hand back to the view model. The WhatsApp and e-mail
 * handlers follow the same steps: consent check, contact check, week choice, shift lookup, a PDF
 * that may fail without stopping the send, message text, and then delivery through
 * PromemoriaService or EmailSmtpService.
 */
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class RadioamatoriView : UserControl
{
    private readonly RadioamatoriViewModel _vm;

    public RadioamatoriView()
    {
        InitializeComponent();
        _vm = new RadioamatoriViewModel();
        DataContext = _vm;

        // The admin check runs once, at construction, so the visibility of these controls is fixed
        // for the life of this view instance.
        if (!SessionService.IsAdmin)
        {
            BtnAggiungi.Visibility = Visibility.Collapsed;
            ColonnaAzioni.Visibility = Visibility.Collapsed;
        }
    }

    private void Aggiungi_Click(object sender, RoutedEventArgs e)
    {
        // Passing null instead of a member is what separates adding from Modifica_Click. The list
        // is reloaded only when the dialog returns true, so a cancelled dialog leaves the grid as
        // it was.
        var dlg = new DialogoRadioamatoreWindow(null) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() == true)
            _vm.Carica();
    }

    private void Modifica_Click(object sender, RoutedEventArgs e)
    {
        // Row buttons carry their member in DataContext. If the sender is not a FrameworkElement
        // bound to a Radioamatore, the handler returns without doing anything.
        if ((sender as FrameworkElement)?.DataContext is not Radioamatore r) return;
        var dlg = new DialogoRadioamatoreWindow(r) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() == true)
            _vm.Carica();
    }

    private void Elimina_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Radioamatore r) return;
        // The delete runs only on Yes. Answering No skips Elimina entirely.
        if (MessageBox.Show(
            $"Eliminare {r.NomeCompleto}? Verranno rimosse anche le disponibilita' e ricorrenze associate.",
            "Conferma eliminazione", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
        {
            _vm.Elimina(r);
        }
    }

    private void WhatsApp_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Radioamatore r) return;

        // Either consent flag is enough to go on. With both flags false, the handler stops before
        // any week is chosen.
        if (!r.ConsensoWhatsAppPersonale && !r.ConsensoWhatsAppColleghi)
        {
            MessageBox.Show(
                $"{r.NomeCompleto} non ha (ancora) un consenso registrato per il promemoria WhatsApp.\n\n" +
                "Raccogli la firma sul modulo cartaceo (sidebar → \"Modulo consenso\") e poi spunta il consenso " +
                "corretto in Modifica radioamatore.",
                "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // A number that TelefonoValido rejects stops the flow here, before the week dialog opens.
        if (!PromemoriaService.TelefonoValido(r.Telefono))
        {
            MessageBox.Show($"Nessun numero di telefono salvato per {r.NomeCompleto}.",
                "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var sceltaSettimana = new DialogoSceltaSettimanaWindow { Owner = Window.GetWindow(this) };
        if (sceltaSettimana.ShowDialog() != true) return;

        var lunedi = sceltaSettimana.Lunedi;
        // Sunday is always Monday plus six days. The pair labels the no-shift message and, in
        // Email_Click, the subject as well.
        var domenica = lunedi.AddDays(6);
        var turni = PromemoriaService.TurniSettimana(r.Id, lunedi);
        // An empty week stops here, so no PDF is generated and nothing is opened.
        if (turni.Count == 0)
        {
            MessageBox.Show($"Nessun turno nella settimana {lunedi:dd/MM}–{domenica:dd/MM} per {r.NomeCompleto}.",
                "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Usiamo il consenso per il gruppo di ambito solo se disponibile; altrimenti solo personale.
        var usaGruppo = r.ConsensoWhatsAppColleghi;

        // Se il PDF non riesce a generarsi (raro), continuiamo comunque solo col messaggio.
        string? percorsoPdf = null;
        // A PDF failure is caught and reported, but percorsoPdf stays null, so the message still
        // goes out without an attachment.
        try
        {
            percorsoPdf = PromemoriaService.GeneraPdfSettimana(r, lunedi, turni, usaGruppo);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Impossibile generare il PDF settimanale: {ex.Message}\n\nProseguo comunque solo con il messaggio.",
                "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        var testo = PromemoriaService.ComponiMessaggio(r, lunedi, domenica);
        try
        {
            // ApriWhatsApp receives the path even when it is null. The hint about dragging the PDF
            // into the chat appears only when a file was produced.
            PromemoriaService.ApriWhatsApp(r.Telefono, testo, percorsoPdf);
            if (percorsoPdf != null)
                MessageBox.Show(
                    "WhatsApp aperto col messaggio pronto. Nella finestra di Esplora risorse trovi il PDF gia' selezionato: " +
                    "trascinalo nella chat per allegarlo (WhatsApp non permette di allegare file automaticamente da un link).",
                    "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Impossibile aprire WhatsApp: {ex.Message}", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// This handler is async void because it is an event handler. The awaited send has its own
    /// try/catch.
    /// </summary>
    private async void Email_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Radioamatore r) return;

        // E-mail reminders are gated on the same two WhatsApp consent flags.
        if (!r.ConsensoWhatsAppPersonale && !r.ConsensoWhatsAppColleghi)
        {
            MessageBox.Show(
                $"{r.NomeCompleto} non ha (ancora) un consenso registrato per il promemoria (WhatsApp o email).\n\n" +
                "Raccogli la firma sul modulo cartaceo (sidebar → \"Modulo consenso\") e poi spunta il consenso corretto " +
                "in Modifica radioamatore.",
                "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (!PromemoriaService.EmailValida(r.Email))
        {
            MessageBox.Show($"Nessuna email salvata per {r.NomeCompleto}.",
                "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // SMTP configuration is checked before the week dialog, so the user is never asked for a
        // week that cannot be sent.
        if (!EmailSmtpService.Configurato)
        {
            MessageBox.Show(
                "Invio email non ancora configurato. Vai in Impostazioni > \"Invio Email (SMTP)\" e completa email, server e password.",
                "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var sceltaSettimana = new DialogoSceltaSettimanaWindow { Owner = Window.GetWindow(this) };
        if (sceltaSettimana.ShowDialog() != true) return;

        var lunedi = sceltaSettimana.Lunedi;
        var domenica = lunedi.AddDays(6);
        var turni = PromemoriaService.TurniSettimana(r.Id, lunedi);
        if (turni.Count == 0)
        {
            MessageBox.Show($"Nessun turno nella settimana {lunedi:dd/MM}–{domenica:dd/MM} per {r.NomeCompleto}.",
                "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var usaGruppo = r.ConsensoWhatsAppColleghi;
        string? percorsoPdf = null;
        try
        {
            percorsoPdf = PromemoriaService.GeneraPdfSettimana(r, lunedi, turni, usaGruppo);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Impossibile generare il PDF settimanale: {ex.Message}\n\nProseguo comunque solo con il messaggio.",
                "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        var oggetto = $"Turni settimana {lunedi:dd/MM}–{domenica:dd/MM}";
        var testo = PromemoriaService.ComponiMessaggio(r, lunedi, domenica);

        // The user sees the recipient, subject and body before sending. Cancelling here abandons
        // the send after the PDF has already been generated.
        var conferma = new DialogoConfermaEmailWindow(r.Email, oggetto, testo) { Owner = Window.GetWindow(this) };
        if (conferma.ShowDialog() != true) return;

        try
        {
            // The recipient list holds only this member's address. percorsoPdf may be null, in
            // which case the mail goes without an attachment.
            await EmailSmtpService.InviaAsync([r.Email], oggetto, testo, percorsoPdf);
            MessageBox.Show($"Email inviata a {r.NomeCompleto}.", "Promemoria turni", MessageBoxButton.OK, MessageBoxImage.Information);
            // The log entry is written only after a successful send and is recorded as Export.
            // With no current user, it gets a null id and the username "?".
            var utenteCorrente = SessionService.UtenteCorrente;
            ZalbeZo.Data.LogRepository.Registra(
                utenteCorrente?.Id, utenteCorrente?.Username ?? "?",
                TipoAzione.Export,
                $"Promemoria turni {lunedi:yyyy-MM-dd} inviato via email a {r.NomeCompleto}");
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Impossibile inviare l'email: {ex.Message}", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
