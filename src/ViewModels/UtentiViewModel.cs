/*
 * Backs the user management page: it lists accounts, pages through the access log 20 entries at a
 * time, enables or disables accounts and resets passwords. Each change is logged under the session
 * user. The page counters are computed from PaginaLog and TotaleLog, so CaricaLog must run after
 * every page move to refresh the entries and notify the UI.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Pagina "Utenti": gestione account e consultazione paginata del log accessi.</summary>
public partial class UtentiViewModel : ObservableObject {
    private const int DimensionePaginaLog = 20;

    private readonly UtenteRepository _repo = new();

    public ObservableCollection<Utente> Utenti { get; } = new();
    public ObservableCollection<LogAccesso> LogPagina { get; } = new();

    [ObservableProperty] private int _paginaLog;
    [ObservableProperty] private int _totaleLog;

    /// <summary>
    /// This is ceiling division, and an empty log still shows as one page. For example, 45 entries
    /// give (45 + 19) / 20 = 3 pages. "Next" is allowed on page index 1 (40 &lt; 45) but not on
    /// index 2 (60 &lt; 45 is false).
    /// </summary>
    public int TotalePagineLog => TotaleLog == 0 ? 1 : (TotaleLog + DimensionePaginaLog - 1) / DimensionePaginaLog;
    public string TestoPaginaLog => $"Pagina {PaginaLog + 1} di {TotalePagineLog}";
    public bool PuoPaginaPrecedente => PaginaLog > 0;
    public bool PuoPaginaSuccessiva => (PaginaLog + 1) * DimensionePaginaLog < TotaleLog;

    public UtentiViewModel() {
        CaricaUtenti();
        CaricaLog();
    }

    public void CaricaUtenti() {
        Utenti.Clear();
        foreach (var u in _repo.Elenca()) Utenti.Add(u);
    }

    public void CaricaLog() {
        TotaleLog = LogRepository.ContaTotale();
        LogPagina.Clear();
        foreach (var l in LogRepository.Pagina(PaginaLog, DimensionePaginaLog)) LogPagina.Add(l);
        // These computed properties have no generated notification, so they are raised by hand
        // after the counts change.
        OnPropertyChanged(nameof(TotalePagineLog));
        OnPropertyChanged(nameof(TestoPaginaLog));
        OnPropertyChanged(nameof(PuoPaginaPrecedente));
        OnPropertyChanged(nameof(PuoPaginaSuccessiva));
    }

    public void PaginaPrecedente() {
        if (!PuoPaginaPrecedente) return;
        PaginaLog--;
        CaricaLog();
    }

    public void PaginaSuccessiva() {
        if (!PuoPaginaSuccessiva) return;
        PaginaLog++;
        CaricaLog();
    }

    /// <summary>Attiva o disattiva un utente. Ritorna un messaggio d'errore, oppure null se riuscito.</summary>
    public string? ImpostaAttivo(Utente utente, bool attivo) {
        var ut = SessionService.UtenteCorrente;
        // Only disabling is guarded; reactivation always goes through. An admin cannot disable
        // their own account or the last active admin.
        if (!attivo && utente.Id == ut?.Id)
            return "Non puoi disattivare il tuo stesso account.";
        if (!attivo && utente.Ruolo == Ruolo.Admin && _repo.ContaAdminAttivi() <= 1)
            return "Non puoi disattivare l'ultimo Admin attivo.";
        _repo.ImpostaAttivo(utente.Id, attivo);
        LogRepository.Registra(ut?.Id, ut?.Username ?? "?", TipoAzione.Modifica,
            $"Utente {utente.Username} {(attivo ? "riattivato" : "disattivato")}");
        CaricaUtenti();
        return null;
    }

    public void ResettaPassword(Utente utente, string nuovaPassword) {
        _repo.CambiaPassword(utente.Id, nuovaPassword);
        var ut = SessionService.UtenteCorrente;
        LogRepository.Registra(ut?.Id, ut?.Username ?? "?", TipoAzione.CambioPassword,
            $"Password resettata per l'utente {utente.Username}");
    }
}
