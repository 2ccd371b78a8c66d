/*
 * Backs the first-run screen, which collects the club name, an optional email, the first
 * administrator's credentials and acceptance of the notice. PuoConfermare is re-announced whenever
 * one of its inputs changes. CreaAdmin re-checks password strength and the match, then creates the
 * schema and applies any secondary backup folder left by the installer. It then stores the club
 * settings and creates the first Admin, logging that under the new user's own id. Any exception is
 * turned into MessaggioErrore.
 */
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels;

/// <summary>Dati/logica della schermata di prima configurazione (database non ancora presente).</summary>
public partial class FirstRunViewModel : ObservableObject
{
    /// <summary>Lista delle sedi precaricate (seed) per la ComboBox.</summary>
    public IReadOnlyList<Circolo> Circoli => Circolo.SeedIniziale;

    [ObservableProperty] private string _circoloTesto = string.Empty;
    [ObservableProperty] private string? _emailCircolo;
    [ObservableProperty] private string _username = "responsabile";
    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private string _confermaPassword = string.Empty;
    [ObservableProperty] private bool _informativaAccettata;
    [ObservableProperty] private string? _messaggioErrore;

    /// <summary>
    /// PuoConfermare is computed and has no notification of its own, so each input's change hook
    /// raises it; EmailCircolo has no hook because it is optional.
    /// </summary>
    partial void OnCircoloTestoChanged(string value) => OnPropertyChanged(nameof(PuoConfermare));
    partial void OnUsernameChanged(string value) => OnPropertyChanged(nameof(PuoConfermare));
    partial void OnPasswordChanged(string value) => OnPropertyChanged(nameof(PuoConfermare));
    partial void OnConfermaPasswordChanged(string value) => OnPropertyChanged(nameof(PuoConfermare));
    partial void OnInformativaAccettataChanged(bool value) => OnPropertyChanged(nameof(PuoConfermare));

    /// <summary>Applica la cartella di backup secondaria lasciata dall'installer, poi ne elimina il file.</summary>
    private static void ApplicaBackupSecondarioSeRichiestoDaInstaller()
    {
        // A marker file in App.CartellaDati carries the folder path; blank content is not applied,
        // but the file is still deleted.
        var percorso = Path.Combine(App.CartellaDati, "backup-secondario-pendente.txt");
        if (!File.Exists(percorso))
            return;
        var contenuto = File.ReadAllText(percorso).Trim();
        if (!string.IsNullOrWhiteSpace(contenuto))
            ImpostazioniService.ImpostaCartellaBackupSecondaria(contenuto);
        // Deleting the marker makes the installer's request apply only once.
        File.Delete(percorso);
    }

    /// <summary>
    /// Only checks that the password is non-empty; strength is checked later, in CreaAdmin.
    /// </summary>
    public bool PuoConfermare =>
        !string.IsNullOrWhiteSpace(CircoloTesto)
        && !string.IsNullOrWhiteSpace(Username)
        && !string.IsNullOrEmpty(Password)
        && Password == ConfermaPassword
        && InformativaAccettata;

    /// <summary>Crea lo schema, salva sede/email e l'utente Admin. Ritorna true se andato a buon fine.</summary>
    public bool CreaAdmin()
    {
        MessaggioErrore = null;

        var (robusta, motivo) = PasswordService.ControllaRobustezza(Password);
        if (!robusta)
        {
            MessaggioErrore = motivo;
            return false;
        }

        if (Password != ConfermaPassword)
        {
            MessaggioErrore = "Le due password non coincidono";
            return false;
        }

        try
        {
            // The schema is created before any setting or user is saved.
            DatabaseInitializer.CreaSchema();
            ApplicaBackupSecondarioSeRichiestoDaInstaller();
            ImpostazioniService.ImpostaCircolo(CircoloTesto.Trim());
            if (!string.IsNullOrWhiteSpace(EmailCircolo))
                ImpostazioniService.ImpostaEmailCircolo(EmailCircolo.Trim());

            var repo = new UtenteRepository();
            var idNuovo = repo.Crea(Username, Password, Ruolo.Admin);
            // The entry is attributed to the newly created Admin by its returned id, not to
            // SessionService.
            LogRepository.Registra(idNuovo, Username, TipoAzione.Inserimento, "Creazione utente Admin al primo avvio");
            return true;
        }
        catch (Exception ex)
        {
            // Steps completed before the exception, such as schema creation or settings, are not
            // undone here.
            MessaggioErrore = "Errore durante la creazione: " + ex.Message;
            return false;
        }
    }
}
