/*
 * Shows recurring schedules read-only: each stored recurrence is wrapped in a row object that
 * carries the operator's name and ready-made day, hour and period text for the grid. Names come
 * from a dictionary built once per load. Deleting a row removes the recurrence and reloads.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using ZalbeZo.Data;
using ZalbeZo.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Riga per la griglia delle ricorrenze: aggiunge il nome del radioamatore
/// e fornisce testi già pronti (giorni della settimana, ore, periodo).</summary>
public class RicorrenzaConNome {
    private static readonly Dictionary<string, string> GiorniAbbreviati = new() {
        ["MO"] = "Lun", ["TU"] = "Mar", ["WE"] = "Mer", ["TH"] = "Gio", ["FR"] = "Ven", ["SA"] = "Sab", ["SU"] = "Dom"
    };

    public Ricorrenza Ricorrenza { get; }
    public long Id => Ricorrenza.Id;
    public string RadioamatoreNome { get; }
    /// <summary>Es. "Lun, Mer" ricavato dalla proprietà BYDAY della RRULE.</summary>
    public string GiorniTesto {
        get {
            // "FREQ=WEEKLY;BYDAY=MO,WE" yields "Lun, Mer". Codes missing from the table are shown
            // as they are, and a rule without BYDAY is shown whole.
            var m = Regex.Match(Ricorrenza.RRule, @"BYDAY=([A-Z,]+)");
            if (!m.Success) return Ricorrenza.RRule;
            return string.Join(", ", m.Groups[1].Value.Split(',').Select(g =>
                GiorniAbbreviati.GetValueOrDefault(g, g)));
        }
    }
    /// <summary>
    /// Only whole hours are shown: OraInizio 9 and OraFine 17 give "09:00–17:00".
    /// </summary>
    public string OreTesto => $"{Ricorrenza.OraInizio:00}:00–{Ricorrenza.OraFine:00}:00";
    public string PeriodoTesto => Ricorrenza.DataFine.HasValue
        ? $"{Ricorrenza.DataInizio:dd/MM/yyyy} – {Ricorrenza.DataFine:dd/MM/yyyy}"
        : $"dal {Ricorrenza.DataInizio:dd/MM/yyyy}";

    public RicorrenzaConNome(Ricorrenza ricorrenza, string radioamatoreNome) {
        Ricorrenza = ricorrenza; RadioamatoreNome = radioamatoreNome;
    }
}

/// <summary>Pagina "Ricorrenze": sola vista, le ricorrenze si creano dal modulo Calendario.</summary>
public partial class RicorrenzeViewModel : ObservableObject {
    private readonly RicorrenzaRepository _repo = new();
    private readonly RadioamatoreRepository _radioamatoreRepo = new();

    public ObservableCollection<RicorrenzaConNome> Ricorrenze { get; } = new();

    public RicorrenzeViewModel() => Carica();

    public void Carica() {
        // A recurrence whose operator id is not in the listing shows "?" instead of failing.
        var nomi = _radioamatoreRepo.Elenca().ToDictionary(v => v.Id, v => v.NomeCompleto);
        Ricorrenze.Clear();
        foreach (var r in _repo.Elenca())
            Ricorrenze.Add(new RicorrenzaConNome(r, nomi.GetValueOrDefault(r.RadioamatoreId, "?")));
    }

    public void Elimina(RicorrenzaConNome r) {
        _repo.Elimina(r.Id);
        Carica();
    }
}
