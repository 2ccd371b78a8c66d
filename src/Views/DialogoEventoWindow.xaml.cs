/*
 * Hosts the event editor. DialogoEventoViewModel holds the data and does the saving, while the
 * code-behind closes the window on success, opens the event-type manager and shows the recurrence
 * panel for the chosen repetition.
 */
using System.Windows;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class DialogoEventoWindow : Window
    {
        private readonly DialogoEventoViewModel _vm;

        /// <summary>
        /// Both arguments go straight to the view model. Without them the dialog starts from null
        /// and 0.
        /// </summary>
        public DialogoEventoWindow(Evento? esistente = null, long tipoEventoIdPreselezionato = 0)
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            _vm = new DialogoEventoViewModel(esistente, tipoEventoIdPreselezionato);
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

        private void GestisciTipi_Click(object sender, RoutedEventArgs e)
        {
            var win = new DialogoTipiEventoWindow { Owner = this };
            win.ShowDialog();
            // ShowDialog blocks until the types window closes, so the reload runs only after that
            // window is done.
            _vm.RicaricaTipi();
        }

        // Mostra solo il pannello pertinente (settimanale / mensile) in base al
        // tipo di ricorrenza scelto.
        private void TipoRipetizione_Changed(object sender, RoutedEventArgs e)
        {
            // Like other Checked handlers, this can fire while InitializeComponent is still
            // creating the panels.
            if (PannelloSettimanale == null || PannelloMensile == null) return;
            PannelloSettimanale.Visibility = RbSettimanale.IsChecked == true
                ? Visibility.Visible : Visibility.Collapsed;
            PannelloMensile.Visibility = RbMensile.IsChecked == true
                ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
