/*
 * Backs the dialog that creates or edits one protocol entry: the constructor copies an existing
 * entry into bindable properties, the view edits them and may call ScegliFile, and Salva
 * validates, stores any new attachment, writes through the repository and logs the action.
 * Computed properties (EEntrata, TestoAllegato, TitoloFinestra) have no storage of their own, so
 * the partial change hooks raise their notifications. Edit versus create is decided once, by
 * whether a positive id was copied in.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.ViewModels;

/// Stato e comportamento della finestra "Nuovo/Modifica protocollo".
public partial class DialogoProtocolloViewModel : ObservableObject
{
    /// <summary>
    /// Each dialog instance owns its own repository; Salva is its only user.
    /// </summary>
    private readonly ProtocolloRepository _repo = new();

    [ObservableProperty] private DateTime _data = DateTime.Today;
    [ObservableProperty] private bool _eUscita;
    [ObservableProperty] private string _oggetto = string.Empty;
    [ObservableProperty] private string _mittenteDestinatario = string.Empty;
    [ObservableProperty] private string? _riferimento;
    [ObservableProperty] private string? _messaggioErrore;

    // Allegato.
    private string? _nomeFileAllegatoEsistente;
    [ObservableProperty] private string? _percorsoFileNuovo;     // file scelto dall'utente
    [ObservableProperty] private string? _nomeOriginaleAllegato; // per la visualizzazione

    // Testo da mostrare nel box: il nome originale del file, oppure il
    // messaggio orientativo se non c'è nessun allegato.
    public string TestoAllegato =>
        string.IsNullOrEmpty(NomeOriginaleAllegato)
            ? "Nessun file selezionato"
            : NomeOriginaleAllegato;

    // Vero in modifica, falso in nuovo inserimento.
    private readonly long _id;
    /// <summary>
    /// Year and number are kept only for the window title and the log text; the update built in
    /// Salva carries the Id but not these two.
    /// </summary>
    private readonly int _anno;
    private readonly int _numero;
    public bool EModifica => _id > 0;

    public string TitoloFinestra => EModifica
        ? $"Modifica protocollo {_numero}/{_anno}"
        : "Nuovo protocollo";

    /// Opposto di EUscita, per il collegamento dei pulsanti di scelta.
    public bool EEntrata
    {
        // Reads and writes go through EUscita, so the two radio buttons can never both be checked.
        get => !EUscita;
        set => EUscita = !value;
    }

    /// <summary>
    /// EEntrata has no field of its own, so without this notification the "incoming" button would
    /// not refresh when EUscita changes.
    /// </summary>
    partial void OnEUscitaChanged(bool value) => OnPropertyChanged(nameof(EEntrata));

    /// <summary>
    /// TestoAllegato is derived, so it must be re-announced whenever the original name changes.
    /// </summary>
    partial void OnNomeOriginaleAllegatoChanged(string? value) => OnPropertyChanged(nameof(TestoAllegato));

    /// Il protocollo esistente da modificare, oppure null per un nuovo inserimento.
    public DialogoProtocolloViewModel(Protocollo? esistente = null)
    {
        // With null every field keeps its default and _id stays 0, which makes EModifica false.
        if (esistente != null)
        {
            _id = esistente.Id;
            _anno = esistente.Anno;
            _numero = esistente.Numero;
            Data = esistente.Data;
            EUscita = esistente.Tipo == TipoProtocollo.Uscita;
            Oggetto = esistente.Oggetto;
            MittenteDestinatario = esistente.MittenteDestinatario;
            Riferimento = esistente.Riferimento;
            // The stored file name is kept aside so an edit without a new file reuses it in Salva.
            _nomeFileAllegatoEsistente = esistente.NomeFileAllegato;
            NomeOriginaleAllegato = esistente.NomeOriginaleAllegato;
        }
    }

    /// L'utente ha scelto un file nella finestra di apertura: lo memorizza,
    /// pronto per essere salvato in Salva().
    public void ScegliFile(string percorso)
    {
        PercorsoFileNuovo = percorso;
        // Only the name is shown; for example "C:\doc\lettera.pdf" displays as "lettera.pdf",
        // while the full path stays in PercorsoFileNuovo.
        NomeOriginaleAllegato = Path.GetFileName(percorso);
    }

    /// Convalida e salva. Ritorna true se è andato tutto bene.
    public bool Salva()
    {
        // The previous error is cleared first, so a successful save leaves no stale message.
        MessaggioErrore = null;

        // Checks run in order and the first failure returns, before any attachment is stored or
        // anything is written.
        if (string.IsNullOrWhiteSpace(Oggetto))
        {
            MessaggioErrore = "L'oggetto e' obbligatorio";
            return false;
        }
        if (string.IsNullOrWhiteSpace(MittenteDestinatario))
        {
            MessaggioErrore = "Mittente/Destinatario e' obbligatorio";
            return false;
        }

        var utente = SessionService.UtenteCorrente;

        // Gestione dell'allegato. Se l'utente ne ha scelto uno nuovo, lo salva
        // tramite il servizio degli allegati. Altrimenti tiene quello esistente
        // (caso della modifica senza nuovo allegato).
        var nomeFileAllegatoFinale = _nomeFileAllegatoEsistente;
        // A newly chosen file always replaces the existing attachment; with none chosen, a new
        // entry gets null.
        if (!string.IsNullOrEmpty(PercorsoFileNuovo))
        {
            nomeFileAllegatoFinale = ProtocolloAllegatiService.Salva(PercorsoFileNuovo);
        }

        if (EModifica)
        {
            // Data.Date drops any time part, so only the calendar day is stored.
            var p = new Protocollo
            {
                Id = _id,
                Data = Data.Date,
                Tipo = EUscita ? TipoProtocollo.Uscita : TipoProtocollo.Entrata,
                Oggetto = Oggetto.Trim(),
                MittenteDestinatario = MittenteDestinatario.Trim(),
                Riferimento = string.IsNullOrWhiteSpace(Riferimento) ? null : Riferimento.Trim(),
                NomeFileAllegato = nomeFileAllegatoFinale,
                NomeOriginaleAllegato = NomeOriginaleAllegato
            };
            _repo.Aggiorna(p);
            // With no logged-in user the log gets a null id and the name "?".
            LogRepository.Registra(utente?.Id, utente?.Username ?? "?", TipoAzione.Modifica,
                $"Modificato protocollo {_numero}/{_anno} ({p.Oggetto})");
        }
        else
        {
            // Nuovo inserimento: prossimo numero dell'anno.
            var anno = Data.Date.Year;
            // Numbering follows the year of the entry's own date, not the current year, so a
            // back-dated entry takes the next number in its own year's sequence.
            var nuovoNumero = _repo.ProssimoNumero(anno);
            var p = new Protocollo
            {
                Numero = nuovoNumero,
                Data = Data.Date,
                Anno = anno,
                Tipo = EUscita ? TipoProtocollo.Uscita : TipoProtocollo.Entrata,
                Oggetto = Oggetto.Trim(),
                MittenteDestinatario = MittenteDestinatario.Trim(),
                Riferimento = string.IsNullOrWhiteSpace(Riferimento) ? null : Riferimento.Trim(),
                NomeFileAllegato = nomeFileAllegatoFinale,
                NomeOriginaleAllegato = NomeOriginaleAllegato
            };
            _repo.Crea(p);
            LogRepository.Registra(utente?.Id, utente?.Username ?? "?", TipoAzione.Inserimento,
                $"Creato protocollo {nuovoNumero}/{anno} ({p.TipoTesto}, {p.Oggetto})");
        }
        return true;
    }
}
