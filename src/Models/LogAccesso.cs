/*
 * A log row for a login, logout or data change, keeping the username text next to the optional
 * user id.
 */
namespace ZalbeZo.Models;

/// <summary>
/// Explicit values fix each member's integer, so reordering or inserting members leaves existing
/// numbers unchanged.
/// </summary>
public enum TipoAzione
{
    Login    = 0,
    Logout   = 1,
    Inserimento = 2,
    Modifica = 3,
    Cancellazione = 4,
    Altro    = 5,
    Backup   = 6,
    Export   = 7,
    LoginFallito = 8,
    CambioPassword = 9
}

/// <summary>
/// Registra gli accessi all'applicazione e le azioni sensibili.
/// </summary>
public class LogAccesso
{
    public long       Id         { get; set; }
    public long?      UtenteId   { get; set; }           // NULL se azione anonima
    public string     Username   { get; set; } = string.Empty;   // denormalizzato: il log sopravvive all'utente eliminato
    public TipoAzione Azione     { get; set; }            // Login / Logout / CRUD
    public string?    Dettaglio  { get; set; }            // es. "tentativo fallito", "evento id=4"
    /// <summary>
    /// Holds the UTC time of construction until another value is assigned.
    /// </summary>
    public DateTime   Timestamp  { get; set; } = DateTime.UtcNow;
}
