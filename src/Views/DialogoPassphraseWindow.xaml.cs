/*
 * Asks for a passphrase of at least 8 characters, optionally typed twice, and exposes it through
 * Passphrase only after OK succeeds. Each field has a masked and a plain twin; the show checkbox
 * copies the value across and swaps visibility, and OK reads whichever twin is visible.
 */
using System.Windows;

namespace ZalbeZo.Views;

public partial class DialogoPassphraseWindow : Window
{
    private readonly bool _richiedeConferma;

    /// <summary>
    /// Stays empty unless OK passes validation, so an empty value means the dialog ended without a
    /// passphrase.
    /// </summary>
    public string Passphrase { get; private set; } = string.Empty;

    public DialogoPassphraseWindow(string titolo, string messaggio, bool confermaRipetizione)
    {
        InitializeComponent();
        FinestraEstensioni.AdattaASchermo(this);
        _richiedeConferma = confermaRipetizione;
        Title = titolo;
        LblTitolo.Text = titolo;
        LblMessaggio.Text = messaggio;
        PannelloConferma.Visibility = confermaRipetizione ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        var p1 = ValorePassword(TxtPassphrase, TxtPassphraseVisibile);
        // Length counts UTF-16 characters; a failed check leaves the dialog open with the error
        // shown and Passphrase unchanged.
        if (p1.Length < 8)
        {
            LblErrore.Text = "La passphrase deve avere almeno 8 caratteri.";
            return;
        }
        // The second field is compared only when confirmation was requested; otherwise its hidden
        // panel is ignored.
        if (_richiedeConferma && p1 != ValorePassword(TxtConferma, TxtConfermaVisibile))
        {
            LblErrore.Text = "Le due passphrase non coincidono.";
            return;
        }
        Passphrase = p1;
        DialogResult = true;
        Close();
    }

    private void Annulla_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// Reads the plain box when shown, else the masked one, so the value checked matches what the
    /// user sees.
    /// </summary>
    private static string ValorePassword(System.Windows.Controls.PasswordBox pb,
        System.Windows.Controls.TextBox tb)
        => tb.Visibility == Visibility.Visible ? tb.Text : pb.Password;

    private void MostraPassword_Click(object sender, RoutedEventArgs e)
    {
        bool mostra = ChkMostraPassword.IsChecked == true;
        if (mostra) // mostrare: il valore nascosto va riportato nel campo visibile
        {
            TxtPassphraseVisibile.Text = TxtPassphrase.Password;
            TxtConfermaVisibile.Text = TxtConferma.Password;
        }
        else // nascondere: il valore visibile va riportato nel campo mascherato
        {
            TxtPassphrase.Password = TxtPassphraseVisibile.Text;
            TxtConferma.Password = TxtConfermaVisibile.Text;
        }
        TxtPassphrase.Visibility = mostra ? Visibility.Collapsed : Visibility.Visible;
        TxtPassphraseVisibile.Visibility = mostra ? Visibility.Visible : Visibility.Collapsed;
        TxtConferma.Visibility = mostra ? Visibility.Collapsed : Visibility.Visible;
        TxtConfermaVisibile.Visibility = mostra ? Visibility.Visible : Visibility.Collapsed;
    }
}
