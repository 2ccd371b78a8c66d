/*
 * Handles sign-in, sign-out and password recovery. Failed attempts are counted per trimmed,
 * lower-cased username in a static in-memory dictionary shared by login and recovery, so failures
 * in either count toward the same lockout: 5 attempts within 10 minutes of the latest failure. A
 * successful login clears the counter, stamps the last access and opens the session through
 * SessionService, and every outcome is written to the access log.
 */
using System.Security.Cryptography;
using ZalbeZo.Data;
using ZalbeZo.Models;

namespace ZalbeZo.Services;

public enum RisultatoLogin { Ok, CredenzialiErrate, UtenteDisattivato, TroppiTentativi }

/// <summary>
/// Login/logout e controllo tentativi. I tentativi falliti sono contati in
/// memoria (non su DB) perché il reset a ogni riavvio è accettabile.
/// </summary>
public static class AuthService {
    private const int MaxTentativi = 5;
    private static readonly TimeSpan FinestraTentativi = TimeSpan.FromMinutes(10);
    private static readonly Dictionary<string, (int Conto, DateTime Inizio)> Tentativi = new();

    public static RisultatoLogin ProvaLogin(string username, string password, out Utente? utente) {
        utente = null;
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password))
            return RisultatoLogin.CredenzialiErrate;

        var chiave = username.Trim().ToLowerInvariant();

        // Finestra rolling: dopo FinestraTentativi il contatore riparte, quindi
        // bloccato non rimane per sempre — basta aspettare.
        if (Tentativi.TryGetValue(chiave, out var t) &&
            DateTime.UtcNow - t.Inizio < FinestraTentativi && t.Conto >= MaxTentativi) {
            LogRepository.Registra(null, username, TipoAzione.LoginFallito, "Troppi tentativi, accesso bloccato");
            return RisultatoLogin.TroppiTentativi;
        }
        // Once the window has passed, the counter restarts at zero, so the next failure counts as
        // the first.
        if (Tentativi.TryGetValue(chiave, out t) && DateTime.UtcNow - t.Inizio >= FinestraTentativi)
            Tentativi[chiave] = (0, DateTime.UtcNow);

        var repo = new UtenteRepository();
        var u = repo.PerUsername(username);
        // An unknown user and a wrong password give the same result, and both count as a failure.
        if (u is null || !PasswordService.Verifica(password, u.PasswordHash)) {
            AumentaTentativi(chiave);
            LogRepository.Registra(null, username, TipoAzione.LoginFallito, "Credenziali non valide");
            return RisultatoLogin.CredenzialiErrate;
        }
        // This is checked only after the password matches, so a disabled account is reported only
        // to someone who knows its password, and this case does not add a failed attempt.
        if (!u.Attivo) {
            LogRepository.Registra(u.Id, username, TipoAzione.LoginFallito, "Utente disattivato");
            return RisultatoLogin.UtenteDisattivato;
        }

        Tentativi.Remove(chiave);
        repo.AggiornaUltimoAccesso(u.Id);
        u.UltimoAccesso = DateTime.UtcNow;
        SessionService.Imposta(u);
        LogRepository.Registra(u.Id, username, TipoAzione.Login, null);
        utente = u;
        return RisultatoLogin.Ok;
    }

    /// <summary>Genera un codice di recupero, lo salva hashato sull'utente e lo restituisce in chiaro (mostrato una volta sola).</summary>
    public static string GeneraCodiceRecupero(long utenteId) {
        char[] caratteri = new char[10];
        var bytes = new byte[10];
        RandomNumberGenerator.Fill(bytes);
        const string alfabeto = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        // The alphabet has 32 characters and leaves out I, O, 0 and 1. Because 256 is a multiple
        // of 32, the modulo picks each character with equal chance.
        for (int i = 0; i < 10; i++) caratteri[i] = alfabeto[bytes[i] % alfabeto.Length];
        // The code is formatted as XXXX-XXXX-XX. Only its hash is stored, so the plain code exists
        // only in the returned value.
        var codice = $"{new string(caratteri, 0, 4)}-{new string(caratteri, 4, 4)}-{new string(caratteri, 8, 2)}";
        new UtenteRepository().ImpostaCodiceRecupero(utenteId, PasswordService.Hash(codice));
        return codice;
    }

    /// <summary>Reimposta la password usando il codice di recupero. Ritorna false se username/codice non corrispondono.</summary>
    public static bool RecuperaPassword(string username, string codice, string nuovaPassword) {
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(codice)) return false;
        var chiave = username.Trim().ToLowerInvariant();

        // Stessa finestra rolling del login: dopo FinestraTentativi il
        // contatore riparte, quindi bloccato non rimane per sempre.
        if (Tentativi.TryGetValue(chiave, out var t) &&
            DateTime.UtcNow - t.Inizio < FinestraTentativi && t.Conto >= MaxTentativi) {
            LogRepository.Registra(null, username, TipoAzione.LoginFallito, "Troppi tentativi di recupero password, bloccato");
            return false;
        }

        var repo = new UtenteRepository();
        var u = repo.PerUsername(username);
        // The code is trimmed but keeps its dashes, so it must be entered as shown. A user without
        // a stored code always fails and adds an attempt.
        if (u is null || string.IsNullOrEmpty(u.CodiceRecuperoHash) || !PasswordService.Verifica(codice.Trim(), u.CodiceRecuperoHash)) {
            AumentaTentativi(chiave);
            return false;
        }
        Tentativi.Remove(chiave);
        repo.CambiaPassword(u.Id, nuovaPassword);
        // Clearing the hash makes the code single use.
        repo.ImpostaCodiceRecupero(u.Id, null);
        LogRepository.Registra(u.Id, u.Username, TipoAzione.CambioPassword, "Password recuperata con codice di recupero");
        return true;
    }

    public static void Logout(string? motivo = null) {
        var u = SessionService.UtenteCorrente;
        if (u is not null) LogRepository.Registra(u.Id, u.Username, TipoAzione.Logout, motivo);
        SessionService.Termina();
    }

    private static void AumentaTentativi(string chiave) {
        // Each failure moves the window start to now, so the lockout lasts 10 minutes from the
        // latest failure. A failure after the window has lapsed counts again from one.
        if (Tentativi.TryGetValue(chiave, out var t) && DateTime.UtcNow - t.Inizio < FinestraTentativi)
            Tentativi[chiave] = (t.Conto + 1, DateTime.UtcNow);
        else
            Tentativi[chiave] = (1, DateTime.UtcNow);
    }
}
