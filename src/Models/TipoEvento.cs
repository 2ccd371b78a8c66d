/*
 * An event category with the hex background colour for its rows; the default colour matches the
 * one Evento falls back to.
 */
namespace ZalbeZo.Models;

/// <summary>
/// Tipo di evento del calendario (Manifestazione, Raduno, Fiera, …),
/// con il colore di sfondo per la riga.
/// </summary>
public class TipoEvento
{
    public long Id { get; set; }
    public string Nome { get; set; } = string.Empty;
    /// <summary>Colore di sfondo in formato hex (es. "#DAECF8").</summary>
    public string Colore { get; set; } = "#DAECF8";
}
