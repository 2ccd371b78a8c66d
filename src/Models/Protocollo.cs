/*
 * One entry of the incoming or outgoing mail register, numbered within a yearly series. An
 * attached file can be recorded under its stored name and its original name. HaAllegato looks only
 * at NomeFileAllegato, so an original name without a stored file name counts as no attachment.
 */
namespace ZalbeZo.Models;

/// <summary>
/// Tipo di registrazione di protocollo: entrata o uscita.
/// </summary>
public enum TipoProtocollo
{
    /// <summary>
    /// Explicit values fix each member's integer; TipoTesto reads anything other than Uscita as
    /// "Entrata".
    /// </summary>
    Entrata = 0,
    Uscita  = 1,
}

/// <summary>
/// Riga di protocollo. L'eventuale allegato si collega per
/// <see cref="NomeFileAllegato"/>.
/// </summary>
public class Protocollo
{
    /// <summary>
    /// Storage key, separate from the Numero/Anno pair shown to users.
    /// </summary>
    public long Id { get; set; }

    /// <summary>Numero di protocollo (1, 2, 3, …).</summary>
    public int Numero { get; set; }

    /// <summary>Anno della serie (es. 2026).</summary>
    public int Anno { get; set; }

    /// <summary>Data del protocollo.</summary>
    public DateTime Data { get; set; }

    /// <summary>Entrata o Uscita.</summary>
    public TipoProtocollo Tipo { get; set; }

    public string MittenteDestinatario { get; set; } = string.Empty;

    /// <summary>Oggetto del documento.</summary>
    public string Oggetto { get; set; } = string.Empty;

    /// <summary>Riferimento libero esterno (es. "Protocollo1177_2025").
    /// È un riferimento alfanumerico distinto dal <see cref="Numero"/>.</summary>
    public string? Riferimento { get; set; }

    /// <summary>Nome del file allegato salvato.</summary>
    public string? NomeFileAllegato { get; set; }

    /// <summary>Nome originale dell'allegato (es. "Nota_25-07-2025.pdf").</summary>
    public string? NomeOriginaleAllegato { get; set; }

    /// <summary>
    /// Holds the UTC time of construction until another value is assigned.
    /// </summary>
    public DateTime CreatoIl { get; set; } = DateTime.UtcNow;

    // ---------------- Derivati per la UI ----------------

    public string TipoTesto => Tipo == TipoProtocollo.Uscita ? "Uscita" : "Entrata";

    /// <summary>Testo numerico per la colonna dedicata: <c>6/2026</c>.</summary>
    public string NumeroTesto => $"{Numero}/{Anno}";

    /// <summary>Vero quando al protocollo è collegato un file allegato.</summary>
    public bool HaAllegato => !string.IsNullOrEmpty(NomeFileAllegato);
}
