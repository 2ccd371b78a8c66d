/*
 * Shows the month grid and, in the same spot, swaps it for a day-detail control instead of opening
 * a window. The view model is reloaded whenever the detail is closed or the participants dialog
 * returns, so the cards show the changes.
 */
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class CalendarioMensileView : UserControl
{
    private readonly CalendarioMensileViewModel _vm;

    public CalendarioMensileView()
    {
        InitializeComponent();
        _vm = new CalendarioMensileViewModel();
        DataContext = _vm;
    }

    private void Giorno_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // A day opens only if it belongs to the current month and its date is not null; clicks on
        // days from the months around it do nothing.
        if (sender is FrameworkElement { DataContext: GiornoCalendario { InMeseCorrente: true, Data: { } data } })
        {
            DettaglioGiornoView dettaglio = new(data);
            dettaglio.Indietro += (_, _) =>
            {
                PannelloDettaglio.Visibility = System.Windows.Visibility.Collapsed;
                PannelloMese.Visibility = System.Windows.Visibility.Visible;
                // Assignments made in the detail can change what the month shows, so the data is
                // reloaded before the grid is visible again.
                _vm.Carica();
            };
            PannelloDettaglio.Content = dettaglio;
            PannelloMese.Visibility = System.Windows.Visibility.Collapsed;
            PannelloDettaglio.Visibility = System.Windows.Visibility.Visible;
        }
    }

    /// <summary>
    /// Tocco su un evento: se non e' Admin non fa nulla; se e' Admin apre
    /// il pannello partecipanti.
    /// </summary>
    private void Evento_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Blocca la propagazione al clic del giorno: cliccando sull'evento
        // non si apre il dettaglio del giorno.
        e.Handled = true;

        // Solo Admin apre il popup partecipanti.
        if (!SessionService.IsAdmin) return;
        // The event buttons are bound straight to Evento items, so the event is read from their
        // DataContext.
        if (sender is not FrameworkElement { DataContext: Evento evento }) return;

        DialogoPartecipantiEventoWindow dialogo = new(evento)
        {
            Owner = Window.GetWindow(this)
        };
        dialogo.ShowDialog();
        _vm.Carica(); // riflette gli accettati/indisponibili sulla card del mese
    }
}
