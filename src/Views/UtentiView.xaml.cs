/*
 * Code-behind for user-account administration. It owns a UtentiViewModel as DataContext and turns
 * row buttons into operations on the Utente bound to the clicked element. Creating and editing go
 * through DialogoUtenteWindow and reload with CaricaUtenti on success. Password reset, activation
 * toggling and paging are passed to the view model, while recovery codes come from AuthService and
 * are shown once.
 */
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class UtentiView : UserControl
{
    private readonly UtentiViewModel _vm;

    public UtentiView()
    {
        InitializeComponent();
        _vm = new UtentiViewModel();
        DataContext = _vm;
    }

    private void Nuovo_Click(object sender, RoutedEventArgs e)
    {
        // Null opens the user dialog for a new account, unlike Modifica_Click, which passes the
        // row's Utente.
        var dlg = new DialogoUtenteWindow(null) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() == true)
            _vm.CaricaUtenti();
    }

    private void Modifica_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Utente u) return;
        var dlg = new DialogoUtenteWindow(u) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() == true)
            _vm.CaricaUtenti();
    }

    private void ResettaPassword_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Utente u) return;

        var dlg = new DialogoNuovaPasswordWindow($"Resetta password di {u.Username}",
            "Imposta una nuova password per questo utente (almeno 8 caratteri, con lettere e numeri). Comunicagliela in modo sicuro.")
        { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() != true) return;

        // NuovaPassword is dereferenced with ! because it is read only after the dialog returned
        // true. The success box is shown as soon as ResettaPassword returns.
        _vm.ResettaPassword(u, dlg.NuovaPassword!);
        MessageBox.Show($"Password di {u.Username} aggiornata.", "Reset completato",
            MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void ToggleAttivo_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Utente u) return;

        // Only deactivation asks for confirmation. Reactivating an inactive user goes straight to
        // the view model.
        var nuovoStato = !u.Attivo;
        if (!nuovoStato && MessageBox.Show(
            $"Disattivare {u.Username}? Non potra' piu' accedere all'app.",
            "Conferma disattivazione", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;

        // ImpostaAttivo returns a message when it refuses the change and null when it accepts it.
        // Only a refusal is shown to the user.
        var errore = _vm.ImpostaAttivo(u, nuovoStato);
        if (errore != null)
            MessageBox.Show(errore, "Operazione non consentita", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private void GeneraCodiceRecupero_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Utente u) return;

        if (MessageBox.Show(
            $"Generare un nuovo codice di recupero per {u.Username}? Un eventuale codice precedente, se non usato, smette di funzionare.",
            "Conferma generazione", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        // The view does not keep the code after this message box closes, which is why the text
        // tells the admin to write it down now.
        var codice = AuthService.GeneraCodiceRecupero(u.Id);
        MessageBox.Show(
            $"Codice di recupero per {u.Username}:\n\n{codice}\n\n" +
            "Annotalo e conservalo in un posto sicuro fuori dal computer (es. su carta): non verra' mostrato di nuovo. " +
            "Serve, insieme al nome utente, per reimpostare la password dalla schermata di accesso se te la dimentichi. " +
            "E' monouso: una volta utilizzato smette di funzionare.",
            "Codice di recupero generato", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Paging buttons forward directly to the view model, which owns the current page.
    /// </summary>
    private void PaginaPrecedente_Click(object sender, RoutedEventArgs e) => _vm.PaginaPrecedente();

    private void PaginaSuccessiva_Click(object sender, RoutedEventArgs e) => _vm.PaginaSuccessiva();
}
