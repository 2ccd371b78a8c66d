/*
 * Resets a forgotten password from a user name and recovery code, checking the inputs locally
 * before calling AuthService. Each password has a masked PasswordBox and a plain TextBox twin. The
 * checkbox copies text between the twins and swaps which one is visible, so the visible one always
 * holds the current value. Errors are written to LblErrore and keep the dialog open.
 */
using System.Windows;
using System.Windows.Controls;

using ZalbeZo.Services;

namespace ZalbeZo.Views
{
    public partial class DialogoRecuperoPasswordWindow : Window
    {
        public DialogoRecuperoPasswordWindow()
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
        }

        /// <summary>
        /// Reads from whichever twin is visible, since only that one is kept current by the
        /// show/hide toggle.
        /// </summary>
        private static string ValorePassword(PasswordBox pb, TextBox tb)
            => tb.Visibility == Visibility.Visible ? tb.Text : pb.Password;

        private void MostraPassword_Click(object sender, RoutedEventArgs e)
        {
            bool visibile = ChkMostraPassword.IsChecked == true;
            if (visibile)
            {
                TxtPasswordVisibile.Text = TxtPassword.Password;
                TxtConfermaVisibile.Text = TxtConferma.Password;
            }
            else
            {
                TxtPassword.Password = TxtPasswordVisibile.Text;
                TxtConferma.Password = TxtConfermaVisibile.Text;
            }
            // Hidden, unlike Collapsed, keeps the layout space reserved, so the form does not
            // reflow when toggling.
            TxtPassword.Visibility = visibile ? Visibility.Hidden : Visibility.Visible;
            TxtPasswordVisibile.Visibility = visibile ? Visibility.Visible : Visibility.Hidden;
            TxtConferma.Visibility = visibile ? Visibility.Hidden : Visibility.Visible;
            TxtConfermaVisibile.Visibility = visibile ? Visibility.Visible : Visibility.Hidden;
        }

        private void Reimposta_Click(object sender, RoutedEventArgs e)
        {
            string username = TxtUsername.Text.Trim();
            string codice = TxtCodice.Text.Trim();
            // Unlike the name and code, the password is read untrimmed, so leading or trailing
            // spaces count as characters.
            string password = ValorePassword(TxtPassword, TxtPasswordVisibile);

            // Checks run in order: required fields, then strength, then confirmation match, then
            // the recovery lookup. The first failure stops the rest.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(codice))
            {
                LblErrore.Text = "Inserisci nome utente e codice di recupero.";
                return;
            }
            var (ok, errore) = PasswordService.ControllaRobustezza(password);
            if (!ok) { LblErrore.Text = errore; return; }
            if (password != ValorePassword(TxtConferma, TxtConfermaVisibile))
            {
                LblErrore.Text = "Le due password non coincidono.";
                return;
            }
            // A false result covers both an unknown user and a wrong code, and the message does
            // not say which.
            if (!AuthService.RecuperaPassword(username, codice, password))
            {
                LblErrore.Text = "Nome utente o codice di recupero non validi.";
                return;
            }
            MessageBox.Show("Password reimpostata. Ora puoi accedere con la nuova password.", "Recupero completato",
                            MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
            Close();
        }

        private void Annulla_Click(object sender, RoutedEventArgs e)
        { DialogResult = false; Close(); }
    }
}
