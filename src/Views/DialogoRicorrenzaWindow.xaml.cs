/*
 * Code-behind for the dialog that creates a recurring event. It builds a fresh view model as the
 * DataContext, and Save closes with true only when the view model's Salva returns true; otherwise
 * the window stays open.
 */
using System.Windows;

using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class DialogoRicorrenzaWindow : Window
    {
        private readonly DialogoRicorrenzaViewModel _vm;

        public DialogoRicorrenzaWindow()
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            _vm = new DialogoRicorrenzaViewModel();
            DataContext = _vm;
        }

        private void Salva_Click(object sender, RoutedEventArgs e)
        {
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
