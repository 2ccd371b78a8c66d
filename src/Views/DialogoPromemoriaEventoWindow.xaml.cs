/*
 * Sends the reminder for an event to chosen participants, by WhatsApp or e-mail, each with a
 * personal PDF of the participant list. The view model built from the event supplies the
 * participant rows. Selezionati picks the recipients, and both handlers loop over them the same
 * way: skip missing contacts, try the PDF, send anyway, log each success and show a summary with
 * the skipped names and reasons.
 */
using System.Text;
using System.Windows;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;
using Microsoft.Win32;

namespace ZalbeZo.Views;

public partial class DialogoPromemoriaEventoWindow : Window
{
    private readonly DialogoPromemoriaEventoViewModel _vm;

    public DialogoPromemoriaEventoWindow(Evento evento)
    {
        InitializeComponent();
        FinestraEstensioni.AdattaASchermo(this);
        _vm = new DialogoPromemoriaEventoViewModel(evento);
        DataContext = _vm;
    }

    /// <summary>
    /// Recipients are rows ticked for sending whose member has ConsensoWhatsApp set; the same
    /// filter gates the e-mail button, so a member without that flag gets no e-mail either.
    /// </summary>
    private List<Radioamatore> Selezionati() =>
        _vm.Partecipanti.Where(p => p.Selezionato && p.Radioamatore.ConsensoWhatsApp)
           .Select(p => p.Radioamatore).ToList();

    private void Invia_Click(object sender, RoutedEventArgs e)
    {
        var scelti = Selezionati();
        if (scelti.Count == 0)
        {
            MessageBox.Show("Seleziona almeno un destinatario con consenso registrato.",
                "Promemoria evento", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Every row of Partecipanti goes into the PDF, not only the ticked recipients; the e-mail
        // handler builds the same list as tutti.
        var partecipanti = _vm.Partecipanti.Select(p => p.Radioamatore).ToList();

        var u = SessionService.UtenteCorrente;
        int inviati = 0;
        var saltati = new List<string>();
        foreach (var scelto in scelti)
        {
            // Members whose Telefono fails TelefonoValido are reported and skipped before any PDF
            // is made.
            if (!PromemoriaService.TelefonoValido(scelto.Telefono))
            {
                saltati.Add(scelto.NomeCompleto + " (nessun numero di telefono salvato)");
                continue;
            }
            try
            {
                // A failed PDF leaves pdf null and ApriWhatsApp is still called; that member is
                // then counted as sent and also listed as skipped.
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
                // Catches failures for this member so the loop goes on with the rest.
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
    /// async void event handler: members are sent one by one, each await resuming on the UI thread,
    /// and errors are caught per member rather than escaping the handler.
    /// </summary>
    private async void InviaEmail_Click(object sender, RoutedEventArgs e)
    {
        var scelti = Selezionati();
        if (scelti.Count == 0)
        {
            MessageBox.Show("Seleziona almeno un destinatario con consenso registrato.",
                "Promemoria evento", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Checked before the loop so a missing SMTP setup gives one warning instead of a failure
        // per member.
        if (!EmailSmtpService.Configurato)
        {
            MessageBox.Show(
                "Invio email non ancora configurato. Vai in Impostazioni > \"Invio Email (SMTP)\" e " +
                "completa email, server e password.",
                "Promemoria evento", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var tutti = _vm.Partecipanti.Select(p => p.Radioamatore).ToList();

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
                        _vm.Evento, scelto, tutti, scelto.ConsensoWhatsAppColleghi);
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

    /// <summary>
    /// Closes without setting DialogResult, so a caller that showed this window modally gets false.
    /// </summary>
    private void Chiudi_Click(object sender, RoutedEventArgs e) => Close();
}
