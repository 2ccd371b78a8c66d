/*
 * Suggests SMTP host, port and encryption by looking up the text after an address's last '@' in a
 * fixed, case-insensitive table. Only an exact domain match counts.
 */
namespace ZalbeZo.Services;

/// <summary>
/// Identifica il provider di posta interpretando il dominio dell'e-mail.
///
/// Il metodo non modifica la configurazione e non invia messaggi: restituisce
/// soltanto un suggerimento immediato, che l'operatore puo' correggere prima
/// del test o del salvataggio.
/// </summary>
public static class SmtpPresetService
{
    /// <summary>
    /// Valori dei domini italiani piu' diffusi. "SSL" indica TLS
    /// implicito sulla porta dedicata (465), non il legacy SSLv3.
    /// </summary>
    private static readonly Dictionary<string, Preset> Presets =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["gmail.com"]       = new("smtp.gmail.com",       587, "STARTTLS"),
            ["libero.it"]       = new("smtp.libero.it",       587, "STARTTLS"),
            ["virgilio.it"]     = new("out.virgilio.it",       587, "STARTTLS"),
            ["outlook.com"]     = new("smtp.office365.com",    587, "STARTTLS"),
            ["hotmail.com"]     = new("smtp.office365.com",    587, "STARTTLS"),
            ["live.it"]         = new("smtp.office365.com",    587, "STARTTLS"),
            ["alice.it"]        = new("smtp.tin.it",           587, "STARTTLS"),
            ["tin.it"]          = new("smtp.tin.it",           587, "STARTTLS"),
            ["aruba.it"]        = new("smtps.aruba.it",        465, "SSL"),
            ["pec.aruba.it"]    = new("smtps.pec.aruba.it",    465, "SSL"),
        };

    /// <summary>Host, porta e cifratura consigliati.</summary>
    public sealed record Preset(string Host, int Porta, string Cifratura);

    /// <summary>
    /// Returns null for null, blank or '@'-less input and for any domain not in the table. Example:
    /// when the part after the last '@' is " Gmail.com ", trimming and case-insensitive lookup give
    /// smtp.gmail.com, 587, STARTTLS. A domain of "pec.aruba.it" matches its own entry rather than
    /// "aruba.it", while any other subdomain returns null.
    /// </summary>
    public static Preset? Rileva(string? email)
    {
        if (string.IsNullOrWhiteSpace(email)) return null;
        int separatore = email.LastIndexOf('@');
        if (separatore < 0) return null;
        // Only the domain is trimmed. Input ending in '@' gives an empty key and therefore null.
        string dominio = email[(separatore + 1)..].Trim();
        return Presets.GetValueOrDefault(dominio);
    }
}
