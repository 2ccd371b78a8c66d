/*
 * Holds the logged-in user for the whole process in one static property; Imposta replaces any
 * previous user and Termina clears it.
 */
using ZalbeZo.Models;

namespace ZalbeZo.Services;

/// <summary>Utente loggato per la sessione corrente (in memoria).</summary>
public static class SessionService
{
    public static Utente? UtenteCorrente { get; private set; }

    public static bool IsAutenticato => UtenteCorrente is not null;
    /// <summary>
    /// With nobody logged in the null-conditional yields null, which is not Admin, so IsAdmin is
    /// false.
    /// </summary>
    public static bool IsAdmin       => UtenteCorrente?.Ruolo == Ruolo.Admin;

    public static void Imposta(Utente utente) => UtenteCorrente = utente;
    public static void Termina()              => UtenteCorrente = null;
}
