/*
 * Creates or edits a user, with a null argument meaning a new user. The password panel is shown
 * only for new users. For them, Save copies both password fields into the view model before Salva
 * runs, and the window closes with true only when Salva succeeds.
 */
using System.Windows;

using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    public partial class DialogoUtenteWindow : Window
    {
        private readonly DialogoUtenteViewModel _vm;

        /// <summary>esistente = null per un nuovo utente; altrimenti modifica (senza le password).</summary>
        public DialogoUtenteWindow(Utente? esistente = null)
        {
            InitializeComponent();
            FinestraEstensioni.AdattaASchermo(this);
            _vm = new DialogoUtenteViewModel(esistente);
            DataContext = _vm;
            // EModifica is read after the view model is built from the argument, so an existing
            // user hides the whole password panel.
            PannelloPassword.Visibility = _vm.EModifica ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Salva_Click(object sender, RoutedEventArgs e)
        {
            if (!_vm.EModifica)
            {
                // Read at save time from whichever twin is visible, since the masked and plain
                // fields are only synchronised when the checkbox toggles.
                _vm.Password = ValorePassword(TxtPassword, TxtPasswordVisibile);
                _vm.ConfermaPassword = ValorePassword(TxtConferma, TxtConfermaVisibile);
            }
            if (!_vm.Salva()) return;
            DialogResult = true;
            Close();
        }

        private void Annulla_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private static string ValorePassword(System.Windows.Controls.PasswordBox pb, System.Windows.Controls.TextBox tb)
            => tb.Visibility == Visibility.Visible ? tb.Text : pb.Password;

        /// <summary>Mostra/nasconde le password in chiaro.</summary>
        private void MostraPassword_Click(object sender, RoutedEventArgs e)
        {
            bool visibile = ChkMostraPassword.IsChecked == true;
            if (visibile)   // Copia dal campo mascherato al campo in chiaro
            {
                TxtPasswordVisibile.Text = TxtPassword.Password;
                TxtConfermaVisibile.Text = TxtConferma.Password;
            }
            else            // e viceversa
            {
                TxtPassword.Password = TxtPasswordVisibile.Text;
                TxtConferma.Password = TxtConfermaVisibile.Text;
            }
            // Hidden keeps each field's layout space, so the panel does not reflow when switching.
            TxtPassword.Visibility = visibile ? Visibility.Hidden : Visibility.Visible;
            TxtPasswordVisibile.Visibility = visibile ? Visibility.Visible : Visibility.Hidden;
            TxtConferma.Visibility = visibile ? Visibility.Hidden : Visibility.Visible;
            TxtConfermaVisibile.Visibility = visibile ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
