/*
 * Keeps the yearly numbered register of incoming and outgoing letters. Numbers restart each year:
 * ProssimoNumero proposes one above the highest number in the given year, and Crea stores whatever
 * Numero and Anno the record carries. After that, Aggiorna never changes the number or the year.
 */
using System;
using System.Collections.Generic;
using Dapper;
using ZalbeZo.Models;
using ZalbeZo.Services;
namespace ZalbeZo.Data;
public class ProtocolloRepository
{
    public IEnumerable<Protocollo> ElencaAnno(int anno)
    {
        using var c = DatabaseContext.ApriConnessione();
        return c.Query<Protocollo>(
            "SELECT Id, Numero, Anno, Data, Tipo, Oggetto, MittenteDestinatario, Riferimento, CreatoIl, NomeFileAllegato, NomeOriginaleAllegato FROM Protocollo WHERE Anno = @Anno ORDER BY Numero",
            new { Anno = anno });
    }

    public IEnumerable<int> ElencaAnni()
    {
        using var c = DatabaseContext.ApriConnessione();
        // The current year is always added, so it appears in the list even before its first entry;
        // UNION drops the extra copy when the year is already present.
        return c.Query<int>("SELECT DISTINCT Anno FROM Protocollo UNION SELECT @Corrente ORDER BY Anno DESC", new { Corrente = DateTime.Today.Year });
    }

    public int ProssimoNumero(int anno)
    {
        using var c = DatabaseContext.ApriConnessione();
        // MAX returns NULL for a year with no entries, which gives 1; with numbers 1, 2 and 5
        // present, the next is 6.
        var max = c.ExecuteScalar<int?>("SELECT MAX(Numero) FROM Protocollo WHERE Anno = @Anno", new { Anno = anno });
        return (max ?? 0) + 1;
    }

    public long Crea(Protocollo p)
    {
        using var c = DatabaseContext.ApriConnessione();
        // Data keeps only the date part, and CreatoIl is set here in UTC.
        return c.QuerySingle<long>(
            "INSERT INTO Protocollo(Numero, Anno, Data, Tipo, Oggetto, MittenteDestinatario, Riferimento, CreatoIl, NomeFileAllegato, NomeOriginaleAllegato) VALUES(@Numero, @Anno, @Data, @Tipo, @Oggetto, @MittenteDestinatario, @Riferimento, @CreatoIl, @NomeFileAllegato, @NomeOriginaleAllegato); SELECT last_insert_rowid();",
            new
            {
                p.Numero,
                p.Anno,
                Data = p.Data.ToString("yyyy-MM-dd"),
                Tipo = (int)p.Tipo,
                p.Oggetto,
                p.MittenteDestinatario,
                p.Riferimento,
                CreatoIl = DateTime.UtcNow.ToString("O"),
                p.NomeFileAllegato,
                p.NomeOriginaleAllegato
            });
    }

    public void Aggiorna(Protocollo p)
    {
        using var c = DatabaseContext.ApriConnessione();
        // Numero and Anno are left out of the update, so a letter keeps its place in the register;
        // the attachment name fields are always overwritten, nulls included.
        c.Execute(
            "UPDATE Protocollo SET Data = @Data, Tipo = @Tipo, Oggetto = @Oggetto, MittenteDestinatario = @MittenteDestinatario, Riferimento = @Riferimento, NomeFileAllegato = @NomeFileAllegato, NomeOriginaleAllegato = @NomeOriginaleAllegato WHERE Id = @Id",
            new
            {
                Data = p.Data.ToString("yyyy-MM-dd"),
                Tipo = (int)p.Tipo,
                p.Oggetto,
                p.MittenteDestinatario,
                p.Riferimento,
                p.NomeFileAllegato,
                p.NomeOriginaleAllegato,
                p.Id
            });
    }

    public void Elimina(long id)
    {
        using var c = DatabaseContext.ApriConnessione();
        c.Execute("DELETE FROM Protocollo WHERE Id = @Id", new { Id = id });
    }
}
