/*
 * Keeps the catalogue of event types in TipiEvento, each a name and a colour. Names are trimmed on
 * create and update and listed in case-insensitive order. The colour string is stored exactly as
 * given.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.Data;

public class TipoEventoRepository
{
    public IEnumerable<TipoEvento> Elenca()
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        return conn.Query<TipoEvento>("SELECT Id, Nome, Colore FROM TipiEvento ORDER BY Nome COLLATE NOCASE");
    }

    public long Crea(string nome, string colore)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // Leading and trailing spaces are dropped from the name, so " Contest " is saved as
        // "Contest". The new Id comes from last_insert_rowid() in the same command.
        return conn.QuerySingle<long>(
            "INSERT INTO TipiEvento(Nome, Colore) VALUES(@Nome, @Colore); SELECT last_insert_rowid();",
            new { Nome = nome.Trim(), Colore = colore });
    }

    public void Aggiorna(long id, string nome, string colore)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        conn.Execute("UPDATE TipiEvento SET Nome = @Nome, Colore = @Colore WHERE Id = @Id",
            new { Nome = nome.Trim(), Colore = colore, Id = id });
    }

    public void Elimina(long id)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        conn.Execute("DELETE FROM TipiEvento WHERE Id = @Id", new { Id = id });
    }
}
