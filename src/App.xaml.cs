/*
 * Prepares the data folder, crash handling, temporary-folder cleanup, SQLite and the theme, then
 * picks the first window by whether the database file already exists. With no database, only the
 * first-run window opens, and migrations, the mobile server and recurring-event generation are all
 * skipped. With a database, migrations are checked before the login window is built. On exit, the
 * backups and the server stop are each wrapped in a try, so a failure there still lets the
 * temporary cleanup and connection-pool clearing run.
 */
using System.IO;
using System.Windows;
using ZalbeZo.Api;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.Views;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace ZalbeZo;

public partial class App : Application
{
    /// <summary>Versione dell'app, letta dall'assembly (es. "1.2.4").</summary>
    public static string Versione
    {
        get
        {
            Version? v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return v is null ? "1.0.0" : $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }

    // Cartella dati: separata dal codice dell'app, cosi' un aggiornamento
    // non tocca mai informazioni e documenti.
    public static string CartellaDati { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalbeZo");

    /// <summary>
    /// Whether this file exists at startup is what separates the first run from a normal start in
    /// OnStartup, and it also gates the backup in OnExit.
    /// </summary>
    public static string PercorsoDatabase { get; } = Path.Combine(CartellaDati, "dati.db");

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // This must come before the crash handler, the cleanups and the database use, because they
        // all write inside this folder; it does nothing if the folder already exists.
        Directory.CreateDirectory(CartellaDati);

        // Rete di sicurezza: se un errore sfuggisce all'app, la finestra non chiude,
        // ma si registra in crash.log e si mostra un messaggio all'utente.
        DispatcherUnhandledException += (_, args) =>
        {
            try
            {
                File.AppendAllText(Path.Combine(CartellaDati, "crash.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {args.Exception}\n\n");
            }
            catch { /* se non si riesce a scrivere il log non e' bloccante */ }

            MessageBox.Show(
                "Si e' verificato un errore imprevisto:\n\n" + args.Exception.Message +
                "\n\nL'app prova a continuare invece di chiudersi. Se il problema si ripete, " +
                "segnala il contenuto di:\n" + Path.Combine(CartellaDati, "crash.log"),
                "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops WPF from ending the process after this handler
            // returns.
            args.Handled = true;
        };

        // Se e' avanzato un vecchio PDF temporaneo da Promemoria, lo ripulisce.
        PromemoriaService.PuliziaCartellaPdf();
        // Stessa pulizia per la copia temporanea da aprire dei documenti interni.
        DocumentiInterniService.PuliziaCartellaTemp();
        // E per quella dei documenti di protocollo da visualizzare.
        ProtocolloAllegatiService.PuliziaCartellaTemp();

        // This must run before the first Microsoft.Data.Sqlite connection is opened, so it stays
        // ahead of the migration check and the repository calls below.
        SQLitePCL.Batteries_V2.Init();
        // PDFsharp Core non conosce i font di sistema: i PDF li cercano nella cartella di Windows.
        PdfSharp.Fonts.GlobalFontSettings.FontResolver = RisolutoreFont.Windows();
        ApplicaTema(ImpostazioniService.LeggiTema());

        // Primo avvio: manca il database, serve creare l'account amministratore.
        Window finestra;
        if (!File.Exists(PercorsoDatabase))
        {
            finestra = new FirstRunWindow();
        }
        else
        {
            // Verifica le migrazioni del database esistente prima di proseguire.
            DatabaseInitializer.VerificaMigrazioni();

            finestra = new LoginWindow();

            // Server locale per l'app mobile.
            // Avvolto per non compromettere mai l'avvio dell'app principale.
            try { MobileApiServer.Avvia(); } catch { /* non bloccante */ }

            // Genera le occorrenze mancanti degli eventi che si ripetono. Non bloccante.
            try { RicorrenzeEventoService.GeneraOccorrenzeMancanti(); } catch { }
        }
        MainWindow = finestra;
        finestra.Show();
    }

    private static void ApplicaTema(string tema)
    {
        // The theme name is put inside a fixed pattern, so a theme "X" loads "Themes/TemaX.xaml".
        // Clearing first removes every merged dictionary, so the keys of a previous theme don't
        // linger.
        Uri uri = new($"Themes/Tema{tema}.xaml", UriKind.Relative);
        Current.Resources.MergedDictionaries.Clear();
        Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Se e' automatico (lo e' di default), se e' passato l'intervallo
        // scelto rispetto all'ultimo backup, fa una copia datata.
        // Se il backup fallisce l'app si chiude comunque.
        try
        {
            // EseguiSeNecessario returns true only when it made a copy, so the log entry is
            // written only then. With no logged-in user, the id is null and the name is "sistema".
            if (File.Exists(PercorsoDatabase) && BackupService.EseguiSeNecessario())
            {
                Utente? u = SessionService.UtenteCorrente;
                LogRepository.Registra(u?.Id, u?.Username ?? "sistema",
                    TipoAzione.Backup, "Backup automatico alla chiusura dell'app");
            }
            // This runs even without a database, but it shares the try above, so if the database
            // backup throws, this document backup is skipped too.
            if (BackupService.EseguiBackupDocumentiSeNecessario())
            {
                Utente? u = SessionService.UtenteCorrente;
                LogRepository.Registra(u?.Id, u?.Username ?? "sistema",
                    TipoAzione.Backup, "Backup automatico documentivari alla chiusura dell'app");
            }
        }
        catch { /* non blocca la chiusura */ }

        // Ferma il server locale per l'app mobile (non blocca la chiusura).
        try { MobileApiServer.FermaAsync().GetAwaiter().GetResult(); } catch { }

        // Se e' rimasto un PDF temporaneo da Promemoria si toglie.
        PromemoriaService.PuliziaCartellaPdf();

        // Le copie temporanee dei documenti aperti non servono oltre la chiusura.
        DocumentiInterniService.PuliziaCartellaTemp();
        ProtocolloAllegatiService.PuliziaCartellaTemp();

        // Chiude le connessioni al database (utile soprattutto in rete).
        SqliteConnection.ClearAllPools();
        base.OnExit(e);
    }
}
