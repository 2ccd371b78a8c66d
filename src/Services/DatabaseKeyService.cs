/*
 * Provides the database key as a hex string. On disk it keeps only the 32 random bytes, protected
 * with DPAPI for the current Windows user plus a fixed application entropy. The first call creates
 * and saves the key, later calls read and unprotect it, and Importa replaces the stored key with
 * the bytes it is given.
 */
using System.IO;
using System.Security.Cryptography;

namespace ZalbeZo.Services;

public static class DatabaseKeyService
{
    private static readonly string PercorsoChiave = Path.Combine(App.CartellaDati, "dati.key");

    // Entropia applicazione: combinata con la protezione dell'utente Windows, cosi' se copi
    // il file dati.key su un altro PC non riesce a decifrarla.
    private static readonly byte[] EntropyApp = System.Text.Encoding.UTF8.GetBytes("ZalbeZo.v1");

    public static string OttieniOCrea()
    {
        if (File.Exists(PercorsoChiave))
        {
            byte[] cifrata = File.ReadAllBytes(PercorsoChiave);
            // The same entropy bytes used in Salva are required here, otherwise Unprotect throws.
            byte[] grezza = ProtectedData.Unprotect(cifrata, EntropyApp, DataProtectionScope.CurrentUser);
            // 32 bytes become 64 uppercase hexadecimal characters.
            return Convert.ToHexString(grezza);
        }

        // A new key is created only when the file is absent.
        byte[] nuova = RandomNumberGenerator.GetBytes(32);
        Salva(nuova);
        return Convert.ToHexString(nuova);
    }

    public static void Importa(byte[] chiaveGrezza) => Salva(chiaveGrezza);

    private static void Salva(byte[] chiave)
    {
        byte[] cifrata = ProtectedData.Protect(chiave, EntropyApp, DataProtectionScope.CurrentUser);
        // Clears the Hidden attribute first because overwriting an existing hidden file with
        // File.WriteAllBytes throws.
        if (File.Exists(PercorsoChiave))
            File.SetAttributes(PercorsoChiave, FileAttributes.Normal);
        File.WriteAllBytes(PercorsoChiave, cifrata);
        // The file is hidden again after writing. If that fails the error is ignored, since the
        // key has already been written.
        try { File.SetAttributes(PercorsoChiave, FileAttributes.Hidden); } catch { }
    }
}
