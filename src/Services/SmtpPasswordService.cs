/*
 * Keeps the SMTP password in a file under App.CartellaDati, encrypted with DPAPI for the current
 * Windows user plus a fixed entropy array. Salva encrypts and overwrites the file, and Leggi
 * decrypts it with the same scope and entropy. Both must keep identical values, or files saved
 * earlier can no longer be decrypted.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZalbeZo.Services;

/// <summary>
/// Memorizza la password SMTP cifrata con DPAPI.
///
/// DPAPI con scope CurrentUser: il file è leggibile solo dallo stesso
/// utente Windows. Entropy fisso di applicazione aggiunge un ulteriore
/// livello di protezione contro lettura banale del file *.key.
/// </summary>
public static class SmtpPasswordService
{
    private static readonly string PercorsoChiave =
        Path.Combine(App.CartellaDati, "smtp.key");

    private static readonly byte[] EntropyApp =
        Encoding.UTF8.GetBytes("ZalbeZo.smtp.v1");

    /// <summary>Decifra e restituisce la password salvata, o null.</summary>
    public static string? Leggi() => Leggi(PercorsoChiave, EntropyApp);

    /// <summary>Cifra e salva la password.</summary>
    public static void Salva(string password) => Salva(PercorsoChiave, EntropyApp, password);

    /// <summary>Decifra il file indicato con la sua entropy (anche per la passphrase del portale).</summary>
    internal static string? Leggi(string percorso, byte[] entropia)
    {
        // A missing file means no password was saved. A decryption failure from Unprotect is not
        // caught here and reaches the caller.
        if (!File.Exists(percorso)) return null;
        byte[] cifrata = File.ReadAllBytes(percorso);
        byte[] chiara = ProtectedData.Unprotect(
            cifrata, entropia, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(chiara);
    }

    internal static void Salva(string percorso, byte[] entropia, string password)
    {
        byte[] cifrata = ProtectedData.Protect(
            Encoding.UTF8.GetBytes(password), entropia,
            DataProtectionScope.CurrentUser);
        // On Windows, File.WriteAllBytes fails when overwriting a hidden file. The attribute is
        // therefore reset before writing and set again afterwards.
        if (File.Exists(percorso))
            File.SetAttributes(percorso, FileAttributes.Normal);
        File.WriteAllBytes(percorso, cifrata);
        try
        {
            File.SetAttributes(percorso, FileAttributes.Hidden);
        }
        catch
        {
            // Il flag hidden e' una protezione accessoria: un errore
            // non deve impedire il salvataggio della chiave.
        }
    }
}
