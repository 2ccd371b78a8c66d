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
    public static string? Leggi()
    {
        // A missing file means no password was saved. A decryption failure from Unprotect is not
        // caught here and reaches the caller.
        if (!File.Exists(PercorsoChiave)) return null;
        byte[] cifrata = File.ReadAllBytes(PercorsoChiave);
        byte[] chiara = ProtectedData.Unprotect(
            cifrata, EntropyApp, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(chiara);
    }

    /// <summary>Cifra e salva la password.</summary>
    public static void Salva(string password)
    {
        byte[] cifrata = ProtectedData.Protect(
            Encoding.UTF8.GetBytes(password), EntropyApp,
            DataProtectionScope.CurrentUser);
        // On Windows, File.WriteAllBytes fails when overwriting a hidden file. The attribute is
        // therefore reset before writing and set again afterwards.
        if (File.Exists(PercorsoChiave))
            File.SetAttributes(PercorsoChiave, FileAttributes.Normal);
        File.WriteAllBytes(PercorsoChiave, cifrata);
        try
        {
            File.SetAttributes(PercorsoChiave, FileAttributes.Hidden);
        }
        catch
        {
            // Il flag hidden e' una protezione accessoria: un errore
            // non deve impedire il salvataggio della chiave.
        }
    }
}
