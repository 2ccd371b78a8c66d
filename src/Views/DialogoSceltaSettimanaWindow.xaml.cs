/*
 * Lets the user pick any day, defaulting to today, and returns the Monday of that week in Lunedi
 * when confirmed.
 */
using System;
using System.Windows;


namespace ZalbeZo.Views
{
    public partial class DialogoSceltaSettimanaWindow : Window
    {
        /// <summary>Lunedì della settimana scelta (valido solo se il dialogo è confermato).</summary>
        public DateTime Lunedi { get; private set; }

        public DialogoSceltaSettimanaWindow()
        {
            InitializeComponent();
            DpGiorno.SelectedDate = DateTime.Today;
            FinestraEstensioni.AdattaASchermo(this);
        }

        private void Conferma_Click(object sender, RoutedEventArgs e)
        {
            // A cleared picker falls back to today.
            DateTime g = (DpGiorno.SelectedDate ?? DateTime.Today).Date;
            // DayOfWeek counts Sunday as 0. For Sunday, (0+6)%7 = 6, so it steps back to the
            // Monday before; for Wednesday, (3+6)%7 = 2.
            int delta = ((int)g.DayOfWeek + 6) % 7;   // giorni trascorsi dal lunedì
            Lunedi = g.AddDays(-delta);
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
