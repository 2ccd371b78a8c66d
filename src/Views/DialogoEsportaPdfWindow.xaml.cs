/*
 * Asks whether to export a month or a week, and from which day, and exposes the choice in EMensile
 * and GiornoRiferimento once DialogResult is true.
 */
using System;
using System.Windows;

namespace ZalbeZo.Views
{
    public partial class DialogoEsportaPdfWindow : Window
    {
        public bool EMensile { get; private set; }
        public DateTime GiornoRiferimento { get; private set; }

        public DialogoEsportaPdfWindow()
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            DpRiferimento.SelectedDate = DateTime.Today;
        }

        private void Tipo_Changed(object sender, RoutedEventArgs e)
        {
            // This handler can run during InitializeComponent, before the date picker exists, and
            // the null check skips that call.
            if (DpRiferimento == null) return;
            DpRiferimento.IsEnabled = RbSettimanale.IsChecked == true;
        }

        private void Esporta_Click(object sender, RoutedEventArgs e)
        {
            EMensile = RbMensile.IsChecked == true;
            // A cleared picker falls back to today.
            GiornoRiferimento = DpRiferimento.SelectedDate ?? DateTime.Today;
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
