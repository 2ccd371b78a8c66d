/*
 * Backs the cash ledger page: for the chosen year it loads the entries from the repository, reads
 * the opening balance and derives the income, expense and closing totals. Changing Anno reloads
 * everything through the generated change hook. Deleting an entry or setting a new opening balance
 * writes to the repository, logs the action under the session user, then reloads.
 */
using System.Collections.ObjectModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Pagina "Prima nota": gestione dei movimenti contabili.</summary>
public partial class PrimaNotaViewModel : ObservableObject {
    private readonly MovimentoContabileRepository _repo = new();

    [ObservableProperty] private int _anno = DateTime.Today.Year;

    public ObservableCollection<int> AnniDisponibili { get; } = new();
    public ObservableCollection<MovimentoContabile> Movimenti { get; } = new();

    [ObservableProperty] private decimal _saldoIniziale;
    [ObservableProperty] private decimal _totaleEntrate;
    [ObservableProperty] private decimal _totaleUscite;
    [ObservableProperty] private decimal _saldoFinale;

    public PrimaNotaViewModel() {
        RicaricaAnni();
        Carica();
    }

    /// <summary>Ricalcola la lista degli anni che hanno almeno un movimento.
    /// Mantiene la selezione corrente se ancora valida.</summary>
    public void RicaricaAnni() {
        // The selection is saved before Clear because the year list is rebuilt from scratch. The
        // current calendar year is always added, so the list is never empty and First() cannot
        // fail; with the descending order, First() is the most recent year.
        var precedente = Anno;
        AnniDisponibili.Clear();
        foreach (var a in _repo.ElencaAnni().Union([DateTime.Today.Year]).OrderByDescending(a => a))
            AnniDisponibili.Add(a);
        if (!AnniDisponibili.Contains(precedente))
            precedente = AnniDisponibili.First();
        Anno = precedente;
    }

    public void Carica() {
        Movimenti.Clear();
        foreach (var m in _repo.ElencaAnno(Anno)) Movimenti.Add(m);
        SaldoIniziale = _repo.LeggiSaldoIniziale(Anno);
        // Totals are summed from the loaded entries rather than queried: an opening balance of
        // 100, income of 250 and expenses of 80 give a closing balance of 270.
        TotaleEntrate = Movimenti.Where(m => m.Tipo == TipoMovimento.Entrata).Sum(m => m.Importo);
        TotaleUscite = Movimenti.Where(m => m.Tipo == TipoMovimento.Uscita).Sum(m => m.Importo);
        SaldoFinale = SaldoIniziale + TotaleEntrate - TotaleUscite;
    }

    partial void OnAnnoChanged(int value) => Carica();

    public void Elimina(MovimentoContabile m) {
        _repo.Elimina(m.Id);
        var ut = SessionService.UtenteCorrente;
        LogRepository.Registra(ut?.Id, ut?.Username ?? "?", TipoAzione.Cancellazione,
            $"Eliminato movimento contabile {m.Categoria} del {m.Data:dd/MM/yyyy} ({m.ImportoTesto})");
        Carica();
    }

    /// <summary>Imposta il saldo iniziale dell'anno corrente e lo registra in log.</summary>
    public void SalvaSaldoIniziale(decimal nuovoSaldo) {
        _repo.ImpostaSaldoIniziale(Anno, nuovoSaldo);
        var ut = SessionService.UtenteCorrente;
        LogRepository.Registra(ut?.Id, ut?.Username ?? "?", TipoAzione.Modifica,
            $"Impostato saldo iniziale {Anno}: {nuovoSaldo:N2} €");
        // The year list is rebuilt before reloading so it matches the stored years. Carica is then
        // called explicitly, because setting Anno to the value it already has does not fire
        // OnAnnoChanged.
        RicaricaAnni();
        Carica();
    }
}
