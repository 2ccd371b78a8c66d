/*
 * Shows one day as per-operator hour cells plus a coverage row, and sends clicks to the view
 * model's Assegna and Rimuovi. The Assegna button is only hidden for non-admins, so each handler
 * checks SessionService.IsAdmin again. Going back is only signalled through the Indietro event;
 * the host control restores the month view.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class DettaglioGiornoView : UserControl
{
    private static readonly CultureInfo Italiano = new("it-IT");
    private readonly DettaglioGiornoViewModel _vm;
    private readonly DateTime _giorno;

    public event EventHandler? Indietro;

    public DettaglioGiornoView(DateTime giorno)
    {
        InitializeComponent();
        _giorno = giorno;
        _vm = new DettaglioGiornoViewModel(giorno);
        DataContext = _vm;

        string titolo = giorno.ToString("dddd d MMMM yyyy", Italiano);
        // With it-IT, day and month names come out lowercase, and ToTitleCase capitalises the
        // first letter of every word.
        LblData.Text = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(titolo);

        if (!SessionService.IsAdmin)
        {
            BtnAssegna.Visibility = Visibility.Collapsed;
        }
    }

    private void Indietro_Click(object sender, RoutedEventArgs e) => Indietro?.Invoke(this, EventArgs.Empty);

    private void Assegna_Click(object sender, RoutedEventArgs e)
    {
        if (!SessionService.IsAdmin) return;

        // A null hour makes the dialog offer the hour choice, so the hour picked there is used,
        // not one taken from a cell.
        DialogoAssegnaWindow dialogo = new(_giorno, null) { Owner = Window.GetWindow(this) };
        if (dialogo.ShowDialog() == true)
        {
            _vm.Assegna(dialogo.RadioamatoreId, dialogo.Ora);
        }
    }

    private void CellaRadioamatore_Click(object sender, RoutedEventArgs e)
    {
        if (!SessionService.IsAdmin) return;
        if (sender is not FrameworkElement { DataContext: CellaOra cella }) return;

        // An available cell asks for confirmation and then removes the hour; an unavailable cell
        // is assigned at once without asking. For Ora 9, the message shows "09:00–10:00".
        if (cella.Disponibile)
        {
            MessageBoxResult esito = MessageBox.Show(
                $"Rimuovere la disponibilita' per le {cella.Ora:00}:00–{cella.Ora + 1:00}:00?",
                "Conferma rimozione", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (esito == MessageBoxResult.Yes)
            {
                _vm.Rimuovi(cella.RadioamatoreId, cella.Ora);
            }
        }
        else
        {
            _vm.Assegna(cella.RadioamatoreId, cella.Ora);
        }
    }

    private void CellaCopertura_Click(object sender, RoutedEventArgs e)
    {
        if (!SessionService.IsAdmin) return;
        if (sender is not FrameworkElement { DataContext: CellaOra cella }) return;
        // Green coverage hours can't be clicked. For other levels the dialog opens fixed to this
        // hour, so the cell's Ora is passed on.
        if (cella.Livello == LivelloCopertura.Verde) return;

        DialogoAssegnaWindow dialogo = new(_giorno, cella.Ora) { Owner = Window.GetWindow(this) };
        if (dialogo.ShowDialog() == true)
        {
            _vm.Assegna(dialogo.RadioamatoreId, cella.Ora);
        }
    }
}
