/*
 * Opens encrypted SQLite connections to the app database, each with the same journaling and
 * locking settings; every caller gets its own open connection and must dispose it.
 */
using Microsoft.Data.Sqlite;

namespace ZalbeZo.Services;

/// <summary>
/// Apertura connessioni al database dell'app con chiave di cifratura (la chiave è fornita da
/// <see cref="DatabaseKeyService"/>), con i PRAGMA operativi (WAL, synchronous, busy_timeout).
/// </summary>
public static class DatabaseContext
{
    /// <summary>Connessione nuova e aperta. Chi la chiama deve disporla (using/await using).</summary>
    public static SqliteConnection ApriConnessione()
    {
        // Every connection uses the key from DatabaseKeyService as its Password, which must be the
        // key the file was created with.
        string chiave = DatabaseKeyService.OttieniOCrea();
        var connessione = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = App.PercorsoDatabase,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Password = chiave,
            ForeignKeys = true
        }.ConnectionString);
        connessione.Open();
        try
        {
            using var cmd = connessione.CreateCommand();
            // Set on every open: busy_timeout waits up to 5000 ms on a locked database before
            // erroring.
            cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL; PRAGMA busy_timeout=5000;";
            cmd.ExecuteNonQuery();
        }
        catch
        {
            // The caller never receives the connection, so it is closed here.
            connessione.Dispose();
            throw;
        }
        return connessione;
    }
}
