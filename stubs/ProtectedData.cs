/*
 * Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), which throws on Linux.
 * Compiled into the tests only. It does real encryption bound to the current user: AES-GCM with a
 * key derived from a random secret kept in the user's own folder and from the entropy, so data
 * protected with one entropy does not unprotect with another, as on Windows.
 */
namespace System.Security.Cryptography;

public enum DataProtectionScope { CurrentUser, LocalMachine }

public static class ProtectedData
{
    private static byte[] Chiave(byte[]? entropia)
    {
        string cartella = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dpapi-stand-in");
        string file = Path.Combine(cartella, "segreto.bin");
        if (!File.Exists(file))
        {
            Directory.CreateDirectory(cartella);
            File.WriteAllBytes(file, RandomNumberGenerator.GetBytes(32));
        }
        return HMACSHA256.HashData(File.ReadAllBytes(file), entropia ?? []);
    }

    public static byte[] Protect(byte[] dati, byte[]? entropia, DataProtectionScope scope)
    {
        byte[] risultato = new byte[12 + 16 + dati.Length];
        RandomNumberGenerator.Fill(risultato.AsSpan(0, 12));
        using var aes = new AesGcm(Chiave(entropia), 16);
        aes.Encrypt(risultato.AsSpan(0, 12), dati, risultato.AsSpan(28), risultato.AsSpan(12, 16));
        return risultato;
    }

    public static byte[] Unprotect(byte[] cifrati, byte[]? entropia, DataProtectionScope scope)
    {
        if (cifrati.Length < 28) throw new CryptographicException("Dati protetti non validi");
        byte[] chiaro = new byte[cifrati.Length - 28];
        using var aes = new AesGcm(Chiave(entropia), 16);
        aes.Decrypt(cifrati.AsSpan(0, 12), cifrati.AsSpan(28), cifrati.AsSpan(12, 16), chiaro);
        return chiaro;
    }
}
