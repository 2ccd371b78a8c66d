/*
 * Stores members' availability slots, converting every local time from the caller into a UTC
 * round-trip string before it reaches the database. Reads select a half-open UTC window by month,
 * by local day, or by member and range. Writes insert or delete one slot, matching its string
 * exactly, so every method depends on the same conversion and format.
 */
using System;
using System.Collections.Generic;
using Dapper;
using ZalbeZo.Models;
using ZalbeZo.Services;
namespace ZalbeZo.Data;
public class DisponibilitaRepository
{
    public IEnumerable<Disponibilita> PerMese(int anno, int mese)
    {
        // The month window starts at local midnight on the first day and ends at local midnight on
        // the first day of the next month, both converted to UTC; the start is inclusive and the
        // end exclusive.
        var primo = new DateTime(anno, mese, 1, 0, 0, 0, DateTimeKind.Local);
        var inizio = primo.ToUniversalTime();
        var fine = primo.AddMonths(1).ToUniversalTime();
        using var c = DatabaseContext.ApriConnessione();
        // UTC "O" strings have a fixed width and end in Z, so the text comparisons in SQL follow
        // chronological order; Dapper buffers the rows by default before the connection is
        // disposed.
        return c.Query<Disponibilita>(
            "SELECT Id, RadioamatoreId, InizioSlot, RicorrenzaId FROM Disponibilita WHERE InizioSlot >= @Inizio AND InizioSlot < @Fine",
            new { Inizio = inizio.ToString("O"), Fine = fine.ToString("O") });
    }
    /// <summary>Slot esistenti (come DateTime UTC) che cadono nel giorno locale specifico.</summary>
    public IEnumerable<Disponibilita> PerGiorno(DateTime giorno)
    {
        // Example: in a zone at UTC+1, local 10 March spans from 9 March 23:00Z up to, but not
        // including, 10 March 23:00Z.
        var inizioUtc = DateTime.SpecifyKind(giorno.Date, DateTimeKind.Local).ToUniversalTime();
        var fineUtc = DateTime.SpecifyKind(giorno.Date.AddDays(1), DateTimeKind.Local).ToUniversalTime();
        using var c = DatabaseContext.ApriConnessione();
        return c.Query<Disponibilita>(
            "SELECT Id, RadioamatoreId, InizioSlot, RicorrenzaId FROM Disponibilita WHERE InizioSlot >= @Inizio AND InizioSlot < @Fine",
            new { Inizio = inizioUtc.ToString("O"), Fine = fineUtc.ToString("O") });
    }
    public IEnumerable<Disponibilita> PerRadioamatore(long radioamatoreId, DateTime dalLocale, DateTime alLocale)
    {
        var dalUtc = DateTime.SpecifyKind(dalLocale, DateTimeKind.Local).ToUniversalTime();
        var alUtc = DateTime.SpecifyKind(alLocale, DateTimeKind.Local).ToUniversalTime();
        using var c = DatabaseContext.ApriConnessione();
        return c.Query<Disponibilita>(
            "SELECT Id, RadioamatoreId, InizioSlot, RicorrenzaId FROM Disponibilita WHERE RadioamatoreId = @V AND InizioSlot >= @Dal AND InizioSlot < @Al ORDER BY InizioSlot",
            new { V = radioamatoreId, Dal = dalUtc.ToString("O"), Al = alUtc.ToString("O") });
    }
    public void Aggiungi(long radioamatoreId, DateTime slotInizioLocale)
    {
        var utc = DateTime.SpecifyKind(slotInizioLocale, DateTimeKind.Local).ToUniversalTime();
        using var c = DatabaseContext.ApriConnessione();
        // If the table rejects the row as a duplicate or for another constraint, it is skipped
        // without error instead of throwing.
        c.Execute(
            "INSERT OR IGNORE INTO Disponibilita(RadioamatoreId, InizioSlot) VALUES(@V, @I)",
            new { V = radioamatoreId, I = utc.ToString("O") });
    }
    public void Rimuovi(long radioamatoreId, DateTime slotInizioLocale)
    {
        // Converted exactly as in Aggiungi because the delete matches the stored string by
        // equality; a slot that is not found deletes nothing.
        var utc = DateTime.SpecifyKind(slotInizioLocale, DateTimeKind.Local).ToUniversalTime();
        using var c = DatabaseContext.ApriConnessione();
        c.Execute(
            "DELETE FROM Disponibilita WHERE RadioamatoreId = @V AND InizioSlot = @I",
            new { V = radioamatoreId, I = utc.ToString("O") });
    }
}
