/*
 * Manages recurring event definitions in RicorrenzeEvento, each linked to an event type in
 * TipiEvento. Listing joins the type table to add the type name, and creation stores dates as
 * yyyy-MM-dd text. Deletion is the only multi-step operation. Inside one transaction it removes
 * the recurrence's events from today onward, detaches the older ones so they remain as history,
 * and then deletes the recurrence row.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.Data;

public class RicorrenzaEventoRepository
{
    public IEnumerable<RicorrenzaEvento> Elenca()
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // This is an inner JOIN, so a recurrence whose TipoEventoId has no matching type row is
        // left out. Results come newest start date first.
        return conn.Query<RicorrenzaEvento>(
            "SELECT r.Id, r.RRule, r.TestoRicorrenza, r.DataInizio, r.DataFine, r.DurataGiorni, " +
            "r.TipoEventoId, t.Nome AS TipoEventoNome, r.Titolo, r.Descrizione, r.MinPartecipanti " +
            "FROM RicorrenzeEvento r JOIN TipiEvento t ON t.Id = r.TipoEventoId " +
            "ORDER BY r.DataInizio DESC");
    }

    public long Crea(RicorrenzaEvento r)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // Fixed-width yyyy-MM-dd text sorts and compares in date order. A null DataFine is stored
        // as NULL.
        return conn.QuerySingle<long>(
            "INSERT INTO RicorrenzeEvento(RRule, TestoRicorrenza, DataInizio, DataFine, " +
            "DurataGiorni, TipoEventoId, Titolo, Descrizione, MinPartecipanti) " +
            "VALUES(@RRule, @TestoRicorrenza, @DataInizio, @DataFine, @DurataGiorni, " +
            "@TipoEventoId, @Titolo, @Descrizione, @MinPartecipanti); " +
            "SELECT last_insert_rowid();",
            new
            {
                r.RRule,
                r.TestoRicorrenza,
                DataInizio = r.DataInizio.ToString("yyyy-MM-dd"),
                DataFine = r.DataFine?.ToString("yyyy-MM-dd"),
                r.DurataGiorni,
                r.TipoEventoId,
                r.Titolo,
                r.Descrizione,
                r.MinPartecipanti,
            });
    }

    public void Elimina(long id)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        using SqliteTransaction tx = conn.BeginTransaction();
        // 1) elimina gli eventi futuri (≥ oggi) della ricorrenza
        string oggi = DateTime.Today.ToString("yyyy-MM-dd");
        // The text comparison against today's yyyy-MM-dd string acts as a date comparison. These
        // rows must be deleted before the UPDATE below, because that UPDATE detaches every
        // remaining linked event, and only past events should be kept.
        conn.Execute("DELETE FROM Eventi WHERE RicorrenzaEventoId = @R AND DataInizio >= @Oggi",
            new { R = id, Oggi = oggi }, tx);
        // 2) stacca gli eventi passati (preserva lo storico)
        conn.Execute("UPDATE Eventi SET RicorrenzaEventoId = NULL WHERE RicorrenzaEventoId = @R",
            new { R = id }, tx);
        // 3) elimina la ricorrenza stessa
        conn.Execute("DELETE FROM RicorrenzeEvento WHERE Id = @R", new { R = id }, tx);
        // Changes take effect only if all three statements succeed. If an exception occurs before
        // Commit, disposing the transaction rolls it back.
        tx.Commit();
    }
}
