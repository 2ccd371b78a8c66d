/*
 * Issues and checks API access tokens and limits failed logins, keeping everything in memory.
 * Genera stores a random token with its user and a fixed 12-hour expiry. Valida returns that user
 * until expiry and then drops the entry. Failed attempts are counted per trimmed, lower-cased
 * username. One lock guards both dictionaries, so concurrent requests see consistent counts and
 * tokens.
 */
using ZalbeZo.Models;
using System.Security.Cryptography;

namespace ZalbeZo.Api;

/// <summary>Token di accesso delle API v1, conservati in memoria (scadenza fissa).</summary>
public static class ApiTokenService
{
    private static readonly Dictionary<string, (Utente Utente, DateTime Scadenza)> Token = new();
    private static readonly TimeSpan Durata = TimeSpan.FromHours(12);
    private static readonly object Blocco = new();

    public static string Genera(Utente utente)
    {
        // 32 bytes from the cryptographic random generator become a 64-character uppercase hex
        // string.
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        lock (Blocco)
        {
            Token[token] = (utente, DateTime.UtcNow.Add(Durata));
        }

        return token;
    }

    public static Utente? Valida(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }

        lock (Blocco)
        {
            if (!Token.TryGetValue(token, out (Utente Utente, DateTime Scadenza) voce))
            {
                return null;
            }

            // An expired token is removed only when it is presented here; until then its entry
            // stays in the dictionary.
            if (voce.Scadenza < DateTime.UtcNow)
            {
                Token.Remove(token);
                return null;
            }

            return voce.Utente;
        }
    }

    private static readonly Dictionary<string, (int Contatore, DateTime Finestra)> Tentativi = new();
    private static readonly TimeSpan FinestraTentativi = TimeSpan.FromMinutes(10);
    private const int MaxTentativi = 5;

    public static bool TroppiTentativi(string username)
    {
        // The same trim and lower-casing is applied in all three attempt methods, so "Mario " and
        // "mario" share one counter.
        string chiave = username.Trim().ToLowerInvariant();
        lock (Blocco)
        {
            if (!Tentativi.TryGetValue(chiave, out (int Contatore, DateTime Finestra) v))
            {
                return false;
            }

            // Once ten minutes have passed since the last recorded failure, the block lifts, even
            // though the entry is still stored.
            if (DateTime.UtcNow - v.Finestra >= FinestraTentativi)
            {
                return false;
            }

            return v.Contatore >= MaxTentativi;
        }
    }

    public static void RegistraTentativoFallito(string username)
    {
        string chiave = username.Trim().ToLowerInvariant();
        lock (Blocco)
        {
            if (Tentativi.TryGetValue(chiave, out (int Contatore, DateTime Finestra) v)
                && DateTime.UtcNow - v.Finestra < FinestraTentativi)
            {
                // Each failure inside the window also resets the window start to now, so the
                // window slides. Five failures, each less than ten minutes after the previous one,
                // block the username until ten minutes after the last failure.
                Tentativi[chiave] = (v.Contatore + 1, DateTime.UtcNow);
            }
            else
            {
                // A first failure, or one after the window has lapsed, restarts the count at 1.
                Tentativi[chiave] = (1, DateTime.UtcNow);
            }
        }
    }

    public static void ResettaTentativi(string username)
    {
        lock (Blocco)
        {
            Tentativi.Remove(username.Trim().ToLowerInvariant());
        }
    }
}
