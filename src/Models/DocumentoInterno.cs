/*
 * Metadata for an internal document: the name shown to users, the stored file name, extension and
 * free category, plus who inserted it and when. CreatoIl holds the UTC time of construction until
 * another value is assigned.
 */
namespace ZalbeZo.Models;

/// <summary>Documento interno dell'associazione.</summary>
public class DocumentoInterno
{
    public long Id { get; set; }

    /// <summary>Nome "umano" del documento, libero a piacere dell'utente
    /// (es. "Verbale direttivo trimestrale 2026-05"). NON è il nome
    /// fisico del file su disco.</summary>
    public string NomeVisualizzato { get; set; } = string.Empty;

    /// <summary>Nome fisico del file salvato su disco.</summary>
    public string NomeFileSalvato { get; set; } = string.Empty;

    /// <summary>Estensione del file.</summary>
    public string Estensione { get; set; } = string.Empty;

    /// <summary>Categoria libera testuale.</summary>
    public string Categoria { get; set; } = string.Empty;

    /// <summary>
    /// Optional free text that is null when absent, unlike the text fields above, which default to
    /// empty strings.
    /// </summary>
    public string? Note { get; set; }

    /// <summary>Data manuale di pubblicazione.</summary>
    public DateTime? DataPubblicazione { get; set; }

    /// <summary>Username di chi ha inserito la riga.</summary>
    public string CreatoDa { get; set; } = string.Empty;

    /// <summary>Timestamp di inserimento (UTC).</summary>
    public DateTime CreatoIl { get; set; } = DateTime.UtcNow;
}
