/*
 * Code-behind for a dialog that edits one Protocollo. The optional existing record seeds a view
 * model that becomes the DataContext, a file picker hands it a path, and saving closes the window
 * only on success.
 */
using System.Windows;

using Microsoft.Win32;

using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class DialogoProtocolloWindow : Window
    {
        private readonly DialogoProtocolloViewModel _vm;

        public DialogoProtocolloWindow(Protocollo? esistente = null)
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            _vm = new DialogoProtocolloViewModel(esistente);
            DataContext = _vm;
        }

        private void ScegliFile_Click(object sender, RoutedEventArgs e)
        {
            var d = new OpenFileDialog { Filter = "Tutti i file (*.*)|*.*" };
            // Only an explicit true from ShowDialog passes the path on; cancelling keeps any
            // earlier choice.
            if (d.ShowDialog() == true) _vm.ScegliFile(d.FileName);
        }

        private void Salva_Click(object sender, RoutedEventArgs e)
        {
            // A false result leaves the dialog open so the input can be corrected.
            if (!_vm.Salva()) return;
            DialogResult = true; Close();
        }

        private void Annulla_Click(object sender, RoutedEventArgs e)
        { DialogResult = false; Close(); }
    }
}
