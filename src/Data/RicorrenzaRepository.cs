/*
 * Stores recurrence rules in the Ricorrenze table, each tied to one member through RadioamatoreId.
 * A rule holds an RRule string, a date range, and start and end times. Each method opens its own
 * connection. Dates are written as yyyy-MM-dd text, and a missing end date is written as NULL.
 */
using System.Collections.Generic;
using ZalbeZo.Models;
using ZalbeZo.Services;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ZalbeZo.Data;

public class RicorrenzaRepository
{
    private const string Colonne = "Id, RadioamatoreId, RRule, DataInizio, DataFine, Descrizione, OraInizio, OraFine";

    public IEnumerable<Ricorrenza> Elenca()
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // Ordering by the DataInizio text follows date order because the values are fixed-width
        // yyyy-MM-dd strings.
        return conn.Query<Ricorrenza>($"SELECT {Colonne} FROM Ricorrenze ORDER BY DataInizio");
    }

    public long Crea(Ricorrenza r)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        return conn.QuerySingle<long>(
            "INSERT INTO Ricorrenze(RadioamatoreId, RRule, DataInizio, DataFine, Descrizione, OraInizio, OraFine) " +
            "VALUES(@RadioamatoreId, @RRule, @DataInizio, @DataFine, @Descrizione, @OraInizio, @OraFine); " +
            "SELECT last_insert_rowid();",
            new
            {
                r.RadioamatoreId,
                r.RRule,
                DataInizio = r.DataInizio.ToString("yyyy-MM-dd"),
                DataFine = r.DataFine?.ToString("yyyy-MM-dd"),
                r.Descrizione,
                r.OraInizio,
                r.OraFine,
            });
    }

    public void Elimina(long id)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // Only the rule row with this Id is deleted; an unknown Id deletes nothing.
        conn.Execute("DELETE FROM Ricorrenze WHERE Id = @Id", new { Id = id });
    }
}
