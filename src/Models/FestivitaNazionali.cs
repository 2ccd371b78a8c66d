/*
 * Decides whether a date is an Italian national holiday. Ten fixed days are matched by month and
 * day. Only when none matches is the date compared with the day after Easter, which Pasqua
 * computes with integer arithmetic for the date's year. Time of day is ignored.
 */
using System;

namespace ZalbeZo.Models;

/// <summary>
/// Festività nazionali italiane: quelle a data FISSA (sempre lo stesso giorno
/// ogni anno) più il Lunedì dell'Angelo, che è MOBILE (calcolato dalla Pasqua
/// gregoriana) - vedi <see cref="EFestivoNazionale"/>.
/// </summary>
public static class FestivitaNazionali
{
    /// <summary>
    /// Restituisce true se la data cade su una festività nazionale italiana.
    /// La funzione è pura: nessun accesso a rete o a database.
    /// </summary>
    public static bool EFestivoNazionale(DateTime data)
    {
        // Festivi a Data FISSA - confronto per (mese, giorno).
        return (data.Month,  data.Day) switch
        {
            (1, 1)  => true,  // Capodanno
            (1, 6)  => true,  // Epifania
            (4, 25) => true,  // Festa della Liberazione
            (5, 1)  => true,  // Festa del Lavoro
            (6, 2)  => true,  // Festa della Repubblica
            (8, 15) => true,  // Assunzione della Beata Vergine Maria (Ferragosto)
            (11, 1) => true,  // Ognissanti
            (12, 8) => true,  // Immacolata Concezione
            (12, 25)=> true,  // Natale
            (12, 26)=> true,  // Santo Stefano
            // Festivo MOBILE: Lunedì dell'Angelo.
            _ when data.Date == Pasqua(data.Year).AddDays(1) => true,  // Lunedì dell'Angelo
            _ => false
        };
    }

    /// <summary>
    /// Calcolo della data di Pasqua gregoriana - algoritmo di Meeus/Jones/Butcher.
    /// Restituisce il giorno (mattina, 00:00) della Pasqua dell'anno `anno`.
    /// </summary>
    private static DateTime Pasqua(int anno)
    {
        // All divisions here are integer divisions; the values only combine into a month and a day
        // at the end.
        int a = anno % 19;
        int b = anno / 100;          // secoli
        int c = anno % 100;
        int d = b / 4;
        int e = b % 4;
        int f = (b + 8) / 25;
        int g = (b - f + 1) / 3;
        // Trace for anno 2026: a = 12, b = 20, c = 26, d = 5, e = 0, f = 1, g = 6, giving h = 252
        // % 30 = 12.
        int h = (19 * a + b - d - g + 15) % 30;
        int i = c / 4;
        int k = c % 4;
        // For 2026: i = 6 and k = 2, so l = 30 % 7 = 2, and m below is 188 / 451 = 0.
        int l = (32 + 2 * e + 2 * i - h - k) % 7;
        int m = (a + 11 * h + 22 * l) / 451;
        // For 2026 the sum is 12 + 2 - 0 + 114 = 128, so n = 128 / 31 = 4 and p = 128 % 31 + 1 =
        // 5.
        int n = (h + l - 7 * m + 114) / 31;
        int p = (h + l - 7 * m + 114) % 31 + 1;
        // The result has time 00:00, which matches the data.Date comparison in EFestivoNazionale.
        return new DateTime(anno, n, p);  // n=mese, p=giorno
    }
}
