/*
 * Shows a notice with a single button that closes it; after the XAML loads, the window is resized
 * to fit the screen.
 */
using System.Windows;

namespace ZalbeZo.Views;

/// <summary>
/// Avviso mostrato quando un backup automatico non e' riuscito, ad esempio
/// perche' la cartella scelta per i backup non e' piu' raggiungibile.
/// </summary>
public partial class AvvisoBackupWindow : Window
{
    public AvvisoBackupWindow()
    {
        InitializeComponent();
        // Ridimensiona il box al monitor se troppo grande per la risoluzione.
        FinestraEstensioni.AdattaASchermo(this);
    }

    private void HoCapito_Click(object sender, RoutedEventArgs e) => Close();
}
