/*
 * Backs the dialog for entering or editing a manual income or expense entry. The constructor
 * copies an existing entry into editable properties. Salva then validates them, builds a new
 * MovimentoContabile, updates or inserts it, and writes one log line. Whether it edits is fixed by
 * the id copied at construction.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.ViewModels;

/// <summary>Inserimento/modifica di un movimento contabile manuale.</summary>
public partial class DialogoMovimentoContabileViewModel : ObservableObject
{
    /// <summary>
    /// Stays zero when no entry is passed, which makes EModifica false and Salva call Crea;
    /// otherwise it is the id sent to Aggiorna.
    /// </summary>
    private readonly long _id;
    private readonly MovimentoContabileRepository _repo = new();

    [ObservableProperty] private DateTime _data = DateTime.Today;
    [ObservableProperty] private bool _eUscita;
    [ObservableProperty] private string _importoTesto = string.Empty;
    [ObservableProperty] private string _categoria = string.Empty;
    [ObservableProperty] private string? _descrizione;
    [ObservableProperty] private string? _messaggioErrore;

    /// <summary>True se si tratta di un'UPDATE (id &gt; 0), false se di un INSERT.</summary>
    public bool EModifica => _id > 0;
    public string TitoloFinestra => EModifica ? "Modifica movimento" : "Nuovo movimento";

    public DialogoMovimentoContabileViewModel(MovimentoContabile? esistente = null)
    {
        if (esistente is null) return;
        _id = esistente.Id;
        Data = esistente.Data;
        EUscita = esistente.Tipo == TipoMovimento.Uscita;
        // Formats with two decimals and a point, so 12.5 becomes "12.50", which Salva parses back.
        ImportoTesto = esistente.Importo.ToString("F2", CultureInfo.InvariantCulture);
        Categoria = esistente.Categoria;
        Descrizione = esistente.Descrizione;
    }

    /// <summary>
    /// Il radio "Entrata" e' legato a EEntrata (= !EUscita). Cambiare EUscita fa notificare anche EEntrata.
    /// </summary>
    public bool EEntrata
    {
        get => !EUscita;
        set => EUscita = !value;
    }

    /// <summary>
    /// EEntrata stores nothing of its own, so raising it from the generated EUscita hook keeps both
    /// radio buttons in step.
    /// </summary>
    partial void OnEUscitaChanged(bool value) => OnPropertyChanged(nameof(EEntrata));

    /// <summary>True se l'inserimento e' andato a buon fine; imposta MessaggioErrore altrimenti.</summary>
    public bool Salva()
    {
        // Cleared first so an earlier error does not linger after a successful retry.
        MessaggioErrore = null;

        if (string.IsNullOrWhiteSpace(Categoria))
        {
            MessaggioErrore = "La categoria e' obbligatoria (es. \"Quota sociale\", " +
                "\"Rimborso spese\", \"Materiale\")";
            return false;
        }
        // Tollera la virgola decimale italiana oltre al punto invariante.
        if (!decimal.TryParse(ImportoTesto.Trim().Replace(',', '.'),
                NumberStyles.Number, CultureInfo.InvariantCulture, out decimal importo) || importo <= 0m)
        {
            // Reached for empty or unparsable text and for zero or negative amounts; "12,50"
            // passes, because the comma is turned into a point and parses as 12.50.
            MessaggioErrore = "Inserisci un importo valido maggiore di zero";
            return false;
        }

        // Keeps only the day part of the date, and stores a blank description as null rather than
        // empty text.
        var m = new MovimentoContabile
        {
            Id = _id,
            Data = Data.Date,
            Tipo = EUscita ? TipoMovimento.Uscita : TipoMovimento.Entrata,
            Importo = importo,
            Categoria = Categoria.Trim(),
            Descrizione = string.IsNullOrWhiteSpace(Descrizione) ? null : Descrizione.Trim()
        };

        // With no logged-in user, the log entry gets a null id and "?" as the name.
        var u = SessionService.UtenteCorrente;
        if (EModifica)
        {
            _repo.Aggiorna(m);
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Modifica,
                $"Modificato movimento contabile {m.Categoria} del {m.Data:dd/MM/yyyy}");
        }
        else
        {
            _repo.Crea(m);
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Inserimento,
                $"Creato movimento contabile {m.Categoria} del {m.Data:dd/MM/yyyy} ({m.TipoTesto} {importo:N2} €)");
        }
        return true;
    }
}
