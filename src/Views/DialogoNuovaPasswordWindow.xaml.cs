/*
 * Collects a new password twice and accepts it only after PasswordService.ControllaRobustezza
 * approves it and both entries match. The result is left in NuovaPassword for the caller when
 * DialogResult is true. The title and message come from the caller, so the same dialog serves
 * different password prompts.
 */
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Services;

namespace ZalbeZo.Views
{
    // Dialog per impostare una nuova password: due PasswordBox piu' due
    // TextBox affiancate (rivelate con il check "Mostra password"), con
    // controllo di robustezza.
    public partial class DialogoNuovaPasswordWindow : Window
    {
        /// <summary>
        /// This stays empty unless Ok_Click accepts a password.
        /// </summary>
        public string NuovaPassword { get; private set; } = string.Empty;

        public DialogoNuovaPasswordWindow(string titolo, string messaggio)
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            Title = titolo;
            LblTitolo.Text = titolo;
            LblMessaggio.Text = messaggio;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Strength is checked before the match, so a weak password shows the strength error
            // even when the confirmation differs.
            string pwd = ValorePassword(TxtPassword, TxtPasswordVisibile);
            var (valida, errore) = PasswordService.ControllaRobustezza(pwd);
            if (!valida)
            {
                LblErrore.Text = errore;
                return;
            }
            // Both reads use the same mode, because MostraPassword_Click toggles both pairs
            // together. For example, with "Abc" in the visible box and an older value in the
            // hidden PasswordBox, the visible text is what gets compared.
            if (pwd != ValorePassword(TxtConferma, TxtConfermaVisibile))
            {
                LblErrore.Text = "Le due password non coincidono.";
                return;
            }

            NuovaPassword = pwd;
            DialogResult = true;
            Close();
        }

        private void Annulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // Legge il valore dalla TextBox visibile (se attiva) o dalla
        // PasswordBox nascosta (altrimenti), per la password o la conferma.
        private static string ValorePassword(PasswordBox pb, TextBox tb)
            => tb.Visibility == Visibility.Visible ? tb.Text : pb.Password;

        private void MostraPassword_Click(object sender, RoutedEventArgs e)
        {
            bool mostra = ChkMostraPassword.IsChecked == true;

            // Copia il valore digitato dall'una all'altra, cosi' durante la
            // modifica le due password restano sempre in sincrono.
            if (mostra)
            {
                // Copying before switching visibility matters: ValorePassword reads only the
                // visible control, so a skipped copy would make Ok_Click check stale text.
                TxtPasswordVisibile.Text = TxtPassword.Password;
                TxtConfermaVisibile.Text = TxtConferma.Password;
            }
            else
            {
                TxtPassword.Password = TxtPasswordVisibile.Text;
                TxtConferma.Password = TxtConfermaVisibile.Text;
            }

            TxtPassword.Visibility = mostra ? Visibility.Collapsed : Visibility.Visible;
            TxtPasswordVisibile.Visibility = mostra ? Visibility.Visible : Visibility.Collapsed;
            TxtConferma.Visibility = mostra ? Visibility.Collapsed : Visibility.Visible;
            TxtConfermaVisibile.Visibility = mostra ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
