/*
 * Reads and writes internal document records, opening one short-lived connection per call.
 * Creation stamps its own UTC creation time and returns the new row id; updates leave the creator
 * and the creation time untouched.
 */
using System;
using System.Collections.Generic;
using Dapper;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.Data;

public class DocumentoInternoRepository
{
    public IEnumerable<DocumentoInterno> Elenca()
    {
        using var c = DatabaseContext.ApriConnessione();
        // Newest first; CreatoIl sorts correctly as text because it is always written as a UTC
        // round-trip string.
        return c.Query<DocumentoInterno>(
            "SELECT Id, NomeVisualizzato, NomeFileSalvato, Estensione, Categoria, Note, CreatoDa, CreatoIl, DataPubblicazione FROM DocumentiInterni ORDER BY CreatoIl DESC");
    }

    public long Crea(DocumentoInterno d)
    {
        using var c = DatabaseContext.ApriConnessione();
        // last_insert_rowid is read in the same command on the same connection, so it returns this
        // insert's id; any CreatoIl already on d is ignored.
        return c.QuerySingle<long>(
            "INSERT INTO DocumentiInterni(NomeVisualizzato, NomeFileSalvato, Estensione, Categoria, Note, CreatoDa, CreatoIl, DataPubblicazione) VALUES(@NomeVisualizzato, @NomeFileSalvato, @Estensione, @Categoria, @Note, @CreatoDa, @CreatoIl, @DataPubblicazione); SELECT last_insert_rowid();",
            new { d.NomeVisualizzato, d.NomeFileSalvato, d.Estensione, d.Categoria, d.Note, d.CreatoDa, CreatoIl = DateTime.UtcNow.ToString("O"), DataPubblicazione = d.DataPubblicazione?.ToString("O") });
    }

    public void Aggiorna(DocumentoInterno d)
    {
        using var c = DatabaseContext.ApriConnessione();
        // A null DataPubblicazione is written as NULL, which clears any earlier date.
        c.Execute(
            "UPDATE DocumentiInterni SET NomeVisualizzato = @NomeVisualizzato, NomeFileSalvato = @NomeFileSalvato, Estensione = @Estensione, Categoria = @Categoria, Note = @Note, DataPubblicazione = @DataPubblicazione WHERE Id = @Id",
            new { d.NomeVisualizzato, d.NomeFileSalvato, d.Estensione, d.Categoria, d.Note, d.Id, DataPubblicazione = d.DataPubblicazione?.ToString("O") });
    }

    public void Elimina(long id)
    {
        using var c = DatabaseContext.ApriConnessione();
        c.Execute("DELETE FROM DocumentiInterni WHERE Id = @Id", new { Id = id });
    }
}
