/*
 * Collects a member, weekday flags, an hour range, a date range and a description for a weekly
 * shift pattern, then Salva turns them into a stored Ricorrenza. The constructor loads the member
 * list once and preselects its first entry, which stays null when the list is empty. Salva checks
 * its inputs in a fixed order and stops at the first failure, setting MessaggioErrore and
 * returning false. On success it builds an RRULE string, saves through the repository and writes
 * an insertion entry to the activity log under the session user.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.ViewModels;

public partial class DialogoRicorrenzaViewModel : ObservableObject
{
    public List<Radioamatore> Radioamatori { get; }
    private readonly RicorrenzaRepository _repo = new();

    [ObservableProperty] private Radioamatore? _radioamatoreSelezionato;
    [ObservableProperty] private bool _lun, _mar, _mer, _gio, _ven, _sab, _dom;
    /// <summary>
    /// The defaults 6 and 22 are the lowest and highest values in Ore, so the dialog opens on the
    /// full offered span.
    /// </summary>
    [ObservableProperty] private int _oraInizio = 6;
    [ObservableProperty] private int _oraFine = 22;
    [ObservableProperty] private System.DateTime _dataInizio = System.DateTime.Today;
    [ObservableProperty] private System.DateTime? _dataFine;
    [ObservableProperty] private string? _descrizione;
    [ObservableProperty] private string? _messaggioErrore;

    public DialogoRicorrenzaViewModel()
    {
        Radioamatori = new RadioamatoreRepository().Elenca().ToList();
        RadioamatoreSelezionato = Radioamatori.FirstOrDefault();
    }

    /// <summary>
    /// Enumerable.Range(6, 17) yields the 17 values 6 through 22 inclusive.
    /// </summary>
    public int[] Ore { get; } = Enumerable.Range(6, 17).ToArray();

    /// <summary>Crea la ricorrenza settimanale. Restituisce true se salvata.</summary>
    public bool Salva()
    {
        // The message is cleared first so that a successful save leaves no stale error behind.
        MessaggioErrore = null;
        if (RadioamatoreSelezionato == null) { MessaggioErrore = "Seleziona un radioamatore"; return false; }

        // Giorni selezionati -> sigle RRULE nell'ordine di settimana
        var giorni = new List<string>();
        // The fixed array order gives Monday-first codes whatever order the boxes were ticked in;
        // for example, Ven and Lun ticked give "MO,FR".
        foreach (var (sel, sigla) in new[] {
            (Lun, "MO"), (Mar, "TU"), (Mer, "WE"), (Gio, "TH"), (Ven, "FR"), (Sab, "SA"), (Dom, "SU") })
            if (sel) giorni.Add(sigla);
        if (giorni.Count == 0) { MessaggioErrore = "Seleziona almeno un giorno della settimana"; return false; }

        // The end hour must be strictly later, so equal hours such as 8-8 are rejected.
        if (OraFine <= OraInizio) { MessaggioErrore = "L'ora fine deve essere successiva all'ora inizio"; return false; }
        // Only the date parts are compared, and a null DataFine skips the check and leaves the
        // pattern open-ended.
        if (DataFine is { } df && df.Date < DataInizio.Date) { MessaggioErrore = "La data fine non puo' essere prima della data inizio"; return false; }

        // For example, Lun, Mer and Ven give "FREQ=WEEKLY;BYDAY=MO,WE,FR".
        var rrule = "FREQ=WEEKLY;BYDAY=" + string.Join(",", giorni);

        var r = new Ricorrenza
        {
            RadioamatoreId = RadioamatoreSelezionato.Id,
            RRule = rrule,
            DataInizio = DataInizio.Date,
            DataFine = DataFine?.Date,
            OraInizio = OraInizio,
            OraFine = OraFine,
            Descrizione = string.IsNullOrWhiteSpace(Descrizione) ? null : Descrizione.Trim()
        };
        _repo.Crea(r);

        // With no session user, the log gets a null id and "?" as the name; the :00 format pads
        // the hours, as in "06-22".
        var u = SessionService.UtenteCorrente;
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Inserimento,
            $"Creata ricorrenza per {RadioamatoreSelezionato.NomeCompleto}: {rrule} {OraInizio:00}-{OraFine:00}");
        return true;
    }
}
