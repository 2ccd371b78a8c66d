/*
 * Lists event recurrences through its view model and deletes one on request. The window sets no
 * result of its own and just closes.
 */
using System.Windows;

using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class DialogoRicorrenzeEventoWindow : Window
    {
        private readonly DialogoRicorrenzeEventoViewModel _vm;

        public DialogoRicorrenzeEventoWindow()
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            _vm = new DialogoRicorrenzeEventoViewModel();
            DataContext = _vm;
        }

        private void Elimina_Click(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext supplies the RicorrenzaEvento to delete, so one handler can
            // serve every item; any other context does nothing.
            if ((sender as FrameworkElement)?.DataContext is not RicorrenzaEvento r) return;
            // Any answer but Yes cancels before the view model is touched.
            if (MessageBox.Show(
                    $"Eliminare la ricorrenza \"{r.TestoRicorrenza}\" ({r.TipoEventoNome})? " +
                    "Le occorrenze future non ancora avvenute verranno cancellate; quelle passate restano come storico.",
                    "Conferma eliminazione",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            _vm.Elimina(r);
        }

        private void Chiudi_Click(object sender, RoutedEventArgs e) => Close();
    }
}
