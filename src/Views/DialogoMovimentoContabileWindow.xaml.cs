/*
 * Modal editor for an income or expense entry, built around DialogoMovimentoContabileViewModel. An
 * optional existing entry is passed straight to it.
 */
using System.Windows;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class DialogoMovimentoContabileWindow : Window
    {
        private readonly DialogoMovimentoContabileViewModel _vm;

        public DialogoMovimentoContabileWindow(MovimentoContabile? esistente = null)
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            _vm = new DialogoMovimentoContabileViewModel(esistente);
            DataContext = _vm;
        }

        private void Salva_Click(object sender, RoutedEventArgs e)
        {
            // When Salva returns false, the window stays open and DialogResult stays unset, so the
            // caller sees nothing until the save succeeds or the user cancels.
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
