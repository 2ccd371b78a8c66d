/*
 * Shows the recipient, subject and body read-only and sends nothing itself. The caller gets true
 * from ShowDialog only through Invia; Annulla, or closing the window, gives false.
 */
using System.Windows;

namespace ZalbeZo.Views;

/// <summary>
/// Anteprima dell'e-mail da inviare: destinatario, oggetto e testo del messaggio.
/// L'invio va confermato e puo' essere annullato.
/// </summary>
public partial class DialogoConfermaEmailWindow : Window
{
    public DialogoConfermaEmailWindow(string destinatario, string oggetto, string corpo)
    {
        InitializeComponent();
        // Ridimensiona il box al monitor se troppo grande per la risoluzione.
        FinestraEstensioni.AdattaASchermo(this);
        LblDestinatario.Text = destinatario;
        LblOggetto.Text = oggetto;
        LblCorpo.Text = corpo;
    }

    private void Invia_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void Annulla_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
