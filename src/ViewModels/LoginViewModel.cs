/*
 * Checks the credentials through AuthService and turns the outcome into a message the sign-in view
 * can show.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalbeZo.Services;
using ZalbeZo.Models;
 
namespace ZalbeZo.ViewModels
{
    public partial class LoginViewModel : ObservableObject
    {
        [ObservableProperty] private string _username = string.Empty;
        [ObservableProperty] private string _password = string.Empty;
        [ObservableProperty] private string _messaggioErrore;

        /// <summary>
        /// Clears the previous message and delegates the check, discarding its out value. The
        /// result is then mapped to a message, with any unlisted result getting a generic one.
        /// Returns true only for Ok.
        /// </summary>
        public bool ProvaLogin()
        {
            MessaggioErrore = null;
            var risultato = AuthService.ProvaLogin(Username, Password, out _);
            MessaggioErrore = risultato switch
            {
                RisultatoLogin.Ok                  => null,
                RisultatoLogin.CredenzialiErrate   => "Nome utente o password non validi",
                RisultatoLogin.UtenteDisattivato   => "Utente disattivato. Contattare l'amministratore.",
                RisultatoLogin.TroppiTentativi     => "Troppi tentativi. Riprova tra qualche minuto.",
                _                                  => "Errore sconosciuto"
            };
            return risultato == RisultatoLogin.Ok;
        }
    }
}
