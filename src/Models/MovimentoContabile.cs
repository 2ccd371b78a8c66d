/*
 * A single income or expense of the club, with display texts derived from its type and amount.
 */
using System.Globalization;

namespace ZalbeZo.Models;

/// <summary>Entrata o uscita di denaro.</summary>
public enum TipoMovimento
{
    Entrata = 0,
    Uscita  = 1
}

/// <summary>Voce di tenuta conti: un'entrata o un'uscita del circolo.</summary>
public class MovimentoContabile
{
    public long Id { get; set; }
    public DateTime Data { get; set; }
    public TipoMovimento Tipo { get; set; }
    /// <summary>
    /// ImportoTesto takes the sign from Tipo, not from Importo.
    /// </summary>
    public decimal Importo { get; set; }
    public string Categoria { get; set; } = string.Empty;
    public string? Descrizione { get; set; }
    public DateTime CreatoIl { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Any Tipo other than Uscita reads as "Entrata".
    /// </summary>
    public string TipoTesto =>
        Tipo == TipoMovimento.Uscita ? "Uscita" : "Entrata";

    /// <summary>
    /// Importo a segno per l'utente (<c>-60,00 €</c> per le uscite,
    /// <c>60,00 €</c> per le entrate).
    /// </summary>
    public string ImportoTesto
    {
        get
        {
            string segno = Tipo == TipoMovimento.Uscita ? "-" : "";
            // N2 with the Italian culture uses '.' for thousands and ',' for decimals, so an
            // Uscita of 1234.5 shows "-1.234,50 €".
            return $"{segno}{Importo.ToString("N2", Euro)} €";
        }
    }

    /// <summary>
    /// Looked up once when the type is initialised and reused by every ImportoTesto call.
    /// </summary>
    private static readonly CultureInfo Euro =
        CultureInfo.GetCultureInfo("it-IT");
}
