/*
 * Manages event types through the view model: adding a new one, saving a renamed one and deleting
 * one. Rename and delete return an error string or null, and only a non-null string is shown to
 * the user.
 */
using System.Windows;

using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class DialogoTipiEventoWindow : Window
    {
        private readonly DialogoTipiEventoViewModel _vm;

        public DialogoTipiEventoWindow()
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            _vm = new DialogoTipiEventoViewModel();
            DataContext = _vm;
        }

        private void Aggiungi_Click(object sender, RoutedEventArgs e) => _vm.Aggiungi();

        private void Salva_Click(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext supplies the TipoEvento being edited; if it is not one,
            // nothing happens.
            if ((sender as FrameworkElement)?.DataContext is not TipoEvento t) return;
            string? err = _vm.Rinomina(t);
            if (err != null)
                MessageBox.Show(err, "Impossibile salvare", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Elimina_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not TipoEvento t) return;
            // Deletion asks first, and even after Yes the view model can still refuse by returning
            // a message.
            if (MessageBox.Show($"Eliminare il tipo \"{t.Nome}\"?", "Conferma eliminazione",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            string? err = _vm.Elimina(t);
            if (err != null)
                MessageBox.Show(err, "Impossibile eliminare", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Chiudi_Click(object sender, RoutedEventArgs e) => Close();
    }
}
