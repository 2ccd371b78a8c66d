/*
 * Code-behind for the settings screen: each button handler gathers input through dialogs and
 * confirmations, calls a static service (BackupService, PortaleWebService,
 * PortaleWebPasswordService) or the view model, logs the action and reports the outcome in a
 * message box. The view model is created once, used as DataContext, and is the only state the
 * handlers share besides the paired password controls. Destructive steps (restore, import) ask for
 * confirmation only after every other input has been chosen. Every log entry takes the current
 * session user, falling back to a null id and "?" when no one is logged in.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;
using Microsoft.Win32;

namespace ZalbeZo.Views
{
    public partial class ImpostazioniView : UserControl
    {
        /// <summary>
        /// Single view model for this screen's lifetime; the XAML bindings and the handlers both
        /// read and write it, so they always see the same values.
        /// </summary>
        private readonly ImpostazioniViewModel _vm;

        public ImpostazioniView()
        {
            InitializeComponent();
            _vm = new ImpostazioniViewModel();
            DataContext = _vm;
        }

        /// <summary>
        /// Takes the database backup for today on demand; the service reports false when it writes
        /// nothing, and the user is then told today's backup already exists.
        /// </summary>
        private void BackupOra_Click(object sender, RoutedEventArgs e)
        {
            if (BackupService.EseguiSeNecessario())
            {
                var u = SessionService.UtenteCorrente;
                LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Backup, "Backup manuale da Impostazioni");
                // Reloads view-model data only after a new file was written, so the new backup can
                // show up without reopening the screen.
                _vm.Carica();
                MessageBox.Show("Backup eseguito.", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                MessageBox.Show("Il backup di oggi e' gia' presente.", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Restores the database backup of the row whose Ripristina button was clicked.
        /// </summary>
        private void Ripristina_Click(object sender, RoutedEventArgs e)
        {
            // Each row's DataContext must be a FileInfo; any other sender or context returns
            // silently, with no dialog and no restore.
            if ((sender as Button)?.DataContext is not FileInfo fi) return;
            // The prompt shows the file's last-write time, for example 03/05/2024 21:15, so the
            // user can tell backups apart before overwriting.
            if (MessageBox.Show($"Ripristinare il backup del {fi.LastWriteTime:dd/MM/yyyy HH:mm}? Il database attuale verra' sovrascritto.",
                "Conferma ripristino", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            BackupService.Ripristina(fi.FullName);
            var u = SessionService.UtenteCorrente;
            // Logged only after Ripristina returns, so a restore that throws leaves no log entry.
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Backup, "Ripristinato backup " + fi.Name);
            MessageBox.Show("Ripristino completato. Chiudi e riapri l'app per applicare le modifiche.", "Ripristino completato", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Same flow as the database backup, but false can also mean there were no documents to
        /// save, which the else message covers.
        /// </summary>
        private void BackupDocumentiOra_Click(object sender, RoutedEventArgs e)
        {
            if (BackupService.EseguiBackupDocumentiSeNecessario())
            {
                var u = SessionService.UtenteCorrente;
                LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Backup, "Backup manuale documentivari da Impostazioni");
                _vm.Carica();
                MessageBox.Show("Backup eseguito.", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                MessageBox.Show("Nessun documento da salvare, oppure il backup di oggi e' gia' presente.", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Document restore overwrites files with the same name and leaves the rest, so it does not
        /// ask the user to reopen the app.
        /// </summary>
        private void RipristinaDocumenti_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.DataContext is not FileInfo fi) return;
            if (MessageBox.Show($"Ripristinare i documenti dal backup del {fi.LastWriteTime:dd/MM/yyyy HH:mm}? " +
                "I file gia' presenti con lo stesso nome verranno sovrascritti, gli altri restano invariati.",
                "Conferma ripristino", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            BackupService.RipristinaDocumenti(fi.FullName);
            var u = SessionService.UtenteCorrente;
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Backup, "Ripristinato backup documentivari " + fi.Name);
            MessageBox.Show("Ripristino completato.", "Ripristino completato", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Builds an encrypted archive to move the data to another PC; passphrase first, then
        /// destination, so cancelling either leaves nothing written.
        /// </summary>
        private void Esporta_Click(object sender, RoutedEventArgs e)
        {
            // confermaRipetizione asks for the passphrase twice, since it is never stored and a
            // typo would make the archive unreadable.
            var dlg = new DialogoPassphraseWindow("Esporta per nuovo PC",
                "Scegli una passphrase: servira' per importare i dati sul nuovo PC. Conservala in un posto sicuro, non e' recuperabile.",
                confermaRipetizione: true)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlg.ShowDialog() != true) return;

            // The proposed name carries only the date; the user can rename it in the dialog.
            var sfd = new SaveFileDialog
            {
                Filter = "Archivio trasferimento (*.zip)|*.zip",
                FileName = $"ZalbeZo_export_{DateTime.Now:yyyy-MM-dd}.zip"
            };
            if (sfd.ShowDialog() != true) return;

            try
            {
                // Any failure inside the export is caught below and shown as a message; the log
                // entry and success message happen only if it completes.
                BackupService.EsportaPerNuovoPC(sfd.FileName, dlg.Passphrase);
                var u = SessionService.UtenteCorrente;
                LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Backup, "Export per nuovo PC -> " + sfd.FileName);
                MessageBox.Show($"Archivio creato in:\n{sfd.FileName}\n\nCopialo sul nuovo PC insieme alla passphrase scelta (non viene salvata da nessuna parte).",
                    "Esportazione completata", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Errore durante l'esportazione: {ex.Message}", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Encrypted copy of the database alone to a folder or external disk, using the same export
        /// routine as the PC transfer.
        /// </summary>
        private void CopiaEsterna_Click(object sender, RoutedEventArgs e)
        {
            var dlgFolder = new OpenFolderDialog { Title = "Scegli la cartella o il disco esterno" };
            if (dlgFolder.ShowDialog() != true) return;

            var dlgPass = new DialogoPassphraseWindow("Copia cifrata su disco esterno",
                "Scegli una passphrase: servira' per aprire questa copia in caso di ripristino. Conservala in un posto sicuro, non e' recuperabile.",
                confermaRipetizione: true)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlgPass.ShowDialog() != true) return;

            // The name includes hours, minutes and seconds, for example
            // ZalbeZo_backup_2024-05-03_211502.zip, so several copies on the same day do not
            // overwrite each other.
            string dest = Path.Combine(dlgFolder.FolderName, $"ZalbeZo_backup_{DateTime.Now:yyyy-MM-dd_HHmmss}.zip");
            try
            {
                BackupService.EsportaPerNuovoPC(dest, dlgPass.Passphrase);
                var u = SessionService.UtenteCorrente;
                LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Backup, "Copia cifrata su disco esterno -> " + dest);
                MessageBox.Show($"Copia creata in:\n{dest}", "Copia completata", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Errore durante la copia: {ex.Message}", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same as the encrypted copy, but includiDocumenti: true adds the documents to the
        /// archive.
        /// </summary>
        private void CopiaEsternaCompleta_Click(object sender, RoutedEventArgs e)
        {
            var dlgFolder = new OpenFolderDialog { Title = "Scegli la cartella o il disco esterno" };
            if (dlgFolder.ShowDialog() != true) return;

            var dlgPass = new DialogoPassphraseWindow("Copia completa su disco esterno",
                "Scegli una passphrase: servira' per aprire questa copia in caso di ripristino. Conservala in un posto sicuro, non e' recuperabile.",
                confermaRipetizione: true)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlgPass.ShowDialog() != true) return;

            // The extra "completo" in the name keeps full copies apart from database-only ones in
            // the same folder.
            string dest = Path.Combine(dlgFolder.FolderName, $"ZalbeZo_backup_completo_{DateTime.Now:yyyy-MM-dd_HHmmss}.zip");
            try
            {
                BackupService.EsportaPerNuovoPC(dest, dlgPass.Passphrase, includiDocumenti: true);
                var u = SessionService.UtenteCorrente;
                LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Backup, "Copia completa su disco esterno -> " + dest);
                MessageBox.Show($"Copia completa (database + documenti) creata in:\n{dest}", "Copia completata", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Errore durante la copia: {ex.Message}", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sets the folder the secondary automatic backup writes to; cancelling the dialog leaves
        /// the current setting unchanged.
        /// </summary>
        private void ScegliBackupSecondario_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFolderDialog { Title = "Scegli il disco/cartella per il backup automatico secondario" };
            if (dlg.ShowDialog() != true) return;
            _vm.ImpostaCartellaBackupSecondaria(dlg.FolderName);
            var u = SessionService.UtenteCorrente;
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Modifica, "Impostato backup automatico secondario -> " + dlg.FolderName);
            MessageBox.Show($"Backup automatico secondario attivo su:\n{dlg.FolderName}", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Passing null turns the secondary backup off; unlike the set path it shows no message,
        /// only logs.
        /// </summary>
        private void DisattivaBackupSecondario_Click(object sender, RoutedEventArgs e)
        {
            _vm.ImpostaCartellaBackupSecondaria(null);
            var u = SessionService.UtenteCorrente;
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Modifica, "Disattivato backup automatico secondario");
        }

        /// <summary>
        /// Order is file, passphrase, then overwrite confirmation, so the current database is
        /// touched only after all three are given.
        /// </summary>
        private void Importa_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Filter = "Archivio trasferimento (*.zip)|*.zip"
            };
            if (ofd.ShowDialog() != true) return;

            var dlg = new DialogoPassphraseWindow("Importa da altro PC",
                "Inserisci la passphrase scelta al momento dell'esportazione.", confermaRipetizione: false)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlg.ShowDialog() != true) return;

            if (MessageBox.Show("Il database attuale verra' sovrascritto con quello importato. Continuare?",
                "Conferma importazione", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

            try
            {
                // No log entry here, since the imported database takes over from the current one.
                BackupService.ImportaDaNuovoPC(ofd.FileName, dlg.Passphrase);
                MessageBox.Show("Importazione completata. Chiudi e riapri l'app per applicare le modifiche.", "Importazione completata", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // A CryptographicException is reported as a wrong passphrase or an invalid
                // archive; every other exception falls to the generic handler with its own
                // message.
                MessageBox.Show("Passphrase errata o archivio non valido.", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Errore durante l'importazione: {ex.Message}", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// One Save button stores three groups of ministry-letter settings in sequence; the
        /// confirmation appears only if all three calls return.
        /// </summary>
        private void SalvaFirmatarioMimit_Click(object sender, RoutedEventArgs e)
        {
            _vm.SalvaCartaIntestataMimit();
            _vm.SalvaIspettorato();
            _vm.SalvaFirmatarioMimit();
            MessageBox.Show("Salvato.", "Comunicazioni MIMIT", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Detects SMTP settings from the club email; an empty host afterwards is read as an
        /// unrecognised domain.
        /// </summary>
        private void RilevaSmtp_Click(object sender, RoutedEventArgs e)
        {
            _vm.RilevaPresetSmtp();
            if (string.IsNullOrWhiteSpace(_vm.SmtpHost))
                MessageBox.Show("Dominio non riconosciuto automaticamente: inserisci host/porta manualmente (richiedili al tuo gestore email).", "Invio Email (SMTP)", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Email and host are required; the password may be empty and is still passed on.
        /// </summary>
        private void SalvaSmtp_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_vm.EmailCircolo) || string.IsNullOrWhiteSpace(_vm.SmtpHost))
            {
                MessageBox.Show("Email del circolo e Server SMTP sono obbligatori.", "Invio Email (SMTP)", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The password lives in whichever of the two paired controls is visible, so it is read
            // from that one.
            string password = TxtSmtpPasswordVisibile.Visibility == Visibility.Visible
                ? TxtSmtpPasswordVisibile.Text
                : TxtSmtpPassword.Password;
            _vm.SalvaSmtp(password);
            // Both controls are cleared after saving so the password does not stay on screen or in
            // either box.
            TxtSmtpPassword.Password = string.Empty;
            TxtSmtpPasswordVisibile.Text = string.Empty;
            MessageBox.Show("Configurazione email salvata.", "Invio Email (SMTP)", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Switches between the masked and plain password controls, copying the current value into
        /// the one being shown so no typed text is lost, e.g. checking the box copies the
        /// PasswordBox text into the TextBox before swapping visibility.
        /// </summary>
        private void MostraSmtpPassword_Click(object sender, RoutedEventArgs e)
        {
            bool mostra = ChkMostraSmtpPassword.IsChecked == true;
            if (mostra)
                TxtSmtpPasswordVisibile.Text = TxtSmtpPassword.Password;
            else
                TxtSmtpPassword.Password = TxtSmtpPasswordVisibile.Text;

            TxtSmtpPassword.Visibility = mostra ? Visibility.Collapsed : Visibility.Visible;
            TxtSmtpPasswordVisibile.Visibility = mostra ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the local repository folder the portal is published from; that folder is required
        /// before publishing.
        /// </summary>
        private void SceglicartellaRepoPortale_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFolderDialog { Title = "Scegli la cartella del clone locale di GardeTra" };
            if (dlg.ShowDialog() != true) return;
            _vm.ImpostaCartellaRepoPortale(dlg.FolderName);
            var u = SessionService.UtenteCorrente;
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Modifica, "Impostata cartella repo portale web -> " + dlg.FolderName);
        }

        /// <summary>
        /// Same show/hide swap as the SMTP password, for the portal passphrase controls.
        /// </summary>
        private void MostraPortalePassword_Click(object sender, RoutedEventArgs e)
        {
            bool mostra = ChkMostraPortalePassword.IsChecked == true;
            if (mostra)
                TxtPortalePasswordVisibile.Text = TxtPortalePassword.Password;
            else
                TxtPortalePassword.Password = TxtPortalePasswordVisibile.Text;

            TxtPortalePassword.Visibility = mostra ? Visibility.Collapsed : Visibility.Visible;
            TxtPortalePasswordVisibile.Visibility = mostra ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the portal passphrase only when non-empty, so an empty box keeps the previously
        /// stored one while the other settings are still marked as saved.
        /// </summary>
        private void SalvaPortale_Click(object sender, RoutedEventArgs e)
        {
            string password = TxtPortalePasswordVisibile.Visibility == Visibility.Visible
                ? TxtPortalePasswordVisibile.Text
                : TxtPortalePassword.Password;
            if (!string.IsNullOrEmpty(password))
                PortaleWebPasswordService.Salva(password);
            TxtPortalePassword.Password = string.Empty;
            TxtPortalePasswordVisibile.Text = string.Empty;
            // Tells the view model a passphrase has been saved, after the boxes are cleared.
            _vm.SegnalaPassphrasePortaleSalvata();
            MessageBox.Show("Impostazioni portale salvate.", "Portale web soci", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Publishing needs both a repository folder and a stored passphrase, and checks them in
        /// that order before calling the service.
        /// </summary>
        private void PubblicaPortale_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_vm.CartellaRepoPortale))
            {
                MessageBox.Show("Scegli prima la cartella del repo.", "Portale web soci", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The passphrase comes from storage, not from the boxes on screen, so a value typed
            // without pressing Save is not used.
            string password = PortaleWebPasswordService.Leggi();
            if (string.IsNullOrWhiteSpace(password))
            {
                MessageBox.Show("Imposta prima la passphrase del portale (\"Salva impostazioni\").", "Portale web soci", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                // The service returns how many announcements have no downloadable file; for
                // example 3 adds a note that those 3 remain listed as an archive only.
                int senzaFile = PortaleWebService.Pubblica(_vm.CartellaRepoPortale, password);
                var u = SessionService.UtenteCorrente;
                LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Export, "Pubblicato portale web soci");
                string messaggio = "Portale pubblicato.";
                if (senzaFile > 0)
                    messaggio += $"\n\n{senzaFile} comunicazione/i senza file scaricabile (oltre 30 giorni, o file non trovato su disco) — restano comunque in elenco come archivio.";
                MessageBox.Show(messaggio, "Portale web soci", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Errore durante la pubblicazione: {ex.Message}", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
