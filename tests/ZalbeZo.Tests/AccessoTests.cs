/*
 * First run, login, lockout, password recovery, users and the access log.
 */
using Dapper;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Tests;

/// <summary>
/// Exercises the access rules against a fresh database in every test: creating the first Admin,
/// logging in, the per-username failure counter, one-time recovery codes and the password strength
/// rules. It also covers managing users through the dialog and list view models, the paged access
/// log, and API tokens. Each test starts with Ambiente.NuovoDatabase because the services keep
/// static state, such as the session user and the attempt counters. CreaUtente goes through
/// UtenteRepository with the shared good password, so later logins can use PasswordBuona.
/// </summary>
public class AccessoTests
{
    /// <summary>
    /// Meets the rules RobustezzaPassword checks: long enough, with a letter and a digit.
    /// </summary>
    private const string PasswordBuona = "Segreta123";

    /// <summary>
    /// Reads the user back by username so the returned object carries the Id the database assigned;
    /// the null-forgiving read relies on Crea having succeeded.
    /// </summary>
    private static Utente CreaUtente(string username, Ruolo ruolo = Ruolo.Admin)
    {
        var repo = new UtenteRepository();
        repo.Crea(username, PasswordBuona, ruolo);
        return repo.PerUsername(username)!;
    }

    [Fact]
    public void PrimoAvvio_CreaSchemaCircoloEAdmin_ApplicaIlSegnaleDellInstaller()
    {
        // conSchema: false leaves no database file, as on a real first launch.
        Ambiente.NuovoDatabase(conSchema: false);
        // The padded path mimics the installer's pending note and lets the test check that the
        // path is stored trimmed.
        File.WriteAllText(Path.Combine(App.CartellaDati, "backup-secondario-pendente.txt"), "  /mnt/chiavetta \n");
        var vm = new FirstRunViewModel
        {
            CircoloTesto = " ARI Prova ", Username = "capo", Password = PasswordBuona,
            ConfermaPassword = PasswordBuona, InformativaAccettata = true
        };
        // PuoConfermare needs the fields filled and the notice accepted; the next test shows it
        // false without the notice and with a one-letter password.
        Assert.True(vm.PuoConfermare);

        // The error message is the assertion text, so a failure shows why CreaAdmin refused.
        Assert.True(vm.CreaAdmin(), vm.MessaggioErrore);

        // The club name is trimmed, no club email is set, the installer note's path is moved into
        // settings trimmed, and the note file is removed.
        Assert.Equal("ARI Prova", ImpostazioniService.LeggiCircolo());
        Assert.Null(ImpostazioniService.LeggiEmailCircolo());
        Assert.Equal("/mnt/chiavetta", ImpostazioniService.LeggiCartellaBackupSecondaria());
        Assert.False(File.Exists(Path.Combine(App.CartellaDati, "backup-secondario-pendente.txt")));
        Assert.Equal(Ruolo.Admin, new UtenteRepository().PerUsername("capo")!.Ruolo);
        // Creating the admin is logged as an insertion under that username.
        Assert.Contains(LogRepository.UltimiN(), l => l.Azione == TipoAzione.Inserimento && l.Username == "capo");
    }

    [Fact]
    public void PrimoAvvio_PasswordDeboleODiversa_NonCreaIlDatabase()
    {
        Ambiente.NuovoDatabase(conSchema: false);
        // "corta1" is six characters, below the minimum, so CreaAdmin refuses even though both
        // fields match.
        var vm = new FirstRunViewModel { CircoloTesto = "C", Password = "corta1", ConfermaPassword = "corta1", InformativaAccettata = true };
        Assert.False(vm.CreaAdmin());
        vm.Password = PasswordBuona;
        vm.ConfermaPassword = PasswordBuona + "x";
        Assert.False(vm.CreaAdmin());
        // A mismatched confirmation gets its own message.
        Assert.Equal("Le due password non coincidono", vm.MessaggioErrore);
        // Neither refusal created the database file, so validation runs before anything is
        // written.
        Assert.False(File.Exists(App.PercorsoDatabase));
        Assert.False(new FirstRunViewModel { CircoloTesto = "C", Password = "a", ConfermaPassword = "a" }.PuoConfermare);
    }

    [Fact]
    public void Login_RiuscitoImpostaSessioneEUltimoAccesso_ErratoDaIlMessaggio()
    {
        Ambiente.NuovoDatabase();
        CreaUtente("mario");

        // The username is padded and in upper case, yet it later matches "mario", so the login
        // trims it and ignores case.
        var vm = new LoginViewModel { Username = " MARIO ", Password = "sbagliata1" };
        // A wrong password fails with a message that does not say which field was wrong.
        Assert.False(vm.ProvaLogin());
        Assert.Equal("Nome utente o password non validi", vm.MessaggioErrore);

        vm.Password = PasswordBuona;
        // The same view model with the right password succeeds and clears the earlier error.
        Assert.True(vm.ProvaLogin());
        Assert.Null(vm.MessaggioErrore);
        Assert.Equal("mario", SessionService.UtenteCorrente!.Username);
        // Success sets the session user and stamps UltimoAccesso on the stored row.
        Assert.NotNull(new UtenteRepository().PerUsername("mario")!.UltimoAccesso);
        var log = LogRepository.UltimiN().ToList();
        // Both the failure and the success reach the access log.
        Assert.Contains(log, l => l.Azione == TipoAzione.LoginFallito);
        Assert.Contains(log, l => l.Azione == TipoAzione.Login);
    }

    [Fact]
    public void Login_BloccoDopoCinqueErrori_AncheConLaPasswordGiusta_PassataLaFinestraSiRiparteDaUno()
    {
        Ambiente.NuovoDatabase();
        CreaUtente("bloccato");
        // Blank credentials are refused without counting.
        for (int i = 0; i < 6; i++) AuthService.ProvaLogin("bloccato", "", out _);
        // Six blank attempts would be over the limit, but the right password still works, which
        // shows they were not counted.
        Assert.Equal(RisultatoLogin.Ok, AuthService.ProvaLogin("bloccato", PasswordBuona, out _));

        // Five wrong passwords under a differently cased username all count against the same user.
        for (int i = 0; i < 5; i++)
            Assert.Equal(RisultatoLogin.CredenzialiErrate, AuthService.ProvaLogin("Bloccato", "errata123", out _));
        // Once the limit is reached, even the right password is refused with TroppiTentativi.
        Assert.Equal(RisultatoLogin.TroppiTentativi, AuthService.ProvaLogin("bloccato", PasswordBuona, out _));

        // Ten minutes later one wrong recovery code counts as the first failure, not the sixth.
        var tentativi = (Dictionary<string, (int Conto, DateTime Inizio)>)typeof(AuthService)
            .GetField("Tentativi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
        // The private static Tentativi dictionary is reached by reflection. The count stays at 5,
        // but the window start is moved 11 minutes back, so it has expired without waiting.
        tentativi["bloccato"] = (5, DateTime.UtcNow.AddMinutes(-11));
        // This wrong code restarts the count at 1 because the window has expired; a count of 6
        // would block the next login.
        Assert.False(AuthService.RecuperaPassword("bloccato", "AAAA-AAAA-AA", "Nuova12345"));
        // One failure is under the limit, so the right password logs in.
        Assert.Equal(RisultatoLogin.Ok, AuthService.ProvaLogin("bloccato", PasswordBuona, out _));
    }

    [Fact]
    public void Login_UtenteDisattivato_SoloConLaPasswordGiusta()
    {
        Ambiente.NuovoDatabase();
        var u = CreaUtente("spento", Ruolo.Operatore);
        new UtenteRepository().ImpostaAttivo(u.Id, false);
        // A disabled account with a wrong password looks like any bad credentials; only the right
        // password reveals that it is disabled.
        Assert.Equal(RisultatoLogin.CredenzialiErrate, AuthService.ProvaLogin("spento", "errata123", out _));
        Assert.Equal(RisultatoLogin.UtenteDisattivato, AuthService.ProvaLogin("spento", PasswordBuona, out var utente));
        // No user comes out of a disabled login.
        Assert.Null(utente);
    }

    [Fact]
    public void RecuperoPassword_CodiceMonousoEPasswordDebole()
    {
        Ambiente.NuovoDatabase();
        var u = CreaUtente("smemorato");
        // Before any code has been generated, every code is rejected.
        Assert.False(AuthService.RecuperaPassword("smemorato", "AAAA-AAAA-AA", "Nuova12345"));

        // The code is tied to the user's Id.
        string codice = AuthService.GeneraCodiceRecupero(u.Id);
        // The code has two groups of four characters and one of two, from an alphabet without I,
        // O, 0 and 1.
        Assert.Matches("^[A-HJ-NP-Z2-9]{4}-[A-HJ-NP-Z2-9]{4}-[A-HJ-NP-Z2-9]{2}$", codice);
        // A weak new password throws after the code is verified, and the code stays usable.
        Assert.Throws<ArgumentException>(() => AuthService.RecuperaPassword("smemorato", codice, "debole"));
        // The same verified code with a strong password succeeds.
        Assert.True(AuthService.RecuperaPassword("smemorato", codice, "Nuova12345"));
        // Reusing the code fails, so it works only once.
        Assert.False(AuthService.RecuperaPassword("smemorato", codice, "Altra12345"));
        // Logging in with the new password confirms the change.
        Assert.Equal(RisultatoLogin.Ok, AuthService.ProvaLogin("smemorato", "Nuova12345", out _));
    }

    /// <summary>
    /// Each row gives a password, whether it should pass, and a fragment the error must contain,
    /// compared ignoring case; accented letters count as letters.
    /// </summary>
    [Theory]
    [InlineData("", false, "vuota")]
    [InlineData("abc1", false, "8")]
    [InlineData("12345678", false, "lettera")]
    [InlineData("abcdefgh", false, "cifra")]
    [InlineData("àèìòùé12", true, null)]
    public void RobustezzaPassword(string password, bool valida, string? frammento)
    {
        var (ok, errore) = PasswordService.ControllaRobustezza(password);
        Assert.Equal(valida, ok);
        if (frammento != null) Assert.Contains(frammento, errore!, StringComparison.OrdinalIgnoreCase);
        // For every sample, Verifica against a string that is not a stored hash returns false
        // instead of throwing.
        Assert.False(PasswordService.Verifica(password, "non-un-hash"));
    }

    [Fact]
    public void Utenti_NuovoERinominatoDuplicatiUltimoAdminEPaginazioneDelLog()
    {
        Ambiente.NuovoDatabase();
        var admin = CreaUtente("admin");
        // The admin becomes the session user, which the self-deactivation check below relies on.
        SessionService.Imposta(admin);

        // A null user means a new account; IndiceRuolo 1 gives Operatore, as the next assertion
        // shows.
        var nuovo = new DialogoUtenteViewModel(null) { Username = "lettore", Password = PasswordBuona, ConfermaPassword = PasswordBuona, IndiceRuolo = 1 };
        Assert.True(nuovo.Salva(), nuovo.MessaggioErrore);
        Assert.Equal(Ruolo.Operatore, new UtenteRepository().PerUsername("lettore")!.Ruolo);
        // Usernames must be unique regardless of case.
        var doppio = new DialogoUtenteViewModel(null) { Username = "LETTORE", Password = PasswordBuona, ConfermaPassword = PasswordBuona };
        Assert.False(doppio.Salva());
        Assert.Equal("Esiste gia' un utente con questo username", doppio.MessaggioErrore);

        // Demoting the only active Admin is refused.
        var declassa = new DialogoUtenteViewModel(admin) { IndiceRuolo = 1 };
        Assert.False(declassa.Salva());
        Assert.Equal("Non puoi togliere l'ultimo Admin attivo", declassa.MessaggioErrore);
        // Renaming to "Admin" clashes with "admin", so renames are also checked without case.
        var rinomina = new DialogoUtenteViewModel(new UtenteRepository().PerUsername("lettore")) { Username = "Admin" };
        Assert.False(rinomina.Salva());
        Assert.Equal("Esiste gia' un utente con questo username", rinomina.MessaggioErrore);

        var vm = new UtentiViewModel();
        // ImpostaAttivo returns an error string, or null on success; the session user cannot
        // disable their own account.
        Assert.Equal("Non puoi disattivare il tuo stesso account.", vm.ImpostaAttivo(admin, false));
        var lettore = vm.Utenti.Single(u => u.Username == "lettore");
        Assert.Null(vm.ImpostaAttivo(lettore, false));
        // The list shows the change.
        Assert.False(vm.Utenti.Single(u => u.Username == "lettore").Attivo);

        // These 25 entries plus the ones logged earlier give more than 20, the page size.
        for (int i = 0; i < 25; i++) LogRepository.Registra(admin.Id, "admin", TipoAzione.Altro, "riga " + i);
        vm.CaricaLog();
        Assert.Equal(20, vm.LogPagina.Count);
        Assert.True(vm.PuoPaginaSuccessiva);
        vm.PaginaSuccessiva();
        // The second page holds the rest, and with no page after it the total is between 21 and
        // 40.
        Assert.Equal(vm.TotaleLog - 20, vm.LogPagina.Count);
        Assert.False(vm.PuoPaginaSuccessiva);
        Assert.Equal($"Pagina 2 di {vm.TotalePagineLog}", vm.TestoPaginaLog);
    }

    [Fact]
    public void TokenApi_ValidaFinoAlBloccoDeiTentativi()
    {
        Ambiente.NuovoDatabase();
        var u = CreaUtente("telefono");
        // The token is 64 upper-case hex characters, which is 32 bytes.
        string token = ZalbeZo.Api.ApiTokenService.Genera(u);
        Assert.Matches("^[0-9A-F]{64}$", token);
        Assert.Equal(u.Id, ZalbeZo.Api.ApiTokenService.Valida(token)!.Id);
        Assert.Null(ZalbeZo.Api.ApiTokenService.Valida("nessuno"));
        // Failure keys are trimmed and case-folded, so "Tel ", "tel" and "TEL" share one counter.
        for (int i = 0; i < 4; i++) ZalbeZo.Api.ApiTokenService.RegistraTentativoFallito("Tel ");
        // Four failures are under the limit; the fifth reaches it.
        Assert.False(ZalbeZo.Api.ApiTokenService.TroppiTentativi("tel"));
        ZalbeZo.Api.ApiTokenService.RegistraTentativoFallito("tel");
        Assert.True(ZalbeZo.Api.ApiTokenService.TroppiTentativi("TEL"));
        // Resetting lifts the block.
        ZalbeZo.Api.ApiTokenService.ResettaTentativi("tel");
        Assert.False(ZalbeZo.Api.ApiTokenService.TroppiTentativi("tel"));
    }
}
