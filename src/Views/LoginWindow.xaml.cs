/*
 * Collects credentials and runs the login attempt through the view model. A hidden PasswordBox and
 * a plain TextBox both write into the view model's Password, and the checkbox decides which of the
 * two is visible. On success the main window is created and made the application's main window, an
 * optional backup notice is shown over it, and only then does this window close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

/// <summary>
/// Controller della finestra di login.
/// La logica (prova login, stato) vive nel LoginViewModel (MVVM).
/// Mostra/nasconde la password sincronizzando PasswordBox e TextBox.
/// </summary>
public partial class LoginWindow : Window
{
    private readonly LoginViewModel _vm;

    public LoginWindow()
    {
        InitializeComponent();
        Services.FinestraEstensioni.AdattaASchermo(this); // assicura barra/Accedi visibili (schermi bassi)
        _vm = new LoginViewModel();
        DataContext = _vm;

        // Versione installata + crediti autore (visibili già prima del login)
        LblVersioneCorrente.Text = "Versione " + App.Versione + " installata";
        LblVersioneAutore.Text = "v" + App.Versione + " — Sviluppato da Autore Esempio — autore@example.com";
    }

    /// <summary>Sincronizza la password digitata nel PasswordBox col ViewModel.</summary>
    private void PwdBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox pb)
        {
            // PasswordBox.Password is not a dependency property in WPF, so it cannot be data-bound
            // and has to be copied into the view model by hand.
            _vm.Password = pb.Password;
        }
    }

    /// <summary>In modalità "mostra password" il testo arriva dalla TextBox.</summary>
    private void TxtPwd_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        _vm.Password = TxtPwd.Text;
    }

    /// <summary>Invio premuto in uno dei due campi password → tenta il login.</summary>
    private void PwdBox_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            EseguiLogin();
        }
    }

    /// <summary>Mostra/nasconde la password riportando il testo in entrambi i campi.</summary>
    private void MostraPassword_Click(object sender, RoutedEventArgs e)
    {
        bool mostra = ChkMostraPassword.IsChecked == true;

        // Both fields get the current password before the visibility swap, so the field that
        // becomes visible already shows what was typed. Each assignment also fires its change
        // handler, which writes the same value back to the view model.
        TxtPwd.Text = _vm.Password;
        PwdBox.Password = _vm.Password;

        PwdBox.Visibility = mostra ? Visibility.Collapsed : Visibility.Visible;
        TxtPwd.Visibility = mostra ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Accesso tramite il pulsante "Accedi".</summary>
    private void Accedi_Click(object sender, RoutedEventArgs e)
    {
        EseguiLogin();
    }

    /// <summary>
    /// Esegue la prova di login. Se credenziali corrette apre la MainWindow
    /// e chiude questa; altrimenti il ViewModel imposta il messaggio di errore.
    /// </summary>
    private void EseguiLogin()
    {
        // On a failed attempt the window stays open and the fields keep their contents.
        if (!_vm.ProvaLogin())
        {
            return;
        }

        var main = new MainWindow();
        // The new window becomes the application's main window before this one closes, so closing
        // the login window does not count as closing the main window.
        Application.Current.MainWindow = main;
        main.Show();

        // All'accesso, se non c'e' alcuna cartella di backup configurata fuori
        // dal PC corrente, propone di crearne una (informazione + pulsante).
        if (string.IsNullOrWhiteSpace(ImpostazioniService.LeggiCartellaBackupSecondaria()))
        {
            // This call is modal, so the login window stays open, behind the main window, until
            // the notice is dismissed.
            new AvvisoBackupWindow { Owner = main }.ShowDialog();
        }

        Close();
    }

    /// <summary>Apre la finestra di recupero password.</summary>
    private void PasswordDimenticata_Click(object sender, RoutedEventArgs e)
    {
        var win = new DialogoRecuperoPasswordWindow { Owner = this };
        // This call is modal and owned by the login window, so login stays blocked until the
        // recovery dialog closes.
        win.ShowDialog();
    }
}
