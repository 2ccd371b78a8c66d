/*
 * Code-behind for the events list. The constructor creates the EventiViewModel as DataContext and,
 * for non-administrators, hides the add, type, recurrence and row action controls. Every handler
 * opens a modal dialog owned by the window that contains this view. Add and edit call Carica only
 * when their dialog returns true, while the type, recurrence and participant dialogs call it after
 * any close.
 */
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

/// <summary>
/// Modulo "Eventi": elenco degli eventi con aggiunta/modifica/eliminazione, partecipanti,
/// promemoria WhatsApp e gestione dei tipi evento e delle ricorrenze.
/// </summary>
public partial class EventiView : UserControl
{
    private readonly EventiViewModel _vm;

    public EventiView()
    {
        InitializeComponent();
        _vm = new EventiViewModel();
        DataContext = _vm;

        if (!SessionService.IsAdmin)
        {
            BtnAggiungi.Visibility     = Visibility.Collapsed;
            BtnGestisciTipi.Visibility = Visibility.Collapsed;
            BtnRicorrenze.Visibility   = Visibility.Collapsed;
            ColonnaAzioni.Visibility   = Visibility.Collapsed;
        }
    }

    private void GestisciTipi_Click(object sender, RoutedEventArgs e)
    {
        var f = new DialogoTipiEventoWindow { Owner = Window.GetWindow(this) };
        f.ShowDialog();
        _vm.Carica(); // i tipi potrebbero essere cambiati
    }

    private void Ricorrenze_Click(object sender, RoutedEventArgs e)
    {
        var f = new DialogoRicorrenzeEventoWindow { Owner = Window.GetWindow(this) };
        f.ShowDialog();
        _vm.Carica(); // gli eventi correlati potrebbero essere cambiati
    }

    private void Aggiungi_Click(object sender, RoutedEventArgs e)
    {
        // Aggiungi passes null where Modifica passes the selected Evento; the second argument is
        // 0L in both.
        var dialogo = new DialogoEventoWindow(null, 0L) { Owner = Window.GetWindow(this) };
        if (dialogo.ShowDialog() == true) _vm.Carica();
    }

    private void Modifica_Click(object sender, RoutedEventArgs e)
    {
        // Row buttons carry their Evento as DataContext; a click from anything else is ignored.
        if ((sender as FrameworkElement)?.DataContext is not Evento selezionato) return;
        var dialogo = new DialogoEventoWindow(selezionato, 0L) { Owner = Window.GetWindow(this) };
        if (dialogo.ShowDialog() == true) _vm.Carica();
    }

    private void Partecipanti_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Evento selezionato) return;
        var dialogo = new DialogoPartecipantiEventoWindow(selezionato) { Owner = Window.GetWindow(this) };
        dialogo.ShowDialog();
        _vm.Carica(); // il numero di partecipanti potrebbe essere cambiato
    }

    private void Elimina_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Evento selezionato) return;
        // The prompt shows the title and PeriodoTesto to identify the event and warns that
        // registered participants are removed too. Only Yes proceeds to Elimina.
        if (MessageBox.Show(
                $"Eliminare l'evento \"{selezionato.Titolo}\" ({selezionato.PeriodoTesto})? " +
                "Vengono rimossi anche i partecipanti registrati.",
                "Conferma eliminazione", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        _vm.Elimina(selezionato);
    }

    /// <summary>
    /// Apre la finestra di promemoria WhatsApp per l'evento selezionato.
    /// </summary>
    private void WhatsApp_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Evento selezionato) return;
        var dialogo = new DialogoPromemoriaEventoWindow(selezionato) { Owner = Window.GetWindow(this) };
        // Carica is not called after the reminder dialog closes.
        dialogo.ShowDialog();
    }
}
