/*
 * Keeps the yearly cash ledger. Adding or editing opens the movement dialog, and on success the
 * list of years is reloaded before the current year's movements. Row buttons take their
 * MovimentoContabile from the button's DataContext. The opening balance dialog starts from the
 * selected year and its current balance, and the view model saves the value it returns. PDF export
 * writes that year's opening balance and movements to a path the user chooses, logs it, then opens
 * the file with the system's default application.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class PrimaNotaView : UserControl
    {
        private readonly PrimaNotaViewModel _vm;

        public PrimaNotaView()
        {
            InitializeComponent();

            _vm = new PrimaNotaViewModel();
            DataContext = _vm;
        }

        private void Aggiungi_Click(object sender, RoutedEventArgs e)
        {
            // Passing null asks the dialog for a new movement; nothing is reloaded when it is
            // cancelled.
            var dialog = new DialogoMovimentoContabileWindow(null)
            {
                Owner = Window.GetWindow(this)
            };

            if (dialog.ShowDialog() == true)
            {
                _vm.RicaricaAnni();
                _vm.Carica();
            }
        }

        private void Modifica_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than a row button carrying a MovimentoContabile is ignored.
            if (sender is not Button { DataContext: MovimentoContabile mov })
            {
                return;
            }

            var dialog = new DialogoMovimentoContabileWindow(mov)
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
            if (sender is not Button { DataContext: MovimentoContabile mov })
            {
                return;
            }

            var risposta = MessageBox.Show(
                $"Eliminare il movimento \"{mov.Categoria}\" del {mov.Data:dd/MM/yyyy} ({mov.ImportoTesto})?",
                "Conferma eliminazione",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (risposta == MessageBoxResult.Yes)
            {
                // Runs only after an explicit Yes; the view model does the removal.
                _vm.Elimina(mov);
            }
        }

        private void SaldoIniziale_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the view model's current year and balance, and NuovoSaldo is
            // saved only when the dialog is confirmed.
            var dialog = new DialogoSaldoInizialeWindow(_vm.Anno, _vm.SaldoIniziale)
            {
                Owner = Window.GetWindow(this)
            };

            if (dialog.ShowDialog() == true)
            {
                _vm.SalvaSaldoIniziale(dialog.NuovoSaldo);
            }
        }

        private void EsportaPdf_Click(object sender, RoutedEventArgs e)
        {
            var saveDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "File PDF (*.pdf)|*.pdf",
                FileName = $"PrimaNota_{_vm.Anno}.pdf"
            };

            // Cancelling the save dialog exports nothing.
            if (saveDialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                // ToList passes a copy of the movements the view model holds right now, together
                // with the balance for the same year.
                PdfExportService.EsportaPrimaNota(_vm.Anno, _vm.SaldoIniziale,
                    _vm.Movimenti.ToList(), saveDialog.FileName);
                var utente = SessionService.UtenteCorrente;
                LogRepository.Registra(utente?.Id, utente?.Username ?? "?", TipoAzione.Export,
                    $"Export PDF Prima Nota {_vm.Anno} -> {saveDialog.FileName}");
                // On .NET, UseShellExecute must be true for a document path to open in its
                // associated application.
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
