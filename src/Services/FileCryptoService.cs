/*
 * Encrypts and decrypts whole files in memory with AES-GCM, using the hex key returned by
 * DatabaseKeyService.OttieniOCrea. Cifra writes a 12-byte nonce, then a 16-byte tag, then
 * ciphertext the same length as the input. Decifra reads that same layout back, so the two methods
 * must change together.
 */
using System.IO;
using System.Security.Cryptography;

namespace ZalbeZo.Services;

/// <summary>
/// Cifratura di file esterni (es. l'archivio di backup secondario) con la stessa chiave di sistema
/// del database principale (AES-256-GCM, DatabaseKeyService).
/// </summary>
public static class FileCryptoService
{
    public static void Cifra(string percorsoOrigine, string percorsoDestinazione)
    {
        byte[] chiave = Convert.FromHexString(DatabaseKeyService.OttieniOCrea());

        byte[] chiaro = File.ReadAllBytes(percorsoOrigine);
        // Each file gets a fresh random nonce, so the same key is not paired with a repeated
        // nonce.
        byte[] nonce = RandomNumberGenerator.GetBytes(12);
        byte[] tag = new byte[16];
        byte[] cifrato = new byte[chiaro.Length];
        using (var aes = new AesGcm(chiave, tag.Length))
        {
            aes.Encrypt(nonce, chiaro, cifrato, tag);
        }

        using var output = new FileStream(percorsoDestinazione, FileMode.Create);
        using var writer = new BinaryWriter(output);
        writer.Write(nonce);
        writer.Write(tag);
        writer.Write(cifrato);
    }

    public static void Decifra(string percorsoOrigine, string percorsoDestinazione)
    {
        byte[] chiave = Convert.FromHexString(DatabaseKeyService.OttieniOCrea());

        using var input = new FileStream(percorsoOrigine, FileMode.Open, FileAccess.Read);
        using var reader = new BinaryReader(input);
        byte[] nonce = reader.ReadBytes(12);
        byte[] tag = reader.ReadBytes(16);
        // Everything after the 28 header bytes is ciphertext: a 1000-byte file yields 972 bytes of
        // plaintext.
        byte[] cifrato = reader.ReadBytes((int)(input.Length - 12 - 16));
        byte[] chiaro = new byte[cifrato.Length];
        using (var aes = new AesGcm(chiave, tag.Length))
        {
            // Throws if the key, nonce, tag or data do not match, before anything is written to
            // the destination.
            aes.Decrypt(nonce, cifrato, tag, chiaro);
        }

        File.WriteAllBytes(percorsoDestinazione, chiaro);
    }
}
