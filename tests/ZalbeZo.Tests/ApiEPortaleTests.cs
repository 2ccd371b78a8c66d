/*
 * The phone's HTTP API on loopback, and the members' portal published to a local git remote.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using ZalbeZo.Api;
using ZalbeZo.Data;
using ZalbeZo.Models;

namespace ZalbeZo.Tests;

/// <summary>
/// Starts the phone API server on loopback and drives it with HttpClient, then publishes the
/// members' portal into local git repositories made with the git command line. The API test checks
/// the refusal without a token, token login, an authorized event list and the login lockout. Its
/// finally block resets the counter and stops the server so later tests start clean. The portal
/// tests decrypt the pushed files the way the page does, and check both what gets published and
/// that a wrong target folder is left untouched.
/// </summary>
public class ApiEPortaleTests
{
    [Fact]
    public async Task ApiMobile_LoginBloccoEdEventiConToken()
    {
        Ambiente.NuovoDatabase();
        new UtenteRepository().Crea("telefono", "Segreta123", Ruolo.Operatore);
        // Uses the first event type from the seeded schema.
        long tipo = new TipoEventoRepository().Elenca().First().Id;
        // The event gives the authorized request something to return.
        new EventoRepository().Crea(new Evento { TipoEventoId = tipo, Titolo = "Field day", DataInizio = DateTime.Today, DataFine = DateTime.Today });

        // The address is read before the server starts, to get the port the client targets.
        Assert.StartsWith("http://", MobileApiServer.IndirizzoCompleto);
        MobileApiServer.Avvia();
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://localhost:{new Uri(MobileApiServer.IndirizzoCompleto).Port}/") };
            // The event list is refused without a token.
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("api/v1/eventi")).StatusCode);

            var ok = await http.PostAsJsonAsync("api/v1/login", new { username = "telefono", password = "Segreta123" });
            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            var login = await ok.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal("Operatore", login.GetProperty("ruolo").GetString());

            var richiesta = new HttpRequestMessage(HttpMethod.Get, "api/v1/eventi");
            // The token from the login reply goes into a Bearer header.
            richiesta.Headers.Authorization = new AuthenticationHeaderValue("Bearer", login.GetProperty("token").GetString());
            var eventi = await (await http.SendAsync(richiesta)).Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal("Field day", eventi[0].GetProperty("titolo").GetString());
            // Serving API requests does not set the desktop session user.
            Assert.Null(SessionService.UtenteCorrente);

            // Five wrong passwords each get 401; the sixth request gets 429 even with the right
            // password.
            for (int i = 0; i < 5; i++)
                Assert.Equal(HttpStatusCode.Unauthorized,
                    (await http.PostAsJsonAsync("api/v1/login", new { username = "telefono", password = "errata" })).StatusCode);
            Assert.Equal(HttpStatusCode.TooManyRequests,
                (await http.PostAsJsonAsync("api/v1/login", new { username = "telefono", password = "Segreta123" })).StatusCode);
        }
        finally
        {
            // The attempt counters are static, so resetting them here keeps the lockout out of
            // other tests.
            ApiTokenService.ResettaTentativi("telefono");
            await MobileApiServer.FermaAsync();
        }
    }

    /// <summary>
    /// Adds each argument separately, so paths need no quoting. Standard output is read to the end
    /// before waiting, and a non-zero exit fails the test with standard error as the message.
    /// </summary>
    private static string Git(string cartella, params string[] argomenti)
    {
        var psi = new ProcessStartInfo("git") { WorkingDirectory = cartella, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string a in argomenti) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, p.StandardError.ReadToEnd());
        return output;
    }

    /// <summary>Decrypts as index.html does: PBKDF2-SHA256 from the salt, then AES-GCM.</summary>
    private static byte[] DecifraComeLaPagina(byte[] dati, string passphrase)
    {
        // The layout is salt (16 bytes), nonce (12), ciphertext, then tag (16); the key is
        // PBKDF2-SHA256 over the salt with 600,000 iterations, giving 32 bytes.
        byte[] chiave = Rfc2898DeriveBytes.Pbkdf2(passphrase, dati[..16], 600_000, HashAlgorithmName.SHA256, 32);
        // The overhead is 16 + 12 + 16 = 44 bytes, so a 4-byte file is stored as 48.
        byte[] chiaro = new byte[dati.Length - 44];
        // With the wrong passphrase the derived key differs and Decrypt throws a
        // CryptographicException.
        using var aes = new AesGcm(chiave, 16);
        aes.Decrypt(dati[16..28], dati[28..^16], dati[^16..], chiaro);
        return chiaro;
    }

    [Fact]
    public void Portale_PubblicaSoloIFileRecentiCifratiConLaPassphrase()
    {
        Ambiente.NuovoDatabase();
        string cartella = Ambiente.CartellaTemp();
        string remoto = Path.Combine(cartella, "remoto.git"), clone = Path.Combine(cartella, "clone");
        // The bare repository acts as the remote, and the clone is the folder Pubblica writes
        // into; setting an identity lets commits succeed.
        Git(cartella, "init", "-q", "--bare", remoto);
        Git(cartella, "clone", "-q", remoto, clone);
        Git(clone, "config", "user.email", "portale@example.org");
        Git(clone, "config", "user.name", "Portale");

        string file = Path.Combine(cartella, "circolare.pdf");
        File.WriteAllBytes(file, [1, 2, 3, 4]);
        // Dates 30 and 31 days ago sit on either side of the cut-off, and Perso is dated today but
        // its stored file is then deleted.
        DocumentiInterniService.Salva(file, "Circolare", "Avvisi", null, "admin", DateTime.Today.AddDays(-30));
        DocumentiInterniService.Salva(file, "Archivio", "Avvisi", null, "admin", DateTime.Today.AddDays(-31));
        DocumentiInterniService.Salva(file, "Perso", "Avvisi", null, "admin", DateTime.Today);
        var perso = DocumentiInterniService.Elenca().Single(d => d.NomeVisualizzato == "Perso");
        File.Delete(Path.Combine(DocumentiInterniService.CartellaDocumenti, perso.NomeFileSalvato));

        // Publishing commits and pushes to the bare remote; a fresh clone then reads what arrived.
        Assert.Equal(2, PortaleWebService.Pubblica(clone, "frase dei soci"));

        string pubblicato = Path.Combine(cartella, "pubblicato");
        Git(cartella, "clone", "-q", remoto, pubblicato);
        // The page decrypts in the browser with Web Crypto.
        Assert.Contains("crypto.subtle", File.ReadAllText(Path.Combine(pubblicato, "index.html")));
        string allegato = Assert.Single(Directory.GetFiles(Path.Combine(pubblicato, "file")));
        // The single pushed attachment is Circolare's content, and it opens only with the right
        // phrase.
        Assert.Equal([1, 2, 3, 4], DecifraComeLaPagina(File.ReadAllBytes(allegato), "frase dei soci"));
        Assert.ThrowsAny<CryptographicException>(() => DecifraComeLaPagina(File.ReadAllBytes(allegato), "altra frase"));

        var elenco = JsonDocument.Parse(DecifraComeLaPagina(File.ReadAllBytes(Path.Combine(pubblicato, "elenco.bin")), "frase dei soci")).RootElement;
        // The encrypted list still names all three documents.
        Assert.Equal(3, elenco.GetArrayLength());
        var circolare = elenco.EnumerateArray().Single(v => v.GetProperty("nome").GetString() == "Circolare");
        // Each entry links to its encrypted file and gives a download name made from the display
        // name plus the original extension.
        Assert.Equal("file/" + Path.GetFileName(allegato), circolare.GetProperty("file").GetString());
        Assert.Equal("Circolare.pdf", circolare.GetProperty("nomeFile").GetString());
    }

    [Fact]
    public void Portale_CartellaFuoriDalRepoIntattaESenzaRemotoIlPushFallisce()
    {
        Ambiente.NuovoDatabase();
        string clone = Ambiente.CartellaTemp();
        // This repository has no remote.
        Git(clone, "init", "-q");
        Git(clone, "config", "user.email", "portale@example.org");
        Git(clone, "config", "user.name", "Portale");

        // Creates a folder named file inside a subfolder, holding the user's own notes.
        string appunti = Path.Combine(clone, "sotto", "file", "appunti.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(appunti)!);
        File.WriteAllText(appunti, "mie note");
        // Publishing into a subfolder fails at a git rev-parse check.
        var errore = Assert.Throws<InvalidOperationException>(() => PortaleWebService.Pubblica(Path.Combine(clone, "sotto"), "frase"));
        Assert.StartsWith("git rev-parse", errore.Message);
        // The notes survive, and the subfolder still holds only its own folder.
        Assert.True(File.Exists(appunti));
        Assert.Single(Directory.GetFileSystemEntries(Path.Combine(clone, "sotto")));

        // At the repository root, publishing fails because there is no remote.
        Assert.Throws<InvalidOperationException>(() => PortaleWebService.Pubblica(clone, "frase"));
    }
}
