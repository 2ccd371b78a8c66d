/*
 * An application account with a role, an active flag, the last access and hashes for the password
 * and a recovery code. It also supplies short texts for the user grid.
 */
namespace ZalbeZo.Models;

/// <summary>Ruolo dell'utente nell'applicazione.</summary>
public enum Ruolo
{
    Admin = 0,      // può creare, modificare ed eliminare eventi
    Operatore = 1   // sola visualizzazione
}

/// <summary>
/// Utente che può accedere al calendario.
/// Password hash su BCrypt.
/// </summary>
public class Utente
{
    public long Id { get; set; }
    public string Username { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty; // BCrypt hash, mai in chiaro
    public Ruolo Ruolo { get; set; }
    /// <summary>
    /// New accounts start active. TestoStato and TestoToggleAttivo both read this flag, so the
    /// button label always names the opposite of the shown state.
    /// </summary>
    public bool Attivo { get; set; } = true;
    public DateTime CreatoIl { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Null means no access recorded, which TestoUltimoAccesso shows as "mai"; otherwise it shows
    /// day/month/year hours:minutes.
    /// </summary>
    public DateTime? UltimoAccesso { get; set; }

    /// <summary>Hash del codice di recupero; NULL finché non è stato
    /// generato. Distinto da <see cref="PasswordHash"/>.</summary>
    public string? CodiceRecuperoHash { get; set; }

    /// <summary>Testo breve per la colonna "Ultimo accesso" della griglia.</summary>
    public string TestoUltimoAccesso => UltimoAccesso?.ToString("dd/MM/yyyy HH:mm") ?? "mai";

    /// <summary>Etichetta simmetrica del pulsante Disattiva/Riattiva.</summary>
    public string TestoToggleAttivo => Attivo ? "Disattiva" : "Riattiva";

    /// <summary>
    /// Pairs with TestoToggleAttivo: "Attivo" goes with "Disattiva", "Disattivato" with "Riattiva".
    /// </summary>
    public string TestoStato => Attivo ? "Attivo" : "Disattivato";
}
