/*
 * Validates the dialog fields and saves a calendar event, either as a single event or, only when
 * creating, as a recurrence rule. The constructor loads the event types first and then either
 * applies a preselected type or copies an existing event, whose nonzero id switches the dialog
 * into edit mode. Salva checks the fields in order and stops at the first error, which it writes
 * to MessaggioErrore. On success it hands off to SalvaRicorrenza or writes the event through the
 * repository. Every successful save is logged under the current session user.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.ViewModels;

/// <summary>
/// ViewModel del dialog crea/modifica evento.
///
/// Ricorrenza: solo in creazione si puo' salvare, al posto del singolo
/// evento, una regola di ripetizione (RRule) con data inizio, eventuale
/// "data fine ripetizione" e durata in giorni; le occorrenze vengono poi
/// generate da RicorrenzeEventoService.
/// </summary>
public partial class DialogoEventoViewModel : ObservableObject
{
    private readonly EventoRepository _repo = new();
    private readonly TipoEventoRepository _repoTipi = new();
    private readonly RicorrenzaEventoRepository _repoRicorrenze = new();
    /// <summary>
    /// Stays 0 for a new event, which makes EModifica false; when editing it is copied into
    /// Evento.Id so the update targets the existing row.
    /// </summary>
    private readonly long _id;

    [ObservableProperty] private string _titolo = string.Empty;
    [ObservableProperty] private long _tipoEventoId;
    [ObservableProperty] private string? _descrizione;
    [ObservableProperty] private string? _luogo;
    [ObservableProperty] private DateTime _dataInizio = DateTime.Today;
    [ObservableProperty] private DateTime _dataFine = DateTime.Today;
    /// <summary>
    /// Kept as text so that non-numeric input reaches Salva and gets a readable error instead of
    /// failing in binding.
    /// </summary>
    [ObservableProperty] private string _minPartecipantiTesto = "0";
    [ObservableProperty] private string? _messaggioErrore;

    /// <summary>Solo su evento NUOVO (non in modalita' modifica).</summary>
    [ObservableProperty] private bool _ricorrente;
    [ObservableProperty] private bool _ripetizioneMensile;
    [ObservableProperty] private bool _ripetizioneQuindicinale;
    [ObservableProperty] private bool _lun;
    [ObservableProperty] private bool _mar;
    [ObservableProperty] private bool _mer;
    [ObservableProperty] private bool _gio;
    [ObservableProperty] private bool _ven;
    [ObservableProperty] private bool _sab;
    [ObservableProperty] private bool _dom;
    /// <summary>
    /// These indices point into Ordinali and GiorniSettimana; the default 0 selects "Primo" and
    /// "Lunedi'".
    /// </summary>
    [ObservableProperty] private int _ordinaleMensileIndice;
    [ObservableProperty] private int _giornoMensileIndice;
    [ObservableProperty] private DateTime? _dataFineRicorrenza;

    public bool EModifica => _id > 0;
    public string TitoloFinestra => EModifica ? "Modifica evento" : "Nuovo evento";
    /// <summary>La sezione ricorrenza compare solo in creazione (vedi classe).</summary>
    public bool MostraRicorrenza => !EModifica;

    public ObservableCollection<TipoEvento> TipiDisponibili { get; } = new();

    // --- Ricorrenza (combobox/checkbox del dialog) ---
    private static readonly (string Etichetta, int Valore)[] Ordinali =
    [
        ("Primo", 1), ("Secondo", 2), ("Terzo", 3), ("Quarto", 4), ("Ultimo", -1)
    ];
    private static readonly (string Etichetta, string RRule)[] GiorniSettimana =
    [
        ("Lunedi'", "MO"), ("Martedi'", "TU"), ("Mercoledi'", "WE"),
        ("Giovedi'", "TH"), ("Venerdi'", "FR"), ("Sabato", "SA"), ("Domenica", "SU")
    ];

    /// <summary>
    /// The label arrays keep the tuple order, so a combobox index maps straight back to the
    /// matching tuple.
    /// </summary>
    public string[] EtichetteOrdinali { get; } = Ordinali.Select(o => o.Etichetta).ToArray();
    public string[] EtichetteGiorniSettimana { get; } = GiorniSettimana.Select(g => g.Etichetta).ToArray();

    public DialogoEventoViewModel(Evento? esistente = null, long tipoEventoIdPreselezionato = 0)
    {
        // Types load first, so the preselected id can be checked against the list and an existing
        // event's type can override the default.
        RicaricaTipi();

        if (esistente is null)
        {
            // An id that is missing from the list is ignored, and the first type chosen by
            // RicaricaTipi stays selected.
            if (tipoEventoIdPreselezionato > 0 &&
                TipiDisponibili.Any(t => t.Id == tipoEventoIdPreselezionato))
                TipoEventoId = tipoEventoIdPreselezionato;
            return;
        }

        _id = esistente.Id;
        Titolo = esistente.Titolo;
        TipoEventoId = esistente.TipoEventoId;
        Descrizione = esistente.Descrizione;
        Luogo = esistente.Luogo;
        DataInizio = esistente.DataInizio;
        DataFine = esistente.DataFine;
        MinPartecipantiTesto = esistente.MinPartecipanti.ToString();
    }

    public void RicaricaTipi()
    {
        // The selection is saved before the list is rebuilt; it survives only if that type still
        // exists, otherwise the first type is used, or 0 when there are none.
        var tipoSelezionato = TipoEventoId;
        TipiDisponibili.Clear();
        foreach (var t in _repoTipi.Elenca()) TipiDisponibili.Add(t);

        if (TipiDisponibili.All(t => t.Id != tipoSelezionato))
            TipoEventoId = TipiDisponibili.Count > 0 ? TipiDisponibili[0].Id : 0;
        else
            TipoEventoId = tipoSelezionato;
    }

    /// <summary>Valida e salva; true se tutto ok (la View chiude il dialog).</summary>
    public bool Salva()
    {
        // Clears any error from an earlier attempt so a stale message is not shown after a
        // successful check.
        MessaggioErrore = null;

        if (string.IsNullOrWhiteSpace(Titolo))
        {
            MessaggioErrore = "Il titolo e' obbligatorio";
            return false;
        }
        if (TipoEventoId <= 0)
        {
            MessaggioErrore = "Seleziona (o crea da \"Gestisci tipi evento\") un tipo di evento";
            return false;
        }
        // Only the dates are compared, so times are ignored and a start and end on the same day
        // pass.
        if (DataFine.Date < DataInizio.Date)
        {
            MessaggioErrore = "La data fine non puo' essere prima della data inizio";
            return false;
        }
        // Input such as "abc" or "-1" is rejected, while "0" is accepted.
        if (!int.TryParse(MinPartecipantiTesto, out int minPartecipanti) || minPartecipanti < 0)
        {
            MessaggioErrore = "Il numero minimo di partecipanti deve essere un numero >= 0";
            return false;
        }

        var u = SessionService.UtenteCorrente;
        var descrizione = string.IsNullOrWhiteSpace(Descrizione) ? null : Descrizione.Trim();
        var luogo = string.IsNullOrWhiteSpace(Luogo) ? null : Luogo.Trim();
        var titolo = Titolo.Trim();

        // Ricorrente has no effect when editing, so an existing event is always saved as a single
        // event.
        if (Ricorrente && !EModifica)
            return SalvaRicorrenza(minPartecipanti, titolo, descrizione, u);

        var evento = new Evento
        {
            Id = _id,
            TipoEventoId = TipoEventoId,
            Titolo = titolo,
            Descrizione = descrizione,
            DataInizio = DataInizio.Date,
            DataFine = DataFine.Date,
            MinPartecipanti = minPartecipanti,
            Luogo = luogo
        };

        if (EModifica)
        {
            _repo.Aggiorna(evento);
            // When no user is in session, the log gets a null id and "?" as the username.
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Modifica,
                $"Modificato evento {evento.Titolo}");
        }
        else
        {
            _repo.Crea(evento);
            LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Inserimento,
                $"Creato evento {evento.Titolo}");
        }
        return true;
    }

    private bool SalvaRicorrenza(int minPartecipanti, string titolo, string? descrizione, Utente? u)
    {
        string rrule, testo;
        // Monthly wins over fortnightly, which wins over weekly days, whatever other boxes are
        // ticked.
        if (RipetizioneMensile)
        {
            var (ordEt, ordV) = Ordinali[OrdinaleMensileIndice];
            var (giorEt, giorV) = GiorniSettimana[GiornoMensileIndice];
            // Example: indices 4 and 4 give "FREQ=MONTHLY;BYDAY=-1FR" and the text "Ogni ultimo
            // Venerdi' del mese".
            rrule = $"FREQ=MONTHLY;BYDAY={ordV}{giorV}";
            testo = $"Ogni {ordEt.ToLowerInvariant()} {giorEt} del mese";
        }
        else if (RipetizioneQuindicinale)
        {
            // Fortnightly repetition is a fixed 15-day step, not every two weeks on the same
            // weekday.
            rrule = "FREQ=DAILY;INTERVAL=15";
            testo = "Ogni 15 giorni";
        }
        else
        {
            // The tuples follow Monday-to-Sunday order, so ticking Lun and Gio gives
            // "FREQ=WEEKLY;BYDAY=MO,TH" and "Ogni Lunedi', Giovedi'".
            var giorniSelezionati = new[]
            {
                (Lun, "MO", "Lunedi'"), (Mar, "TU", "Martedi'"), (Mer, "WE", "Mercoledi'"),
                (Gio, "TH", "Giovedi'"), (Ven, "FR", "Venerdi'"), (Sab, "SA", "Sabato"),
                (Dom, "SU", "Domenica")
            }.Where(g => g.Item1).ToList();

            if (giorniSelezionati.Count == 0)
            {
                MessaggioErrore = "Seleziona almeno un giorno della settimana per la ripetizione";
                return false;
            }
            rrule = "FREQ=WEEKLY;BYDAY=" + string.Join(",", giorniSelezionati.Select(g => g.Item2));
            testo = "Ogni " + string.Join(", ", giorniSelezionati.Select(g => g.Item3));
        }

        // A null end leaves the repetition open-ended; an end before the start is rejected only
        // after the pattern has been built.
        if (DataFineRicorrenza.HasValue && DataFineRicorrenza.Value.Date < DataInizio.Date)
        {
            MessaggioErrore = "La data fine della ripetizione non puo' essere prima della data di inizio";
            return false;
        }

        // The count includes both ends: a start on the 10th and an end on the 12th give 3, and a
        // single-day event gives 1.
        var durataGiorni = (DataFine.Date - DataInizio.Date).Days + 1;

        var ric = new RicorrenzaEvento
        {
            TipoEventoId = TipoEventoId,
            Titolo = titolo,
            Descrizione = descrizione,
            MinPartecipanti = minPartecipanti,
            RRule = rrule,
            TestoRicorrenza = testo,
            DataInizio = DataInizio.Date,
            DataFine = DataFineRicorrenza?.Date,
            DurataGiorni = durataGiorni
        };

        _repoRicorrenze.Crea(ric);
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Inserimento,
            $"Creata ricorrenza evento {titolo}: {testo} dal {DataInizio:dd/MM/yyyy}");

        // Runs after the rule is stored so its occurrences are generated right away.
        RicorrenzeEventoService.GeneraOccorrenzeMancanti();
        return true;
    }
}
