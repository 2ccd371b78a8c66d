/*
 * Checks the typed password against the hash given by the caller, using PasswordService.Verifica.
 * The dialog closes with true only on a match; a wrong entry clears the box, shows an error and
 * keeps the dialog open for another try. Annulla closes it with false.
 */
using System.Windows;
using System.Windows.Input;
using ZalbeZo.Services;

namespace ZalbeZo.Views;

/// <summary>
/// Richiede all'utente di confermare la PROPRIA password prima di un'operazione
/// sensibile. Passa solo se la password corrisponde all'hash atteso.
/// </summary>
public partial class DialogoConfermaPasswordWindow : Window
{
    private readonly string _hashAtteso;

    public DialogoConfermaPasswordWindow(string hashAtteso)
    {
        InitializeComponent();
        // Ridimensiona il box al monitor se troppo grande per la risoluzione.
        FinestraEstensioni.AdattaASchermo(this);
        _hashAtteso = hashAtteso;
        // Focus is set on Loaded because the PasswordBox can't take keyboard focus before the
        // window is shown.
        Loaded += (_, _) => TxtPassword.Focus();
    }

    private void Conferma_Click(object sender, RoutedEventArgs e)
    {
        if (!PasswordService.Verifica(TxtPassword.Password, _hashAtteso))
        {
            LblErrore.Text = "Password errata.";
            TxtPassword.Password = string.Empty;
            TxtPassword.Focus();
            return;
        }

        DialogResult = true;
        Close();
    }

    private void TxtPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Enter takes the same path as the Conferma button, including the error and clearing on a
        // wrong password.
        if (e.Key == Key.Enter) Conferma_Click(sender, e);
    }

    private void Annulla_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
