/*
 * Code-behind for the radio amateur dialog: a null argument means a new record, otherwise the view
 * model edits the given one. The window closes with true only when the view model's Salva
 * succeeds.
 */
using System.Windows;

using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class DialogoRadioamatoreWindow : Window
    {
        private readonly DialogoRadioamatoreViewModel _vm;

        /// <summary>esistente = null per un nuovo radioamatore; altrimenti modifica.</summary>
        public DialogoRadioamatoreWindow(Radioamatore? esistente = null)
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            _vm = new DialogoRadioamatoreViewModel(esistente);
            DataContext = _vm;
        }

        private void Salva_Click(object sender, RoutedEventArgs e)
        {
            // On failure the window stays open and DialogResult is left unset.
            if (!_vm.Salva()) return;
            DialogResult = true;
            Close();
        }

        private void Annulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
