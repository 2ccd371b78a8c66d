/*
 * Writes and reads the user action log through static methods. Writing never lets an exception
 * escape, and reads return entries newest first, either the latest N or one page at a time.
 */
using System;
using System.Collections.Generic;
using Dapper;
using ZalbeZo.Models;
using ZalbeZo.Services;
namespace ZalbeZo.Data;
public static class LogRepository
{
    public static void Registra(long? utenteId, string username, TipoAzione azione, string dettaglio)
    {
        try
        {
            using var c = DatabaseContext.ApriConnessione();
            // The action is stored as its integer enum value, and the timestamp as a UTC
            // round-trip string that sorts chronologically as text.
            c.Execute(
                "INSERT INTO LogAccessi(UtenteId, Username, Azione, Dettaglio, Timestamp) VALUES(@U, @N, @A, @D, @T)",
                new { U = utenteId, N = username, A = (int)azione, D = dettaglio, T = DateTime.UtcNow.ToString("O") });
        }
        catch { /* il logging non deve bloccare l'operazione principale */ }
    }

    public static IEnumerable<LogAccesso> UltimiN(int n = 100)
    {
        using var c = DatabaseContext.ApriConnessione();
        // n caps the number of rows returned, 100 by default.
        return c.Query<LogAccesso>(
            "SELECT Id, UtenteId, Username, Azione, Dettaglio, Timestamp FROM LogAccessi ORDER BY Timestamp DESC LIMIT @N",
            new { N = n });
    }

    public static IEnumerable<LogAccesso> Pagina(int numeroPagina, int dimensionePagina)
    {
        using var c = DatabaseContext.ApriConnessione();
        // numeroPagina is zero-based: page 0 with size 50 skips nothing, and page 2 skips 100
        // entries.
        return c.Query<LogAccesso>(
            "SELECT Id, UtenteId, Username, Azione, Dettaglio, Timestamp FROM LogAccessi ORDER BY Timestamp DESC LIMIT @N OFFSET @O",
            new { N = dimensionePagina, O = numeroPagina * dimensionePagina });
    }

    public static int ContaTotale()
    {
        using var c = DatabaseContext.ApriConnessione();
        return c.ExecuteScalar<int>("SELECT COUNT(*) FROM LogAccessi");
    }
}
