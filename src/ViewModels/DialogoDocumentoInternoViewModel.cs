/*
 * Holds the fields of the add/edit document dialog, and its two constructors choose the mode:
 * creation starts from a file path, while editing copies an existing document's values and sets
 * EModifica. The edit constructor never assigns PercorsoFile; only the creation constructor and
 * CambiaFile do. Before closing, the dialog calls Valida, which checks the name first, then the
 * category.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>
/// Dati mostrati nel dialog "Aggiungi/modifica documento interno" (NC-044).
/// L'utente puo' creare un documento con un file selezionato dalla cartella
/// `Documenti interni/` o modificarne uno esistente (rinominandolo, aggiornando
/// note e data di pubblicazione — non sostituisce il file fisico).
/// </summary>
public partial class DialogoDocumentoInternoViewModel : ObservableObject
{
    /// <summary>Path completo del file (scelto per creazione).</summary>
    public string PercorsoFile { get; private set; }

    /// <summary>Nome originale del file su disco (read-only per la modifica). Mostrato per informazione all'utente.</summary>
    [ObservableProperty]
    private string? _nomeFileOriginale;

    /// <summary>Titolo/nome mostrato nella bacheca. Per default il nome del file senza estensione.</summary>
    [ObservableProperty]
    private string? _nomeVisualizzato;

    /// <summary>Categoria libera (Manifestazione, Comunicazione, Tabella, ...).</summary>
    [ObservableProperty]
    private string _categoria = string.Empty;

    /// <summary>Note opzionali mostrate sotto la card.</summary>
    [ObservableProperty]
    private string? _note;

    /// <summary>Data di pubblicazione del documento (può essere precedente al rilevamento del file).</summary>
    [ObservableProperty]
    private DateTime? _dataPubblicazione;

    /// <summary>Messaggio di errore di validazione (mostrato all'utente prima di chiudere il dialog).</summary>
    [ObservableProperty]
    private string? _messaggioErrore;

    /// <summary>Flag: true quando si modifica un documento preesistente, false quando se ne crea uno nuovo.</summary>
    public bool EModifica { get; }

    /// <summary>Categorie suggerite per l'autocomplete.</summary>
    public static IReadOnlyList<string> CategorieSuggerite { get; } =
        ["Manifestazione", "Comunicazione", "Tabella", "Reminder", "Altro"];

    /// <summary>Costruttore per CREAZIONE di un nuovo documento partendo dal path di un file copiato in Documenti interni/.</summary>
    public DialogoDocumentoInternoViewModel(string percorsoFile)
    {
        PercorsoFile = percorsoFile;
        // For example, a path ending in "Bando.pdf" gives "Bando.pdf" here and "Bando" as the
        // default title below.
        NomeFileOriginale = System.IO.Path.GetFileName(percorsoFile);
        NomeVisualizzato = System.IO.Path.GetFileNameWithoutExtension(percorsoFile);
    }

    /// <summary>Costruttore per MODIFICA di un documento esistente (non cambia il path del file fisico).</summary>
    public DialogoDocumentoInternoViewModel(Models.DocumentoInterno esistente)
    {
        EModifica = true;
        // This is display text only: a stored name "Bando" with extension ".pdf" shows as
        // "Bando.pdf (invariato)".
        NomeFileOriginale = esistente.NomeVisualizzato + esistente.Estensione + " (invariato)";
        NomeVisualizzato = esistente.NomeVisualizzato;
        Categoria = esistente.Categoria;
        Note = esistente.Note;
        DataPubblicazione = esistente.DataPubblicazione;
    }

    /// <summary>NC-116: cambia il file sorgente (quando l'utente sceglie un file diverso via OpenFileDialog).</summary>
    public void CambiaFile(string nuovoPercorso)
    {
        // NomeVisualizzato is left alone here, so a title the user has already typed survives the
        // file change.
        PercorsoFile = nuovoPercorso;
        NomeFileOriginale = System.IO.Path.GetFileName(nuovoPercorso);
    }

    /// <summary>Valida i campi prima della chiusura del dialog. Ritorna false se c'e' un errore (messaggio in MessaggioErrore).</summary>
    public bool Valida()
    {
        // Clearing first means a passing check leaves no stale message from an earlier attempt.
        MessaggioErrore = null;
        // A blank or whitespace-only name fails here, so at most one error shows at a time.
        if (string.IsNullOrWhiteSpace(NomeVisualizzato))
        {
            MessaggioErrore = "Il nome e' obbligatorio";
            return false;
        }
        // Categoria starts empty in creation mode, so a new document fails here until a category
        // is entered. Any non-blank text passes, not only the suggested ones.
        if (string.IsNullOrWhiteSpace(Categoria))
        {
            MessaggioErrore = "La categoria e' obbligatoria (es. \"Manifestazione\", \"Comunicazione\")";
            return false;
        }
        return true;
    }
}
