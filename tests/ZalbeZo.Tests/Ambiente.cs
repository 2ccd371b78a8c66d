/*
 * What every test needs: SQLite3MC and the DejaVu font resolver set up once, tests run one at a
 * time (the services keep static state), and a fresh encrypted database on request.
 */
using Microsoft.Data.Sqlite;
using PdfSharp.Fonts;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalbeZo.Tests;

public static class Ambiente
{
    static Ambiente()
    {
        SQLitePCL.Batteries_V2.Init();
        GlobalFontSettings.FontResolver = FontDejaVu.Risolutore();
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new("it-IT");
        System.Globalization.CultureInfo.CurrentCulture = new("it-IT");
    }

    /// <summary>Empties the data folder (database, key, documents) and creates the schema.</summary>
    public static void NuovoDatabase(bool conSchema = true)
    {
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(App.CartellaDati)) Directory.Delete(App.CartellaDati, true);
        Directory.CreateDirectory(App.CartellaDati);
        SessionService.Termina();
        if (conSchema) DatabaseInitializer.CreaSchema();
    }

    public static string CartellaTemp()
    {
        string c = Path.Combine(Path.GetTempPath(), "ZalbeZo.Tests", "tmp" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(c);
        return c;
    }
}
