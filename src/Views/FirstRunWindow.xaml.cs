/*
 * Collects the first administrator's credentials. Password fields are mirrored into
 * FirstRunViewModel by hand, from the PasswordBox or from the TextBox shown while the password is
 * visible, because PasswordBox.Password cannot be bound. On confirmation CreaAdmin must succeed
 * before sign-in, after which MainWindow replaces this window; cancelling shuts the application
 * down.
 */
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class FirstRunWindow : Window
{
    private readonly FirstRunViewModel _vm;

    public FirstRunWindow()
    {
        InitializeComponent();
        this.AdattaASchermo();
        _vm = new FirstRunViewModel();
        DataContext = _vm;
    }

    private void PwdBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox pb) _vm.Password = pb.Password;
    }

    private void PwdBoxConferma_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox pb) _vm.ConfermaPassword = pb.Password;
    }

    // Aggiorna il modello anche quando l'utente digita con la visualizzazione scoperta (TextBox invece di PasswordBox).
    private void TxtPwd_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        _vm.Password = TxtPwd.Text;
    }

    private void TxtPwdConferma_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        _vm.ConfermaPassword = TxtPwdConferma.Text;
    }

    private void MostraPassword_Click(object sender, RoutedEventArgs e)
    {
        bool scoperta = ChkMostraPassword.IsChecked == true;
        // Both controls are loaded from the view model before their visibility is switched, so the
        // one that becomes visible shows what was typed in the other.
        TxtPwd.Text      = _vm.Password;
        PwdBox.Password  = _vm.Password;
        PwdBox.Visibility  = scoperta ? Visibility.Collapsed : Visibility.Visible;
        TxtPwd.Visibility  = scoperta ? Visibility.Visible   : Visibility.Collapsed;

        TxtPwdConferma.Text      = _vm.ConfermaPassword;
        PwdBoxConferma.Password  = _vm.ConfermaPassword;
        PwdBoxConferma.Visibility = scoperta ? Visibility.Collapsed : Visibility.Visible;
        TxtPwdConferma.Visibility = scoperta ? Visibility.Visible   : Visibility.Collapsed;
    }

    private void Annulla_Click(object sender, RoutedEventArgs e)
    {
        // L'amministratore di sistema iniziale è obbligatorio: annulla = esci dall'app.
        System.Windows.Application.Current.Shutdown();
    }

    private void Conferma_Click(object sender, RoutedEventArgs e)
    {
        if (!_vm.CreaAdmin()) return;

        // Primo accesso: apri subito la sessione con l'amministratore appena creato.
        AuthService.ProvaLogin(_vm.Username, _vm.Password, out _);
        var main = new MainWindow();
        // Under the OnMainWindowClose or OnLastWindowClose shutdown modes, closing this window
        // first would end the application, so the new window is set as MainWindow and shown before
        // Close.
        System.Windows.Application.Current.MainWindow = main;
        main.Show();
        Close();
    }
}
