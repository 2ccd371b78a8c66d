/*
 * Keeps the yearly document register and works like the other record views. Add and edit open a
 * modal dialog and, on success, reload the year list and then the entries. Delete asks for
 * confirmation first. Row buttons take their Protocollo from the button's DataContext. Opening an
 * attachment hands the path returned by the attachment service to the system shell. PDF export
 * writes the selected year's entries to a file the user chooses, logs the action for the session
 * user and opens the result.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    /// <summary>
    /// Vista "Protocollo" (registro anno per anno dei documenti).
    /// <para>
    /// Il pulsante "Allegato" apre il file allegato decifrandolo in un
    /// percorso temporaneo (<see cref="ProtocolloAllegatiService.DecifraInTemp"/>) e
    /// lo lancia con l'app predefinita del sistema.
    /// </para>
    /// </summary>
    public partial class ProtocolloView : UserControl
    {
        private readonly ProtocolloViewModel _vm;

        public ProtocolloView()
        {
            InitializeComponent();

            _vm = new ProtocolloViewModel();
            // Set after InitializeComponent, so the XAML bindings resolve against this view model.
            DataContext = _vm;
        }

        private void Aggiungi_Click(object sender, RoutedEventArgs e)
        {
            // Passing null asks the dialog for a new entry; nothing is reloaded when it is
            // cancelled.
            var dialog = new DialogoProtocolloWindow(null)
            {
                Owner = Window.GetWindow(this)
            };

            if (dialog.ShowDialog() == true)
            {
                // Years are reloaded first, then the entries of the selected year.
                _vm.RicaricaAnni();
                _vm.Carica();
            }
        }

        private void Modifica_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than a row button carrying a Protocollo is ignored.
            if (sender is not Button { DataContext: Protocollo prot })
            {
                return;
            }

            var dialog = new DialogoProtocolloWindow(prot)
            {
                Owner = Window.GetWindow(this)
            };

            if (dialog.ShowDialog() == true)
            {
                _vm.RicaricaAnni();
                _vm.Carica();
            }
        }

        private void Elimina_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { DataContext: Protocollo prot })
            {
                return;
            }

            // The entry's number text and subject tell the user which document is about to be
            // deleted.
            var risposta = MessageBox.Show(
                $"Eliminare il protocollo {prot.NumeroTesto} ({prot.Oggetto})?",
                "Conferma eliminazione",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (risposta == MessageBoxResult.Yes)
            {
                _vm.Elimina(prot);
            }
        }

        /// <summary>
        /// Apre l'allegato di un protocollo decifrandolo in un percorso temporaneo.
        /// </summary>
        private void Allegato_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { DataContext: Protocollo prot })
            {
                return;
            }

            // Entries without an attachment do nothing, so DecifraInTemp is only reached for
            // entries flagged as having one.
            if (!prot.HaAllegato)
            {
                return;
            }

            try
            {
                // Both the stored and the original attachment names are passed, and the returned
                // temporary path is what the shell opens.
                string percorso = ProtocolloAllegatiService.DecifraInTemp(
                    prot.NomeFileAllegato, prot.NomeOriginaleAllegato);
                // UseShellExecute opens the file with its associated application instead of trying
                // to run it as a program.
                Process.Start(new ProcessStartInfo(percorso) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Decryption or launch errors are reported in a message box and not rethrown.
                MessageBox.Show("Impossibile aprire l'allegato: " + ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void EsportaPdf_Click(object sender, RoutedEventArgs e)
        {
            var saveDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "File PDF (*.pdf)|*.pdf",
                FileName = $"Protocollo_{_vm.Anno}.pdf"
            };

            // Cancelling the save dialog exports nothing.
            if (saveDialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                // Voci is copied with ToList, so the PDF holds the entries the view model holds at
                // that moment for _vm.Anno.
                PdfExportService.EsportaProtocollo(_vm.Anno, _vm.Voci.ToList(), saveDialog.FileName);
                var utente = SessionService.UtenteCorrente;
                // Without a session user, the log gets a null id and "?" as the name.
                LogRepository.Registra(utente?.Id, utente?.Username ?? "?", TipoAzione.Export,
                    $"Export PDF Protocollo {_vm.Anno} -> {saveDialog.FileName}");
                Process.Start(new ProcessStartInfo(saveDialog.FileName) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Errors from exporting, logging or opening the file are shown here and not
                // rethrown.
                MessageBox.Show("Errore durante l'esportazione: " + ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
