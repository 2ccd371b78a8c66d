/*
 * Shows a PDF in a WebView2 window that has its own Print, Save and Close buttons. Loading waits
 * for the window's Loaded event, initialises WebView2 against one environment shared by all
 * instances, and then navigates to the file. Any failure in that sequence opens the file with the
 * shell's default handler and closes the window.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace ZalbeZo.Views;

/// <summary>
/// Anteprima integrata dei documenti PDF prodotti dall'app (Promemoria della settimana e Modulo consenso),
/// con Stampa e Salva con nome, senza doversi affidare al visualizzatore predefinito di Windows/Chrome.
/// </summary>
public partial class VisualizzatorePdfWindow : Window
{
    private readonly string _percorsoPdf;
    /// <summary>
    /// The environment is cached across windows, so it and its user data folder under
    /// App.CartellaDati are created only once per process. A failed creation is not kept, so the
    /// next window tries again.
    /// </summary>
    private static Task<CoreWebView2Environment>? _ambienteCondiviso;

    private static Task<CoreWebView2Environment> OttieniAmbiente()
    {
        var cartellaUtente = Path.Combine(App.CartellaDati, "WebView2");
        if (_ambienteCondiviso is { IsFaulted: true } or { IsCanceled: true }) _ambienteCondiviso = null;
        return _ambienteCondiviso ??= CoreWebView2Environment.CreateAsync(null, cartellaUtente);
    }

    public VisualizzatorePdfWindow(string percorsoPdf)
    {
        InitializeComponent();
        _percorsoPdf = percorsoPdf;
        Loaded += VisualizzatorePdfWindow_Loaded;
        // Activating the owner when the window closes brings the calling window back to the front.
        Closed += (_, _) => Owner?.Activate();
    }

    private async void VisualizzatorePdfWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var ambiente = await OttieniAmbiente();
            await Webview.EnsureCoreWebView2Async(ambiente);
            // The built-in Save buttons are hidden, so saving goes only through Salva_Click.
            Webview.CoreWebView2.Settings.HiddenPdfToolbarItems =
                CoreWebView2PdfToolbarItems.Save | CoreWebView2PdfToolbarItems.SaveAs;
            // The local path is converted to a file URI because Navigate expects a URI.
            Webview.CoreWebView2.Navigate(new Uri(_percorsoPdf).AbsoluteUri);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Anteprima integrata non disponibile:\n{ex}\n\nApro col visualizzatore di Windows.",
                "Anteprima PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
            AperturaEsterna();
            Close();
        }
    }

    private void AperturaEsterna() => Process.Start(new ProcessStartInfo(_percorsoPdf) { UseShellExecute = true });

    /// <summary>
    /// The null-conditional skips printing if CoreWebView2 has not been initialised yet.
    /// </summary>
    private void Stampa_Click(object sender, RoutedEventArgs e) => Webview.CoreWebView2?.ShowPrintUI();

    private void Salva_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "File PDF (*.pdf)|*.pdf",
            FileName = Path.GetFileName(_percorsoPdf)
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            File.Copy(_percorsoPdf, dlg.FileName, overwrite: true);
        }
        catch (IOException ex)
        {
            // A destination held open by another program, or the document itself, is reported
            // and the window stays open.
            MessageBox.Show($"Impossibile salvare il PDF:\n{ex.Message}", "Salva PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // After the copy, which overwrites any existing file, Explorer opens with the saved copy
        // selected.
        Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{dlg.FileName}\"") { UseShellExecute = true });
    }

    private void Chiudi_Click(object sender, RoutedEventArgs e) => Close();
}
