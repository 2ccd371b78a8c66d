/*
 * Handles login accounts in Utenti: lookup by username, listing, creation, password and role
 * changes, activation and recovery codes. Usernames are trimmed on write and matched
 * case-insensitively on lookup. Passwords pass through PasswordService.Hash before storage, so
 * only hashes reach the table. CambiaPassword also rejects a password that fails the strength
 * check. The admin count treats Ruolo 0 with Attivo = 1 as an active admin.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.Data;

public class UtenteRepository
{
    public Utente? PerUsername(string username)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // Returns null when no row matches. Because of Trim and COLLATE NOCASE, "Mario " and
        // "mario" find the same account.
        return conn.QueryFirstOrDefault<Utente>(
            "SELECT Id, Username, PasswordHash, Ruolo, UltimoAccesso, Attivo, CreatoIl, CodiceRecuperoHash " +
            "FROM Utenti WHERE Username = @U COLLATE NOCASE", new { U = username.Trim() });
    }

    public IEnumerable<Utente> Elenca()
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        return conn.Query<Utente>(
            "SELECT Id, Username, PasswordHash, Ruolo, UltimoAccesso, Attivo, CreatoIl, CodiceRecuperoHash " +
            "FROM Utenti ORDER BY Username COLLATE NOCASE");
    }

    public long Crea(string username, string password, Ruolo ruolo)
    {
        string hash = PasswordService.Hash(password);
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // New accounts are always created active, with a UTC ISO 8601 creation time. UltimoAccesso
        // and CodiceRecuperoHash are left unset.
        return conn.QuerySingle<long>(
            "INSERT INTO Utenti(Username, PasswordHash, Ruolo, Attivo, CreatoIl) " +
            "VALUES(@U, @H, @R, 1, @D); SELECT last_insert_rowid();",
            new { U = username.Trim(), H = hash, R = (int)ruolo, D = DateTime.UtcNow.ToString("O") });
    }

    public void AggiornaUltimoAccesso(long id)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        conn.Execute("UPDATE Utenti SET UltimoAccesso = @D WHERE Id = @I",
            new { D = DateTime.UtcNow.ToString("O"), I = id });
    }

    public void CambiaPassword(long id, string nuovaPassword)
    {
        (bool ok, string msg) = PasswordService.ControllaRobustezza(nuovaPassword);
        if (!ok)
        {
            throw new ArgumentException(msg, nameof(nuovaPassword));
        }

        string hash = PasswordService.Hash(nuovaPassword);
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        conn.Execute("UPDATE Utenti SET PasswordHash = @H WHERE Id = @I", new { H = hash, I = id });
    }

    public void Modifica(long id, string username, Ruolo ruolo)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        conn.Execute("UPDATE Utenti SET Username = @U, Ruolo = @R WHERE Id = @I",
            new { U = username.Trim(), R = (int)ruolo, I = id });
    }

    public void ImpostaAttivo(long id, bool attivo)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        conn.Execute("UPDATE Utenti SET Attivo = @A WHERE Id = @I", new { A = attivo ? 1 : 0, I = id });
    }

    /// <summary>Conta gli account amministratori attivi (Ruolo=0, Attivo=1).</summary>
    public int ContaAdminAttivi()
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // Only accounts with Ruolo 0 and Attivo 1 are counted, so a deactivated admin is not
        // included.
        return conn.ExecuteScalar<int>(
            "SELECT COUNT(*) FROM Utenti WHERE Ruolo = 0 AND Attivo = 1");
    }

    /// <summary>True se esiste almeno un admin attivo nel sistema.</summary>
    public bool EsisteAlmenoUnAdmin()
    {
        return ContaAdminAttivi() > 0;
    }

    public void ImpostaCodiceRecupero(long id, string hash)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // The given value is stored exactly as passed; this method does no hashing of its own.
        conn.Execute("UPDATE Utenti SET CodiceRecuperoHash = @H WHERE Id = @I", new { H = hash, I = id });
    }
}
