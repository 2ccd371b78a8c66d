/*
 * Code-behind for the recurrence list, built like the member view. It uses a private
 * RicorrenzeViewModel as DataContext, shows the add and action controls only to admins, reloads
 * with Carica after a successful add dialog, and deletes the RicorrenzaConNome bound to the
 * clicked row after confirmation.
 */
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class RicorrenzeView : UserControl
{
    private readonly RicorrenzeViewModel _vm;

    public RicorrenzeView()
    {
        InitializeComponent();
        _vm = new RicorrenzeViewModel();
        DataContext = _vm;

        if (!SessionService.IsAdmin)
        {
            BtnAggiungi.Visibility = Visibility.Collapsed;
            ColonnaAzioni.Visibility = Visibility.Collapsed;
        }
    }

    private void Aggiungi_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new DialogoRicorrenzaWindow { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() == true)
            _vm.Carica();
    }

    private void Elimina_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not RicorrenzaConNome r) return;
        // The prompt names the member, days and hours using the row's text properties. Only Yes
        // calls Elimina.
        if (MessageBox.Show(
            $"Eliminare la ricorrenza di {r.RadioamatoreNome} ({r.GiorniTesto}, {r.OreTesto})?",
            "Conferma eliminazione", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
        {
            _vm.Elimina(r);
        }
    }
}
