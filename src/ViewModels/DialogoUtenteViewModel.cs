/*
 * Backs the create/edit user dialog. When an existing user is passed in, the constructor prefills
 * the username and role. Salva first checks the username. In edit mode it refuses to demote the
 * last active Admin to Lettore and then updates the user. In create mode it checks password
 * strength and confirmation, then inserts the user. Each successful change is logged under the
 * session user; each failure sets MessaggioErrore and returns false.
 */
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Data.Sqlite;

namespace ZalbeZo.ViewModels;

/// <summary>Dati/logica del dialogo di creazione/modifica di un utente (schermata Gestione utenti).</summary>
public partial class DialogoUtenteViewModel : ObservableObject
{
    private readonly UtenteRepository _repo = new();
    private readonly Utente? _esistente;

    public bool EModifica => _esistente != null;
    public string Titolo => EModifica ? "Modifica utente" : "Nuovo utente";

    [ObservableProperty] private string _username = string.Empty;
    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private string _confermaPassword = string.Empty;
    /// <summary>
    /// IndiceRuolo is converted to and from Ruolo by plain casts, so the dialog's role order must
    /// match the enum's numeric values.
    /// </summary>
    [ObservableProperty] private int _indiceRuolo;
    [ObservableProperty] private string? _messaggioErrore;

    public DialogoUtenteViewModel(Utente? esistente)
    {
        _esistente = esistente;
        if (esistente != null)
        {
            Username = esistente.Username;
            IndiceRuolo = (int)esistente.Ruolo;
        }
    }

    /// <summary>Controlla e salva; ritorna true se andato a buon fine (altrimenti MessaggioErrore).</summary>
    public bool Salva()
    {
        MessaggioErrore = null;
        if (string.IsNullOrWhiteSpace(Username))
        {
            MessaggioErrore = "Lo username e' obbligatorio";
            return false;
        }
        var ruoloScelto = (Ruolo)IndiceRuolo;
        var operatore = SessionService.UtenteCorrente;
        if (EModifica)
        {
            // Non si può togliere l'ultimo Admin attivo riassegnandogli il ruolo di Lettore
            if (_esistente!.Ruolo == Ruolo.Admin && ruoloScelto == Ruolo.Operatore && _repo.ContaAdminAttivi() <= 1)
            {
                MessaggioErrore = "Non puoi togliere l'ultimo Admin attivo";
                return false;
            }
            // In edit mode Password and ConfermaPassword are ignored: only the username and role
            // are written. A username taken by another user is reported as in create mode.
            try { _repo.Modifica(_esistente.Id, Username, ruoloScelto); }
            catch (SqliteException)
            {
                MessaggioErrore = "Esiste gia' un utente con questo username";
                return false;
            }
            // If there is no session user, the entry is logged with a null id and "?" as the name.
            LogRepository.Registra(operatore?.Id, operatore?.Username ?? "?", TipoAzione.Modifica,
                $"Modificato utente {Username} (ruolo {ruoloScelto})");
        }
        else
        {
            // Strength is checked before the match, so a weak password reports the strength reason
            // even when the two fields also differ.
            var (robusta, motivo) = PasswordService.ControllaRobustezza(Password);
            if (!robusta) { MessaggioErrore = motivo; return false; }
            if (Password != ConfermaPassword) { MessaggioErrore = "Le due password non coincidono"; return false; }
            try
            {
                _repo.Crea(Username, Password, ruoloScelto);
                LogRepository.Registra(operatore?.Id, operatore?.Username ?? "?", TipoAzione.Inserimento,
                    $"Creato utente {Username} (ruolo {ruoloScelto})");
            }
            catch (SqliteException)
            {
                // Every SqliteException from Crea is reported as a duplicate username, whatever
                // its actual cause.
                MessaggioErrore = "Esiste gia' un utente con questo username";
                return false;
            }
        }
        return true;
    }
}
