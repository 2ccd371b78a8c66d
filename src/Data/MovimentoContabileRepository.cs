/*
 * Manages income and expense entries and each year's opening balance. Entries are filtered by the
 * year read from their yyyy-MM-dd Data text. The year list merges years that have entries with
 * years that only have an opening balance in AnniContabili.
 */
using System;
using System.Collections.Generic;
using Dapper;
using ZalbeZo.Models;
using ZalbeZo.Services;
namespace ZalbeZo.Data;
public class MovimentoContabileRepository
{
    public IEnumerable<MovimentoContabile> ElencaAnno(int anno)
    {
        using var c = DatabaseContext.ApriConnessione();
        // strftime extracts the year from the stored date; a year's entries come ordered by date,
        // then by id for entries on the same day.
        return c.Query<MovimentoContabile>(
            "SELECT Id, Data, Tipo, Importo, Categoria, Descrizione, CreatoIl FROM MovimentiContabili WHERE CAST(strftime('%Y', Data) AS INTEGER) = @Anno ORDER BY Data, Id",
            new { Anno = anno });
    }

    public IEnumerable<int> ElencaAnni()
    {
        using var c = DatabaseContext.ApriConnessione();
        // UNION removes duplicates, so a year with both entries and a balance appears once, newest
        // first.
        return c.Query<int>(
            @"SELECT CAST(strftime('%Y', Data) AS INTEGER) AS Anno FROM MovimentiContabili
              UNION SELECT Anno FROM AnniContabili ORDER BY Anno DESC");
    }

    public long Crea(MovimentoContabile m)
    {
        using var c = DatabaseContext.ApriConnessione();
        // Tipo is stored as its integer enum value, and CreatoIl is set here in UTC.
        return c.QuerySingle<long>(
            "INSERT INTO MovimentiContabili(Data, Tipo, Importo, Categoria, Descrizione, CreatoIl) VALUES(@Data, @Tipo, @Importo, @Categoria, @Descrizione, @CreatoIl); SELECT last_insert_rowid();",
            new
            {
                Data = m.Data.ToString("yyyy-MM-dd"),
                Tipo = (int)m.Tipo,
                m.Importo,
                m.Categoria,
                m.Descrizione,
                CreatoIl = DateTime.UtcNow.ToString("O")
            });
    }

    public void Aggiorna(MovimentoContabile m)
    {
        using var c = DatabaseContext.ApriConnessione();
        c.Execute(
            "UPDATE MovimentiContabili SET Data = @Data, Tipo = @Tipo, Importo = @Importo, Categoria = @Categoria, Descrizione = @Descrizione WHERE Id = @Id",
            new
            {
                Data = m.Data.ToString("yyyy-MM-dd"),
                Tipo = (int)m.Tipo,
                m.Importo,
                m.Categoria,
                m.Descrizione,
                m.Id
            });
    }

    public void Elimina(long id)
    {
        using var c = DatabaseContext.ApriConnessione();
        c.Execute("DELETE FROM MovimentiContabili WHERE Id = @Id", new { Id = id });
    }

    public decimal LeggiSaldoIniziale(int anno)
    {
        using var c = DatabaseContext.ApriConnessione();
        // A year with no row in AnniContabili reads as a balance of 0.
        return c.ExecuteScalar<decimal?>("SELECT SaldoIniziale FROM AnniContabili WHERE Anno = @Anno", new { Anno = anno }) ?? 0m;
    }

    public void ImpostaSaldoIniziale(int anno, decimal saldo)
    {
        using var c = DatabaseContext.ApriConnessione();
        // Upsert: inserts the year's balance or, if the year already exists, overwrites only
        // SaldoIniziale.
        c.Execute(
            "INSERT INTO AnniContabili(Anno, SaldoIniziale) VALUES(@Anno, @Saldo) ON CONFLICT(Anno) DO UPDATE SET SaldoIniziale = @Saldo",
            new { Anno = anno, Saldo = saldo });
    }
}
