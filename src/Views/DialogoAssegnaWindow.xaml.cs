/*
 * Collects an operator and an hour for an assignment; the hour is either fixed by the caller or
 * chosen from the view model's Ore list. The caller should read RadioamatoreId and Ora only after
 * ShowDialog returns true.
 */
using System.Linq;
using System.Windows;
using ZalbeZo.Data;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views;

public partial class DialogoAssegnaWindow : Window
{
    private readonly int? _oraFissa;

    public long RadioamatoreId { get; private set; }
    public int Ora { get; private set; }

    public DialogoAssegnaWindow(DateTime giorno, int? oraFissa)
    {
        InitializeComponent();
        // Ridimensiona il box al monitor se troppo grande per la risoluzione.
        FinestraEstensioni.AdattaASchermo(this);
        _oraFissa = oraFissa;

        if (oraFissa is not null)
        {
            PanelOraLibera.Visibility = Visibility.Collapsed;
            // An oraFissa of 14 is shown as "14:00–15:00".
            LblOraFissa.Text = $"{oraFissa:00}:00–{oraFissa + 1:00}:00";
        }
        else
        {
            PanelOraFissa.Visibility = Visibility.Collapsed;
            CmbOra.ItemsSource = DettaglioGiornoViewModel.Ore;
            // Selecting the first hour means the cast on confirm finds a value as long as Ore is
            // not empty.
            CmbOra.SelectedIndex = 0;
        }

        RadioamatoreRepository repo = new();
        CmbRadioamatore.ItemsSource = repo.Elenca().ToList();
        if (CmbRadioamatore.Items.Count > 0)
        {
            CmbRadioamatore.SelectedIndex = 0;
        }
    }

    private void Assegna_Click(object sender, RoutedEventArgs e)
    {
        // SelectedValue is the item's Id, through SelectedValuePath. With an empty list nothing is
        // selected, so the pattern fails and the error is shown instead of closing.
        if (CmbRadioamatore.SelectedValue is not long id)
        {
            LblErrore.Text = "Nessun radioamatore disponibile: aggiungerne uno prima.";
            return;
        }

        RadioamatoreId = id;
        // The caller's fixed hour always wins over the combo box.
        Ora = _oraFissa ?? (int)CmbOra.SelectedItem;
        DialogResult = true;
        Close();
    }

    private void Annulla_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
