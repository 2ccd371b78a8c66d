/*
 * Manages event types for a dialog: Tipi mirrors the repository, and Aggiungi, Rinomina and
 * Elimina change it. Each successful change is logged under the session user and followed by
 * Carica. Any SqliteException raised by the repository is turned into a user message, and in that
 * case nothing is logged and the list is not reloaded. Aggiungi reports through MessaggioErrore
 * and a bool, while Rinomina and Elimina return the message, or null on success.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Data.Sqlite;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.ViewModels;

public partial class DialogoTipiEventoViewModel : ObservableObject
{
    /// <summary>Palette colori pastello per i nuovi tipi (il colore e' poi editabile a mano).</summary>
    public static readonly string[] PaletteColori =
    {
        "#DAECF8","#E3D6F5","#F5D6E8","#F5D9C0","#F5EAB8","#D9EAD3","#C9E4E8","#D6E0F0",
        "#E8DCC8","#E0D8D0","#F0CFE0","#EAD0C0","#CFEADB","#D4D9F0","#EDE4B0","#C7E8E0",
        "#F5C9C2","#DCE2C0","#D8DEE8","#E5D0D8"
    };

    private readonly TipoEventoRepository _repo = new();
    public ObservableCollection<TipoEvento> Tipi { get; } = new();

    [ObservableProperty] private string _nuovoTipo = string.Empty;
    [ObservableProperty] private string? _messaggioErrore;

    public DialogoTipiEventoViewModel() => Carica();

    public void Carica()
    {
        Tipi.Clear();
        foreach (var t in _repo.Elenca()) Tipi.Add(t);
    }

    /// <summary>Aggiunge il nuovo valore. Restituisce true se ok.</summary>
    public bool Aggiungi()
    {
        MessaggioErrore = null;
        if (string.IsNullOrWhiteSpace(NuovoTipo)) { MessaggioErrore = "Inserisci un nome"; return false; }
        try
        {
            // Colore di partenza: palette pastello a rotazione in base al numero di tipi.
            var colore = PaletteColori[Tipi.Count % PaletteColori.Length];
            // The name is passed as typed, while the message and the log show the trimmed form.
            _repo.Crea(NuovoTipo, colore);
        }
        catch (SqliteException)
        { MessaggioErrore = $"\"{NuovoTipo.Trim()}\" esiste gia'"; return false; }
        var u = SessionService.UtenteCorrente;
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Inserimento, $"Creato tipo evento {NuovoTipo.Trim()}");
        // The input is cleared only after success, so a rejected name stays in the box to be
        // corrected.
        NuovoTipo = string.Empty;
        Carica();
        return true;
    }

    /// <summary>Rinomina in modo inline. Restituisce null se ok, altrimenti un messaggio d'errore.</summary>
    public string? Rinomina(TipoEvento tipo)
    {
        if (string.IsNullOrWhiteSpace(tipo.Nome)) return "Il nome non puo' essere vuoto";
        // The object arrives already edited by the inline binding, and both name and colour are
        // saved, so this call also persists colour changes.
        try { _repo.Aggiorna(tipo.Id, tipo.Nome, tipo.Colore); }
        catch (SqliteException) { return $"\"{tipo.Nome.Trim()}\" esiste gia'"; }
        var u = SessionService.UtenteCorrente;
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Modifica, $"Rinominato tipo evento in {tipo.Nome.Trim()}");
        Carica();
        return null;
    }

    /// <summary>Elimina. Restituisce null se ok, messaggio d'errore se e' referenziato.</summary>
    public string? Elimina(TipoEvento tipo)
    {
        // Every SqliteException is reported as the type being in use by some event.
        try { _repo.Elimina(tipo.Id); }
        catch (SqliteException) { return $"\"{tipo.Nome}\" e' usato da almeno un evento: non puo' essere eliminato finche' non modifichi quegli eventi."; }
        var u = SessionService.UtenteCorrente;
        LogRepository.Registra(u?.Id, u?.Username ?? "?", TipoAzione.Cancellazione, $"Eliminato tipo evento {tipo.Nome}");
        Carica();
        return null;
    }
}
