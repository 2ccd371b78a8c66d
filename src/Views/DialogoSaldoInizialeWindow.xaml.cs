/*
 * Asks for a year's opening balance, prefilled with the current one, and exposes the parsed amount
 * through NuovoSaldo once confirmed.
 */
using System.Windows;

using System.Globalization;

namespace ZalbeZo.Views
{
    public partial class DialogoSaldoInizialeWindow : Window
    {
        /// <summary>Saldo inserito dall'utente (valido solo se il dialogo è confermato).</summary>
        public decimal NuovoSaldo { get; private set; }

        public DialogoSaldoInizialeWindow(int anno, decimal saldoAttuale)
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            LblTitolo.Text = $"Saldo iniziale {anno}";
            // The value is shown with two decimals and a dot, so 1234.5 appears as 1234.50.
            TxtImporto.Text = saldoAttuale.ToString("F2", CultureInfo.InvariantCulture);
        }

        private void Salva_Click(object sender, RoutedEventArgs e)
        {
            // Commas become dots before an invariant parse, so both 12,50 and 12.50 give 12.5. A
            // grouped entry such as 1,234.56 becomes 1.234.56 and is rejected.
            if (!decimal.TryParse(TxtImporto.Text.Trim().Replace(',', '.'),
                                  NumberStyles.Number, CultureInfo.InvariantCulture, out decimal v))
            {
                LblErrore.Text = "Inserisci un importo valido.";
                return;
            }
            NuovoSaldo = v;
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
