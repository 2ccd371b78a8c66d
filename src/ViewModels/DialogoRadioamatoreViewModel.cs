/*
 * Backs the dialog that creates or edits a radio club member: the constructor copies an existing
 * record into bindable properties, and Salva validates the name, phone and optional e-mail,
 * normalizes the text, then creates or updates through the repository and logs the action.
 * Availability is bound as a list index that is converted to and from the enum.
 */
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;

namespace ZalbeZo.ViewModels;

/// Stato e comportamento della finestra di creazione/modifica radioamatore.
public partial class DialogoRadioamatoreViewModel : ObservableObject
{
    private readonly RadioamatoreRepository _repo = new();
    private readonly long _id;     // 0 = nuovo inserimento, > 0 = modifica

    [ObservableProperty] private string _nome = string.Empty;
    [ObservableProperty] private string _cognome = string.Empty;
    [ObservableProperty] private string _telefono = string.Empty;
    [ObservableProperty] private string? _email;
    [ObservableProperty] private string? _nominativo;
    [ObservableProperty] private string? _note;
    /// <summary>
    /// The index is cast straight to the enum, so position in EtichetteDisponibilita must equal the
    /// enum value; this holds while the enum values run consecutively from zero.
    /// </summary>
    [ObservableProperty] private int _indiceDisponibilita; // indice nella lista sotto
    [ObservableProperty] private bool _consensoWhatsAppPersonale; // riferito al telefono personale
    [ObservableProperty] private bool _consensoWhatsAppColleghi;  // riferito al telefono colleghi
    [ObservableProperty] private string? _messaggioErrore;

    public bool EModifica => _id > 0;
    public string Titolo => EModifica ? "Modifica radioamatore" : "Nuovo radioamatore";

    /// Etichette delle disponibilità operative, nell'ordine di
    /// <see cref="TipoDisponibilita"/>.
    public string[] EtichetteDisponibilita { get; } = Enum.GetValues<TipoDisponibilita>()
        .Select(t => t.Testo())
        .ToArray();

    public DialogoRadioamatoreViewModel(Radioamatore? esistente = null)
    {
        if (esistente != null)
        {
            _id = esistente.Id;
            Nome = esistente.Nome;
            Cognome = esistente.Cognome;
            Telefono = esistente.Telefono;
            Email = esistente.Email;
            Nominativo = esistente.Nominativo;
            Note = esistente.Note;
            // Converting the stored value to int selects the matching label in the list.
            IndiceDisponibilita = (int)esistente.Disponibilita;
            ConsensoWhatsAppPersonale = esistente.ConsensoWhatsAppPersonale;
            ConsensoWhatsAppColleghi = esistente.ConsensoWhatsAppColleghi;
        }
    }

    // ---- Validazione --------------------------------------------------

    /// Numero telefonico: 6..20 caratteri ammessi tra cifre, spazi e un
    /// 'più' iniziale; devono esserci almeno 6 cifre reali.
    internal static bool TelefonoValido(string telefono)
    {
        // Accetta cifre, spazi e un eventuale prefisso internazionale '+'.
        if (!Regex.IsMatch(telefono.Trim(), @"^\+?[0-9 ]{6,20}$")) return false;
        // Deve contenere almeno 6 cifre vere (escludendo spazi e '+').
        return telefono.Count(char.IsDigit) >= 6;
    }

    internal static bool EmailValida(string email)
        => Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    /// Salva (nuovo o modifica). Ritorna false, con MessaggioErrore
    /// valorizzato, se i dati non sono convalidati.
    public bool Salva()
    {
        MessaggioErrore = null;

        // Checks run in order and the first failure wins, so nothing is written while any message
        // is set.
        if (string.IsNullOrWhiteSpace(Nome) || string.IsNullOrWhiteSpace(Cognome))
        {
            MessaggioErrore = "Nome e cognome sono obbligatori";
            return false;
        }
        if (!TelefonoValido(Telefono))
        {
            MessaggioErrore = "Numero di telefono non valido (minimo 6 cifre)";
            return false;
        }
        // E-mail is optional: blank skips validation and is stored as null.
        if (!string.IsNullOrWhiteSpace(Email) && !EmailValida(Email!))
        {
            MessaggioErrore = "Email non valida";
            return false;
        }

        var r = new Radioamatore
        {
            Id = _id,
            Nome = Nome.Trim(),
            Cognome = Cognome.Trim(),
            Telefono = Telefono.Trim(),
            Email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
            Nominativo = string.IsNullOrWhiteSpace(Nominativo) ? null : Nominativo.Trim().ToUpperInvariant(),
            Note = string.IsNullOrWhiteSpace(Note) ? null : Note.Trim(),
            Disponibilita = (TipoDisponibilita)IndiceDisponibilita,
            ConsensoWhatsAppPersonale = ConsensoWhatsAppPersonale,
            ConsensoWhatsAppColleghi = ConsensoWhatsAppColleghi,
        };

        var utente = SessionService.UtenteCorrente;
        // With no logged-in user the log gets a null id and the name "?".
        if (EModifica)
        {
            _repo.Aggiorna(r);
            LogRepository.Registra(utente?.Id, utente?.Username ?? "?", TipoAzione.Modifica,
                "Modificato radioamatore " + r.NomeCompleto);
        }
        else
        {
            _repo.Crea(r);
            LogRepository.Registra(utente?.Id, utente?.Username ?? "?", TipoAzione.Inserimento,
                "Creato radioamatore " + r.NomeCompleto);
        }
        return true;
    }
}
