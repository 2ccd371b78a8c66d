/*
 * Turns the number of members available in an hour into a colour level. Valuta checks its arms top
 * to bottom: 3 or more gives Verde, exactly 2 gives Arancio, and everything else, including
 * negative counts, gives Rosso. Arancio matches only the exact value of MinimoAccettabile.
 */
namespace ZalbeZo.Models;

/// <summary>
/// Stato di copertura di un'ora.
/// Rosso è il livello di un'ora scoperta.
/// </summary>
public enum LivelloCopertura
{
    /// <summary>
    /// The numeric order follows coverage, so comparing levels as integers ranks a Verde hour above
    /// an Arancio one.
    /// </summary>
    Rosso  = 0,
    Arancio = 1,
    Verde  = 2
}

/// <summary>
/// Regola di copertura.
///
/// Minimo accettabile = 2. Sotto di lui l'ora è Rosso (scoperta);
/// esattamente 2 è Arancio (copertura minima); 3 o più è Verde.
/// </summary>
public static class RegolaCopertura
{
    /// <summary>Minimo radioamatori per considerare l'ora coperta.</summary>
    public const int MinimoAccettabile = 2;

    /// <summary>Obiettivo per la squadra.</summary>
    public const int ObiettivoSquadra = 3;

    /// <summary>Restituisce il livello di copertura per <c>n</c> radioamatori.</summary>
    /// <remarks>
    /// Verde = 3 o più (squadra piena o eccedenza).
    /// Arancio = esattamente 2 (minimo accettabile).
    /// Rosso = 0 o 1 (mancano radioamatori).
    /// </remarks>
    public static LivelloCopertura Valuta(int numeroRadioamatori) => numeroRadioamatori switch
    {
        >= ObiettivoSquadra => LivelloCopertura.Verde,
        MinimoAccettabile   => LivelloCopertura.Arancio,
        _                   => LivelloCopertura.Rosso
    };
}
