/*
 * Template for a recurring club event: an RRULE with a start and an optional end date, plus the
 * title, type, minimum participants and length in days that describe each event. TestoRicorrenza
 * is stored apart from RRule, and this class does not derive one from the other, so both must be
 * set together. A DurataGiorni of 1 means a single-day event.
 */
using System;

namespace ZalbeZo.Models;

/// <summary>
/// Regola di ricorrenza di un EVENTO DEL CIRCOLO (manifestazione,
/// raduno, fiera, esercitazione), espressa come RRULE ed espansa in
/// eventi concreti. Distinta dalla <see cref="Ricorrenza"/> di
/// disponibilità dei radioamatori.
/// </summary>
public class RicorrenzaEvento
{
    public long Id { get; set; }

    /// <summary>Data del primo evento.</summary>
    public DateTime DataInizio { get; set; }

    /// <summary>Fine temporale della ricorrenza (NULL = senza limite).</summary>
    public DateTime? DataFine { get; set; }

    /// <summary>Regola RRULE della ricorrenza.</summary>
    public string RRule { get; set; } = string.Empty;

    /// <summary>Descrizione libera dell'evento.</summary>
    public string? Descrizione { get; set; }

    /// <summary>Testo umano della ricorrenza, es. "Ogni mese dal 06/06/2026".</summary>
    public string TestoRicorrenza { get; set; } = string.Empty;

    /// <summary>Durata di ciascun evento in GIORNI CONSECUTIVI; default 1 =
    /// evento di una sola giornata.</summary>
    public int DurataGiorni { get; set; } = 1;

    /// <summary>Tipo dell'evento.</summary>
    public long TipoEventoId { get; set; }

    /// <summary>Numero minimo di partecipanti.</summary>
    public int MinPartecipanti { get; set; }

    /// <summary>Titolo dell'evento.</summary>
    public string Titolo { get; set; } = string.Empty;

    /// <summary>Denormalizzato per la UI.</summary>
    public string TipoEventoNome { get; set; } = string.Empty;
}
