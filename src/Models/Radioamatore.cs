/*
 * A member of the association with contact data, how quickly they can be available and two
 * messaging consents. Derived properties combine the consents with the e-mail to decide whether
 * the member can be mailed, and build display texts. NomeCompleto puts Cognome first and trims, so
 * a missing first name leaves no trailing space.
 */
namespace ZalbeZo.Models;

/// <summary>
/// Radioamatore aderente.
///
/// Consenso: è la somma logica dei due flag dettagliati —
///   <see cref="ConsensoWhatsAppPersonale"/>: date proprie;
///   <see cref="ConsensoWhatsAppColleghi"/>: anche per altri colleghi.
/// </summary>
public class Radioamatore
{
    public long Id { get; set; }
    public string Nome { get; set; } = string.Empty;
    public string Cognome { get; set; } = string.Empty;
    public string Telefono { get; set; } = string.Empty;

    public string? Email { get; set; }
    public string? Nominativo { get; set; }
    public string? Note { get; set; }

    public TipoDisponibilita Disponibilita { get; set; }

    /// <summary>Consenso «invio le mie date personali».</summary>
    public bool ConsensoWhatsAppPersonale { get; set; }

    /// <summary>Consenso «invio anche per altri colleghi radioamatori».</summary>
    public bool ConsensoWhatsAppColleghi { get; set; }

    /// <summary>
    /// UTC time of construction until another value is assigned; ModificatoIl stays null until set.
    /// </summary>
    public DateTime CreatoIl { get; set; } = DateTime.UtcNow;

    /// <summary>Ultima modifica al radioamatore (UTC); <c>NULL</c> finché
    /// non viene modificato.</summary>
    public DateTime? ModificatoIl { get; set; }

    /// <summary>
    /// True when at least one of the two flags is set. PuoRicevereEmail also requires a non-blank
    /// Email.
    /// </summary>
    public bool ConsensoWhatsApp => ConsensoWhatsAppPersonale
                                 || ConsensoWhatsAppColleghi;

    /// <summary>True se l'email è valorizzata.</summary>
    public bool HaEmail => !string.IsNullOrWhiteSpace(Email);

    /// <summary>True se c'è il consenso e l'email è valorizzata.</summary>
    public bool PuoRicevereEmail => ConsensoWhatsApp && HaEmail;

    // ---------------- Derivati per la UI ----------------

    public string NomeCompleto => (Cognome + " " + Nome).Trim();
    /// <summary>
    /// Uses the short label, e.g. Min30 shows "30 minuti".
    /// </summary>
    public string DisponibilitaTesto => Disponibilita.TestoBreve();

    /// <summary>Iniziali in MAIUSCOLO (es. "RM" per Rossi Mario).</summary>
    public string Iniziali
    {
        get
        {
            // Takes the first character only, and an empty part contributes nothing. Example:
            // Cognome "verdi" and Nome "luca" give "VL"; Cognome "verdi" alone gives "V".
            string inizialeCognome = string.IsNullOrEmpty(Cognome) ? "" : Cognome[..1];
            string inizialeNome    = string.IsNullOrEmpty(Nome)    ? "" : Nome[..1];
            return (inizialeCognome + inizialeNome).ToUpperInvariant();
        }
    }
}
