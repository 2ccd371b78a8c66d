/*
 * Stand-in for the WPF App class, which cannot load on Linux: only the two paths the services read
 * (and Versione), under a temporary folder of the test run instead of the user's data folder.
 */
namespace ZalbeZo;

public static class App
{
    public static string Versione => "1.0.0";

    public static string CartellaDati { get; } =
        Path.Combine(Path.GetTempPath(), "ZalbeZo.Tests", Guid.NewGuid().ToString("N"));

    public static string PercorsoDatabase { get; } = Path.Combine(CartellaDati, "dati.db");
}
