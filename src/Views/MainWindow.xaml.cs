/*
 * Hosts the main screen after login. It fills the header and the side menu from the current
 * session and swaps views in a single content area. At startup it checks coverage and upcoming
 * events and starts the inactivity timer. Manual exit and automatic lock follow the same route:
 * end the session, empty the temporary folders for PDFs and attachments, open a new login window,
 * and close this one. Closing this window stops the inactivity timer. Admin-only entries in the
 * menu are collapsed in XAML and shown only when the session user is an administrator.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

/// <summary>
/// Controller della finestra principale (shell): barra utente, menu e
/// ContenutoPrincipale per cambiare vista. Le voci riservate (Utenti,
/// Impostazioni, Prima nota, progetti, Protocollo, Backup) sono visibili solo
/// se l'utente corrente è amministratore.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();

        // Session-dependent labels and button visibility need the named elements created by
        // InitializeComponent, so they are set after it.
        LblVersioneAutore.Text = "v" + App.Versione + " — Sviluppato da Autore Esempio — autore@example.com";
        AggiornaUI();
        AggiornaTestoBottoneTema();

        // Vista iniziale: dashboard di benvenuto.
        ContenutoPrincipale.Content = new HomeView();

        // Avviso copertura critica per i prossimi 7 giorni (per tutti gli utenti:
        // è un problema di sicurezza del circolo).
        MostraAvvisoCoperturaCritica();

        // Promemoria eventi nei prossimi 3 giorni (solo admin, problema di coordinamento).
        MostraAvvisoEventiImminenti();

        // Blocco automatico per inattività (timer di sessione).
        InattivitaService.Avvia(EseguiBloccoAutomatico);
        // The inactivity timer is stopped whenever this window closes. This includes the Close()
        // at the end of ApriLogin, so logout and the automatic lock both end the timer through
        // this handler.
        Closed += (_, _) => InattivitaService.Ferma();
    }

    /// <summary>
    /// Blocco automatico per inattività: logout e ritorno al login.
    /// Come "Esci" (logout con motivo, pulizia temp) più un avviso.
    /// </summary>
    private void EseguiBloccoAutomatico()
    {
        // The session ends before the message box appears, so it is already logged out while the
        // notice waits for OK. The timeout is shown as whole minutes, for example 15 for a
        // 15-minute timeout.
        AuthService.Logout($"Blocco automatico per inattivita' ({InattivitaService.Timeout.TotalMinutes:0} minuti)");
        MessageBox.Show(
            $"Sessione bloccata per inattivita' ({InattivitaService.Timeout.TotalMinutes:0} minuti). " +
            "Accedi di nuovo per continuare.",
            "Blocco automatico", MessageBoxButton.OK, MessageBoxImage.Information);
        // This is the same cleanup that Esci_Click runs, followed by the return to a fresh login
        // window.
        PromemoriaService.PuliziaCartellaPdf();
        DocumentiInterniService.PuliziaCartellaTemp();
        ProtocolloAllegatiService.PuliziaCartellaTemp();
        ApriLogin();
    }

    private void Tema_Click(object sender, RoutedEventArgs e)
    {
        // The theme switches between "Scuro" and "Chiaro". Any stored value other than "Scuro",
        // including an empty one, switches to "Scuro".
        string attuale = ImpostazioniService.LeggiTema();
        ImpostazioniService.ImpostaTema(attuale == ImpostazioniService.TemaScuro
            ? ImpostazioniService.TemaChiaro
            : ImpostazioniService.TemaScuro);
        AggiornaTestoBottoneTema();
        MessageBox.Show("Riavvia l'app (chiudi e riapri) per applicare il nuovo tema.",
            "Tema", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void AggiornaTestoBottoneTema()
    {
        // The button always offers the theme that is not currently stored.
        BtnTema.Content = ImpostazioniService.LeggiTema() == ImpostazioniService.TemaScuro ? "☀  Tema chiaro" : "🌙  Tema scuro";
    }

    /// <summary>
    /// Mostra il banner se ci sono ore con 0 o 1 radioamatore nei prossimi 7
    /// giorni (problema di sicurezza del circolo, visibile a tutti).
    /// </summary>
    private void MostraAvvisoCoperturaCritica()
    {
        var avvisi = NotificheService.CalcolaAvvisi(7);
        if (avvisi.Count == 0)
        {
            return;
        }

        // OreRosso is added up over all the affected days. For example, two days with 3 and 2 red
        // hours give "5 ore ... (2 giorni coinvolti)".
        int oreRosse = avvisi.Sum(a => a.OreRosso);
        LblBannerAvviso.Text =
            $"⚠ {oreRosse} ore con 0-1 radioamatore disponibile nei prossimi 7 giorni " +
            $"({avvisi.Count} giorni coinvolti) — controlla il Calendario.";
        // The banner stays visible until it is closed with ✕ or a new main window is built, for
        // example after the next login.
        BannerAvviso.Visibility = Visibility.Visible;

        // Notifica Windows (toast): cattura l'attenzione anche se
        // l'app non è in primo piano.
        NotificheService.MostraToast(avvisi);
    }

    /// <summary>
    /// Promemoria eventi nei prossimi 3 giorni: avviso informativo (MessageBox)
    /// una volta all'accesso, visibile solo agli amministratori (il problema è
    /// di coordinamento circolo). Silenzioso se nessun evento imminente.
    /// </summary>
    private void MostraAvvisoEventiImminenti()
    {
        // Non-administrators never see the event reminder.
        if (!SessionService.IsAdmin)
        {
            return;
        }

        var eventi = NotificheService.CalcolaAvvisiEventi(3);
        if (eventi.Count == 0)
        {
            return;
        }

        // Each event becomes one bullet line. The warning marker is added only when SottoMinimo is
        // true.
        var righe = eventi.Select(e =>
            $"• {e.PeriodoTesto} — {e.Titolo} ({e.TipoEventoNome}): {e.TestoPartecipanti} partecipanti" +
            (e.SottoMinimo ? " ⚠ sotto il minimo" : ""));
        MessageBox.Show(
            "Eventi nei prossimi 3 giorni — verifica la partecipazione:\n\n" + string.Join("\n", righe) +
            "\n\nApri \"Eventi\" per controllare o aggiornare l'elenco dei partecipanti.",
            "Promemoria eventi", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void ChiudiBanner_Click(object sender, RoutedEventArgs e)
    {
        BannerAvviso.Visibility = Visibility.Collapsed;
    }

    private void Home_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new HomeView();
    }

    private void Calendario_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new CalendarioMensileView();
    }

    /// <summary>
    /// Aggiorna intestazione, utente corrente e visibilità dei pulsanti di
    /// navigazione in base all'utente e al suo ruolo.
    /// </summary>
    private void AggiornaUI()
    {
        // Intestazione: nome del circolo in maiuscolo (fallback generico).
        string circolo = ImpostazioniService.LeggiCircolo();
        // An empty or blank club name falls back to the fixed placeholder. Any other name is shown
        // in upper case with invariant culture.
        LblCircolo.Text = string.IsNullOrWhiteSpace(circolo)
            ? "ASSOCIAZIONE ESEMPIO"
            : circolo.ToUpperInvariant();

        // Utente corrente mostrato come "username  (Ruolo)".
        Utente? utente = SessionService.UtenteCorrente;
        // With no user in session, the user label stays empty and every admin-only button stays
        // collapsed as declared in XAML.
        if (utente != null)
        {
            LblUtente.Text = $"{utente.Username}  ({utente.Ruolo})";

            // Voci riservate all'amministratore: visibili solo se IsAdmin.
            BtnUtenti.Visibility = SessionService.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            BtnImpostazioni.Visibility = SessionService.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            BtnPrimaNota.Visibility = SessionService.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            BtnMimit.Visibility = SessionService.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            BtnProtocollo.Visibility = SessionService.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            BtnBackupOra.Visibility = SessionService.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>Apre le impostazioni dopo la conferma della password dell'utente corrente.</summary>
    private void Impostazioni_Click(object sender, RoutedEventArgs e)
    {
        var utente = SessionService.UtenteCorrente;
        if (utente == null)
        {
            return;
        }

        // The dialog checks against the hash stored now, so a password changed after login counts.
        // Only a true result opens the settings; cancelling or closing the dialog leaves the current view in place.
        var salvato = new UtenteRepository().Elenca().FirstOrDefault(u => u.Id == utente.Id);
        if (salvato == null)
        {
            return;
        }

        var conferma = new DialogoConfermaPasswordWindow(salvato.PasswordHash) { Owner = this };
        if (conferma.ShowDialog() != true)
        {
            return;
        }

        ContenutoPrincipale.Content = new ImpostazioniView();
    }

    private void Utenti_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new UtentiView();
    }

    /// <summary>Apre il manuale utente in PDF con l'app associata.</summary>
    private void Manuale_Click(object sender, RoutedEventArgs e)
    {
        ApriPdf("manuale-utente.pdf", "Manuale utente");
    }

    /// <summary>Apre il documento sulla tutela dei dati personali.</summary>
    private void RiferimentiLegali_Click(object sender, RoutedEventArgs e)
    {
        ApriPdf("riferimenti-legali-sicurezza.pdf", "Riferimenti legali e sicurezza");
    }

    /// <summary>Apre il modulo di consenso da stampare e compilare.</summary>
    private void ModuloConsenso_Click(object sender, RoutedEventArgs e)
    {
        ApriPdf("modulo-consenso-whatsapp.pdf", "Modulo consenso WhatsApp");
    }

    /// <summary>Apre un PDF dalla cartella "docs" con l'app associata.</summary>
    private static void ApriPdf(string nomeFile, string titolo)
    {
        // The PDFs are looked up in a "docs" folder under the application's base directory, not
        // under the working directory.
        string pdfPath = Path.Combine(AppContext.BaseDirectory, "docs", nomeFile);
        if (!File.Exists(pdfPath))
        {
            MessageBox.Show(titolo + " non trovato in:\n" + pdfPath, titolo,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            // UseShellExecute = true makes Windows open the PDF with its associated application.
            // Without it, Process.Start tries to run the file as a program.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(pdfPath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show("Impossibile aprire " + titolo.ToLower() + ": " + ex.Message, "Errore",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Cambia la password dell'utente loggato tramite il dialogo di nuova
    /// password e registra l'operazione nel log. Disponibile a tutti gli
    /// utenti autenticati (anche non admin).
    /// </summary>
    private void CambiaPassword_Click(object sender, RoutedEventArgs e)
    {
        var utente = SessionService.UtenteCorrente;
        if (utente == null)
        {
            return;
        }

        var win = new DialogoNuovaPasswordWindow(
            "Cambia la tua password",
            "Scegli una nuova password (almeno 8 caratteri, con lettere e numeri).")
        { Owner = this };
        if (win.ShowDialog() != true)
        {
            return;
        }

        var repo = new UtenteRepository();
        // The change is written first and then logged under the user's own id and username.
        repo.CambiaPassword(utente.Id, win.NuovaPassword);
        LogRepository.Registra(utente.Id, utente.Username, TipoAzione.CambioPassword,
            "Cambio password personale");

        MessageBox.Show("Password aggiornata.", "Cambio password",
            MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void Radioamatori_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new RadioamatoriView();
    }

    private void Ricorrenze_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new RicorrenzeView();
    }

    private void Eventi_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new EventiView();
    }

    /// <summary>Apre la prima nota (riservata all'admin).</summary>
    private void PrimaNota_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new PrimaNotaView();
    }

    /// <summary>Apre i progetti MIMIT (riservato all'admin).</summary>
    private void Mimit_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new MimitView();
    }

    /// <summary>Apre il Protocollo dei documenti in uscita (riservato all'admin).</summary>
    private void Protocollo_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new ProtocolloView();
    }

    /// <summary>Apre le comunicazioni interne (modello separato dal Protocollo).</summary>
    private void ComunicazioniInterne_Click(object sender, RoutedEventArgs e)
    {
        ContenutoPrincipale.Content = new DocumentiInterniView();
    }

    /// <summary>
    /// Esporta un PDF nella cartella temporanea:
    /// - calendario dell'intero mese corrente se si sceglie "mensile";
    /// - dettaglio della settimana di riferimento se si sceglie "settimanale".
    /// Poi lo apre nel visualizzatore integrato; la cartella temporanea viene
    /// ripulita all'uscita.
    /// </summary>
    private void EsportaPdf_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new DialogoEsportaPdfWindow { Owner = this };
        if (dlg.ShowDialog() != true)
        {
            return;
        }

        DateTime oggi = DateTime.Today;
        string nomeFile;
        DateTime inizioSettimana = default;
        // The monthly export always covers the current month, whatever day was picked in the
        // dialog.
        if (dlg.EMensile)
        {
            nomeFile = $"Calendario_{oggi:yyyy-MM}.pdf";
        }
        else
        {
            // Giorno scelto dall'utente: ogni data dentro la settimana lo individua.
            DateTime rif = dlg.GiornoRiferimento.Date;
            // DayOfWeek counts Sunday as 0 through Saturday as 6, so (d + 6) % 7 is the number of
            // days since Monday. A Wednesday (3) goes back 2 days. A Sunday (0) goes back 6 days,
            // to the Monday of the same Monday-to-Sunday week.
            inizioSettimana = rif.AddDays(-(((int)rif.DayOfWeek + 6) % 7)); // lunedi'
            nomeFile = $"Dettaglio_settimana_{inizioSettimana:yyyy-MM-dd}.pdf";
        }

        string path = Path.Combine(PromemoriaService.CartellaPdfTemporanei, nomeFile);

        try
        {
            // CreateDirectory does nothing if the folder already exists. It is needed because
            // cleanup at logout may have removed the folder.
            Directory.CreateDirectory(PromemoriaService.CartellaPdfTemporanei);
            if (dlg.EMensile)
            {
                PdfExportService.EsportaCalendarioMensile(oggi.Year, oggi.Month, path);
            }
            else
            {
                PdfExportService.EsportaSettimanaDettagliata(inizioSettimana, path);
            }

            string descrizione = dlg.EMensile
                ? $"Export PDF calendario mensile {oggi:yyyy-MM}"
                : $"Export PDF settimana dal {inizioSettimana:yyyy-MM-dd}";

            var utente = SessionService.UtenteCorrente;
            // If there is no session user, the export is still logged, with a null id and "?" as
            // the username.
            LogRepository.Registra(utente?.Id, utente?.Username ?? "?",
                                   TipoAzione.Export, descrizione);

            // Lo mostriamo dentro l'app.
            new VisualizzatorePdfWindow(path) { Owner = this }.Show();
        }
        catch (Exception ex)
        {
            // Failures in the export, the logging or the viewer's constructor all end up here as a
            // single message.
            MessageBox.Show("Errore durante l'esportazione: " + ex.Message, "Errore",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BackupOra_Click(object sender, RoutedEventArgs e)
    {
        // A false result is reported as today's backup already being present. The log entry is
        // written only when a backup was actually made.
        bool fatto = BackupService.EseguiSeNecessario();
        if (fatto)
        {
            var u = SessionService.UtenteCorrente;
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Backup, "Backup manuale dalla schermata principale");
            MessageBox.Show("Backup eseguito.", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else
        {
            MessageBox.Show("Il backup di oggi e' gia' presente.", "Backup",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Chiude l'applicazione direttamente dalla schermata principale, senza
    /// passare per il login.
    /// </summary>
    private void ChiudiApp_Click(object sender, RoutedEventArgs e)
    {
        // The inactivity timer is stopped before the application shuts down.
        InattivitaService.Ferma();
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Esce: chiude la sessione tramite AuthService, ripulisce le cartelle
    /// temporanee e torna alla finestra di login.
    /// </summary>
    private void Esci_Click(object sender, RoutedEventArgs e)
    {
        // The timer is stopped before logout, so the automatic lock cannot fire while the exit is
        // in progress.
        InattivitaService.Ferma();
        // A null reason separates a manual exit from the automatic lock, which passes a timeout
        // message.
        AuthService.Logout(null);
        PromemoriaService.PuliziaCartellaPdf();
        DocumentiInterniService.PuliziaCartellaTemp();
        ProtocolloAllegatiService.PuliziaCartellaTemp();
        ApriLogin();
    }

    /// <summary>Apre una nuova LoginWindow rendendola finestra principale e chiude questa.</summary>
    private void ApriLogin()
    {
        var login = new LoginWindow();
        // The new login window becomes the main window before Close(), so closing this window does
        // not end the application. Close() also raises Closed, which stops the inactivity timer.
        Application.Current.MainWindow = login;
        login.Show();
        Close();
    }
}
