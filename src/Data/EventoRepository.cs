/*
 * Keeps club events and their participant lists. Elenca joins each event with its type and a
 * participant count. Crea and Aggiorna store dates as yyyy-MM-dd text, and EsisteOccorrenza
 * compares against that same format so a recurring occurrence can be detected before it is created
 * twice. Participants are replaced as a whole set inside one transaction.
 */
using System;
using System.Collections.Generic;
using Dapper;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.Data;

public class EventoRepository
{
    public IEnumerable<Evento> Elenca()
    {
        using var c = DatabaseContext.ApriConnessione();
        // The inner join drops events whose type row is missing; the left join keeps events with
        // no participants, and COUNT(p.Id) gives them 0.
        return c.Query<Evento>(
            @"SELECT e.Id, e.TipoEventoId, t.Nome AS TipoEventoNome, t.Colore AS TipoEventoColore,
                     e.Titolo, e.Descrizione, e.DataInizio, e.DataFine, e.MinPartecipanti, e.CreatoIl,
                     e.RicorrenzaEventoId, e.Luogo, COUNT(p.Id) AS NumPartecipanti
              FROM Eventi e
              JOIN TipiEvento t ON t.Id = e.TipoEventoId
              LEFT JOIN EventoPartecipanti p ON p.EventoId = e.Id
              GROUP BY e.Id
              ORDER BY e.DataInizio DESC");
    }

    public long Crea(Evento e)
    {
        using var c = DatabaseContext.ApriConnessione();
        // Only the date part of DataInizio and DataFine is kept; CreatoIl is set here to the
        // current UTC time, and the new id comes from last_insert_rowid on the same connection.
        return c.QuerySingle<long>(
            "INSERT INTO Eventi(TipoEventoId, Titolo, Descrizione, DataInizio, DataFine, MinPartecipanti, CreatoIl, RicorrenzaEventoId, Luogo) VALUES(@TipoEventoId, @Titolo, @Descrizione, @DataInizio, @DataFine, @MinPartecipanti, @CreatoIl, @RicorrenzaEventoId, @Luogo); SELECT last_insert_rowid();",
            new
            {
                e.TipoEventoId,
                e.Titolo,
                e.Descrizione,
                DataInizio = e.DataInizio.ToString("yyyy-MM-dd"),
                DataFine = e.DataFine.ToString("yyyy-MM-dd"),
                e.MinPartecipanti,
                CreatoIl = DateTime.UtcNow.ToString("O"),
                e.RicorrenzaEventoId,
                e.Luogo
            });
    }

    /// <summary>True se esiste già un'occorrenza con la stessa regola ricorrente e data di inizio.</summary>
    public bool EsisteOccorrenza(long ricorrenzaEventoId, DateTime dataInizio)
    {
        using var c = DatabaseContext.ApriConnessione();
        // The date is formatted exactly as Crea stores it, so an occurrence starting on 5 May
        // matches its stored yyyy-05-05 text, whatever time dataInizio carries; a count of zero
        // gives false.
        var n = c.ExecuteScalar<int>(
            "SELECT COUNT(*) FROM Eventi WHERE RicorrenzaEventoId = @R AND DataInizio = @D",
            new { R = ricorrenzaEventoId, D = dataInizio.Date.ToString("yyyy-MM-dd") });
        return n > 0;
    }

    public void Aggiorna(Evento e)
    {
        using var c = DatabaseContext.ApriConnessione();
        // RicorrenzaEventoId and CreatoIl are not updated, so an edited event keeps its link to
        // the recurrence rule.
        c.Execute(
            "UPDATE Eventi SET TipoEventoId = @TipoEventoId, Titolo = @Titolo, Descrizione = @Descrizione, DataInizio = @DataInizio, DataFine = @DataFine, MinPartecipanti = @MinPartecipanti, Luogo = @Luogo WHERE Id = @Id",
            new
            {
                e.TipoEventoId,
                e.Titolo,
                e.Descrizione,
                DataInizio = e.DataInizio.ToString("yyyy-MM-dd"),
                DataFine = e.DataFine.ToString("yyyy-MM-dd"),
                e.MinPartecipanti,
                e.Luogo,
                e.Id
            });
    }

    public void Elimina(long id)
    {
        using var c = DatabaseContext.ApriConnessione();
        c.Execute("DELETE FROM Eventi WHERE Id = @Id", new { Id = id });
    }

    public IEnumerable<Radioamatore> PartecipantiDi(long eventoId)
    {
        using var c = DatabaseContext.ApriConnessione();
        // Sorted by surname, then by name, both ignoring case.
        return c.Query<Radioamatore>(
            @"SELECT r.Id, r.Nome, r.Cognome, r.Telefono, r.Email, r.Note, r.Nominativo, r.Disponibilita,
                     r.ConsensoWhatsAppPersonale, r.ConsensoWhatsAppColleghi, r.CreatoIl, r.ModificatoIl
              FROM Radioamatori r
              JOIN EventoPartecipanti p ON p.RadioamatoreId = r.Id
              WHERE p.EventoId = @E
              ORDER BY r.Cognome COLLATE NOCASE, r.Nome COLLATE NOCASE",
            new { E = eventoId });
    }

    public void ImpostaPartecipanti(long eventoId, IReadOnlyList<long> radioamatoreIds)
    {
        using var c = DatabaseContext.ApriConnessione();
        // The delete and the inserts share one transaction, so a failure before Commit rolls back
        // and leaves the previous list intact.
        using var tx = c.BeginTransaction();
        // Passing an empty list leaves the event with no participants.
        c.Execute("DELETE FROM EventoPartecipanti WHERE EventoId = @E", new { E = eventoId }, tx);
        foreach (var rid in radioamatoreIds)
            c.Execute("INSERT INTO EventoPartecipanti(EventoId, RadioamatoreId) VALUES(@E, @R)", new { E = eventoId, R = rid }, tx);
        tx.Commit();
    }
}
