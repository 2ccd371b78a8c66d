/*
 * Wraps a DialogoDocumentoInternoViewModel in a modal window for adding or editing an internal
 * document. The buttons only forward to the view model, and the caller reads the outcome from
 * DialogResult and the edited data from Vm.
 */
using System.Windows;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;
using Microsoft.Win32;

namespace ZalbeZo.Views;

public partial class DialogoDocumentoInternoWindow : Window
{
    public DialogoDocumentoInternoViewModel Vm { get; }

    public DialogoDocumentoInternoWindow(string percorsoFile)
    {
        InitializeComponent();
        FinestraEstensioni.AdattaASchermo(this);
        Vm = new DialogoDocumentoInternoViewModel(percorsoFile);
        DataContext = Vm;
    }

    /// <summary>
    /// This is the editing variant: the view model is built from the existing document, and the
    /// labels are set after InitializeComponent so they override the XAML text.
    /// </summary>
    public DialogoDocumentoInternoWindow(DocumentoInterno esistente)
    {
        InitializeComponent();
        FinestraEstensioni.AdattaASchermo(this);
        Vm = new DialogoDocumentoInternoViewModel(esistente);
        DataContext = Vm;
        Title = "Modifica documento";
        LblTitolo.Text = "Modifica documento";
    }

    private void CambiaFile_Click(object sender, RoutedEventArgs e)
    {
        var d = new OpenFileDialog { Filter = "Tutti i file (*.*)|*.*" };
        if (d.ShowDialog() == true)
            Vm.CambiaFile(d.FileName);
    }

    private void RimuoviDataPubblicazione_Click(object sender, RoutedEventArgs e)
    {
        Vm.DataPubblicazione = null;
    }

    /// <summary>
    /// DialogResult is set only when Vm.Valida passes, so the window stays open on invalid input.
    /// </summary>
    private void Salva_Click(object sender, RoutedEventArgs e)
    {
        if (!Vm.Valida())
            return;
        DialogResult = true;
        Close();
    }

    private void Annulla_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
