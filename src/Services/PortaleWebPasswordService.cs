/*
 * Keeps the members' portal passphrase in its own file under App.CartellaDati, encrypted with DPAPI
 * for the current Windows user plus its own entropy, the same way SmtpPasswordService keeps the
 * SMTP password. Leggi returns null while none is saved.
 */
using System.Text;

namespace ZalbeZo.Services;

/// <summary>Memorizza la passphrase del portale web soci cifrata con DPAPI.</summary>
public static class PortaleWebPasswordService
{
    private static readonly string PercorsoChiave =
        Path.Combine(App.CartellaDati, "portale.key");

    private static readonly byte[] EntropyApp =
        Encoding.UTF8.GetBytes("ZalbeZo.portale.v1");

    /// <summary>Decifra e restituisce la passphrase salvata, o null.</summary>
    public static string? Leggi() => SmtpPasswordService.Leggi(PercorsoChiave, EntropyApp);

    /// <summary>Cifra e salva la passphrase.</summary>
    public static void Salva(string passphrase) => SmtpPasswordService.Salva(PercorsoChiave, EntropyApp, passphrase);
}
