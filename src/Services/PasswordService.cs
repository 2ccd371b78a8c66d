/*
 * Wraps BCrypt for hashing and checking local passwords, plus a separate strength check for
 * choosing a new one. Each hash carries its own salt and cost, so Verifica needs only the password
 * and the stored string.
 */
namespace ZalbeZo.Services;

/// <summary>
/// Hashing e verifica delle password locali dell'utente base (BCrypt).
/// Le password non vengono mai salvate in chiaro: il database conserva
/// soltanto il risultato di <see cref="Hash"/>.
/// </summary>
public static class PasswordService
{
    /// <summary>
    /// BCrypt cost 12 means 2^12 rounds. Raising it slows new hashes, while older hashes still
    /// verify because each one records its own cost.
    /// </summary>
    private const int WorkFactor = 12;

    /// <summary>
    /// Genera l'hash di una password. <paramref name="password"/> non puo' essere null o vuota.
    /// </summary>
    public static string Hash(string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            throw new ArgumentException("La password non puo' essere vuota", nameof(password));
        }

        return BCrypt.Net.BCrypt.HashPassword(password, WorkFactor);
    }

    /// <summary>
    /// Verifica una password. Ritorna true solo se
    /// <paramref name="password"/> corrisponde a <paramref name="hash"/>.
    /// Ritorna false se uno dei due parametri e' null o vuoto.
    /// </summary>
    public static bool Verifica(string? password, string? hash)
    {
        if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(hash))
        {
            return false;
        }

        try
        {
            // BCrypt.Verify rehashes the input with the salt and cost read from the stored hash
            // and compares the results.
            return BCrypt.Net.BCrypt.Verify(password, hash);
        }
        catch
        {
            // Hash malformato (es. non BCrypt): consideriamolo non verificabile.
            return false;
        }
    }

    /// <summary>
    /// Verifica la robustezza minima di una password: almeno 8 caratteri,
    /// contenenti sia lettere sia cifre. Ritorna (true, null) se la password
    /// e' accettabile, altrimenti (false, messaggio di errore).
    /// </summary>
    public static (bool Valida, string? Errore) ControllaRobustezza(string? password)
    {
        if (string.IsNullOrEmpty(password))
        {
            return (false, "La password non puo' essere vuota");
        }

        if (password.Length < 8)
        {
            return (false, "La password deve avere almeno 8 caratteri");
        }

        // char.IsLetter and char.IsDigit accept any Unicode letter or decimal digit, not only
        // ASCII.
        bool haLettera = password.Any(char.IsLetter);
        bool haCifra = password.Any(char.IsDigit);

        // The checks run in order, so "abcdefgh" fails on the missing digit while "1234567" fails
        // on length before anything else is checked.
        if (!haLettera)
        {
            return (false, "La password deve contenere almeno una lettera");
        }

        if (!haCifra)
        {
            return (false, "La password deve contenere almeno una cifra");
        }

        return (true, null);
    }
}
