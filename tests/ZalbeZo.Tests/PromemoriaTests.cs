/*
 * Reminders to members: the weekly shifts with their PDF and message, the e-mail through the app's
 * SMTP settings to a local fake server, the WhatsApp link handed to the shell, and the contact
 * checks the callers make.
 */
using netDumbster.smtp;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Tests;

public class PromemoriaTests
{
    /// <summary>
    /// A fixed Monday keeps the week, the slots and the message text independent of the day the
    /// tests run.
    /// </summary>
    private static readonly DateTime Lunedi = new(2027, 5, 3);

    [Fact]
    public void TurniSettimana_SalvatiERicorrentiInOrdineSenzaDoppioni_PdfEMessaggio()
    {
        Ambiente.NuovoDatabase();
        // The club name is set so the message can be checked to contain it.
        ImpostazioniService.ImpostaCircolo("ARI Prova");
        var mario = DisponibilitaTests.CreaSocio("Rossi", "Mario", consensoColleghi: true);
        var anna = DisponibilitaTests.CreaSocio("Bianchi", "Anna");
        var disp = new DisponibilitaRepository();
        disp.Aggiungi(mario.Id, Lunedi.AddDays(2).AddHours(18));
        // This slot is also produced by the recurrence created below, so it must appear only once.
        disp.Aggiungi(mario.Id, Lunedi.AddHours(9));          // also from the recurrence
        disp.Aggiungi(mario.Id, Lunedi.AddDays(7).AddHours(9)); // next week
        DisponibilitaTests.CreaRicorrenza(mario, Lunedi.AddDays(-14), 9, 11);
        disp.Aggiungi(anna.Id, Lunedi.AddHours(10));

        var turni = PromemoriaService.TurniSettimana(mario.Id, Lunedi);
        // Slots come back in time order. The next week's slot and Anna's slot are left out.
        Assert.Equal([Lunedi.AddHours(9), Lunedi.AddHours(10), Lunedi.AddDays(2).AddHours(18)], turni.Select(t => t.InizioSlot));

        string pdf = PromemoriaService.GeneraPdfSettimana(mario, Lunedi, turni, usaGruppo: true);
        // Generated PDFs go under the temporary folder, which the cleanup at the end removes.
        Assert.StartsWith(PromemoriaService.CartellaPdfTemporanei, pdf);
        Assert.Equal(1, Pdf.Pagine(pdf));

        string testo = PromemoriaService.ComponiMessaggio(mario, Lunedi, Lunedi.AddDays(6));
        Assert.Contains("Mario", testo);
        Assert.Contains("03/05–09/05", testo);
        // Consecutive slots on the same day are listed one after another, separated by a comma.
        Assert.Contains("09:00-10:00, 10:00-11:00", testo);
        Assert.Contains("18:00-19:00", testo);
        Assert.Contains("ARI Prova", testo);

        PromemoriaService.PuliziaCartellaPdf();
        Assert.False(Directory.Exists(PromemoriaService.CartellaPdfTemporanei));
        // The second cleanup runs on a folder that no longer exists and must not throw.
        PromemoriaService.PuliziaCartellaPdf();
    }

    [Fact]
    public void PromemoriaEvento_PdfPerDestinatarioEMessaggio()
    {
        Ambiente.NuovoDatabase();
        var mario = DisponibilitaTests.CreaSocio("Rossi", "Mario");
        var anna = DisponibilitaTests.CreaSocio("Bianchi", "Anna");
        var ev = new Evento { Id = 7, Titolo = "Fiera", TipoEventoNome = "Assistenza", Luogo = "Pordenone",
            DataInizio = Lunedi, DataFine = Lunedi.AddDays(1) };
        string a = PromemoriaService.GeneraPdfPartecipantiEvento(ev, mario, [mario, anna], usaGruppo: true);
        string b = PromemoriaService.GeneraPdfPartecipantiEvento(ev, anna, [mario, anna], usaGruppo: false);
        // Each recipient gets a separate file, so two recipients give two paths.
        Assert.NotEqual(a, b);
        Assert.Equal(1, Pdf.Pagine(a));

        string testo = PromemoriaService.ComponiMessaggioEvento(anna, ev);
        Assert.Contains("Anna", testo);
        Assert.Contains("Fiera", testo);
        Assert.Contains("Assistenza", testo);
        Assert.Contains(ev.PeriodoTesto, testo);
        Assert.Contains("Pordenone", testo);
    }

    [Fact]
    public async Task Email_InviaIlDocumentoAiSociTramiteLeImpostazioniSmtp()
    {
        Ambiente.NuovoDatabase();
        // netDumbster receives mail on a random loopback port. The port is passed to the app
        // through its SMTP settings.
        using var server = Configuration.Configure().WithRandomPort().WithAddress(System.Net.IPAddress.Loopback).Build();
        ImpostazioniService.ImpostaEmailCircolo("circolo@example.org");
        ImpostazioniService.ImpostaSmtpHost("localhost");
        ImpostazioniService.ImpostaSmtpPorta(server.Configuration.Port.ToString());
        // Sender, host and port are set, but the service does not count as configured until a
        // password is saved.
        Assert.False(EmailSmtpService.Configurato);
        SmtpPasswordService.Salva("pw");
        Assert.True(EmailSmtpService.Configurato);

        DisponibilitaTests.CreaSocio("Rossi", "Mario", email: "mario@example.org");
        DisponibilitaTests.CreaSocio("Verdi", "Anna", email: "anna@example.org");
        // This member has no address, so only two recipients are expected below.
        DisponibilitaTests.CreaSocio("Neri", "Senza");
        string file = Path.Combine(Ambiente.CartellaTemp(), "circolare.pdf");
        File.WriteAllText(file, "circolare");
        DocumentiInterniService.Salva(file, "Circolare", "Avvisi", "Leggere", "admin");
        var vm = new DialogoInvioEmailMultiploViewModel(DocumentiInterniService.Elenca().Single());
        // The body sent to many members has no personal greeting, but it names the document.
        Assert.DoesNotContain("Ciao", vm.Corpo);
        Assert.Contains("Circolare", vm.Corpo);

        var destinatari = vm.Destinatari.Where(d => d.Selezionato).Select(d => d.Radioamatore.Email!).ToList();
        // The stored document is decrypted into the temporary folder so it can go out as the
        // attachment.
        string allegato = DocumentiInterniService.DecifraInCartella(vm.Documento, PromemoriaService.CartellaPdfTemporanei);
        await EmailSmtpService.InviaAsync(destinatari, vm.Oggetto, vm.Corpo, allegato);

        // Two recipients go in Bcc, so the message names neither; one alone goes in To.
        Assert.Equal(["anna@example.org", "mario@example.org"], destinatari.Order());
        var ricevuta = Assert.Single(server.ReceivedEmail);
        Assert.DoesNotContain("To:", ricevuta.Data);
        Assert.Equal("Circolare", ricevuta.Subject);
        // Once the sender's address is removed, no member address is left in the raw message,
        // because both were sent as Bcc.
        Assert.DoesNotContain("example.org", ricevuta.Data.Replace("circolo@example.org", ""));
        // Upper and lower case are made equal before searching, so the check accepts either
        // spelling of the attachment name.
        Assert.Contains("circolare.pdf", ricevuta.Data.Replace("Circolare.pdf", "circolare.pdf"));

        await EmailSmtpService.InviaAsync(["mario@example.org"], "Solo", "testo");
        // With a single recipient, the address appears in the To header.
        Assert.Contains("To: mario@example.org", server.ReceivedEmail.Single(m => m.Subject == "Solo").Data);
    }

    [Fact]
    public void WhatsApp_ApreIlLinkConNumeroInternazionaleETesto()
    {
        string cartella = Ambiente.CartellaTemp();
        string registro = Path.Combine(cartella, "aperti.txt");
        // Fake xdg-open and explorer.exe scripts each append their name and arguments to a log
        // file. Prepending their folder to PATH makes the process starts find them first.
        foreach (string comando in new[] { "xdg-open", "explorer.exe" })
        {
            string script = Path.Combine(cartella, comando);
            File.WriteAllText(script, $"#!/bin/sh\necho \"{comando} $*\" >> '{registro}'\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }
        string path = Environment.GetEnvironmentVariable("PATH")!;
        Environment.SetEnvironmentVariable("PATH", cartella + ":" + path);
        try
        {
            PromemoriaService.ApriWhatsApp("+39 333 123 4567", "Ciao Mario & co", "/tmp/turni.pdf");
            PromemoriaService.ApriWhatsApp("333 7654321", "ok", null);
            // The launched processes run on their own, so the test waits up to 5 seconds, 50 × 100
            // ms, for three log lines: two links and one file selection.
            for (int i = 0; i < 50 && (!File.Exists(registro) || File.ReadAllLines(registro).Length < 3); i++) Thread.Sleep(100);
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }

        string[] righe = File.ReadAllLines(registro);
        // The number "+39 333 123 4567" loses its plus and spaces and becomes 393331234567. In the
        // text, the space is encoded as %20 and the & as %26.
        Assert.Contains("xdg-open https://wa.me/393331234567?text=Ciao%20Mario%20%26%20co", righe);
        // The PDF path is handed to explorer.exe with /select.
        Assert.Contains("explorer.exe /select,/tmp/turni.pdf", righe);
        // A number with no country prefix gets 39 in front, so "333 7654321" becomes 393337654321.
        // The null PDF opens no file window.
        Assert.Contains("xdg-open https://wa.me/393337654321?text=ok", righe);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("  ", false)]
    [InlineData("12345", false)]
    [InlineData("+39 333 1234567", true)]
    public void TelefonoValido(string? telefono, bool valido) => Assert.Equal(valido, PromemoriaService.TelefonoValido(telefono));

    [Theory]
    [InlineData(null, false)]
    [InlineData("mario@", false)]
    [InlineData(" mario@example.org ", true)]
    public void EmailValida(string? email, bool valida) => Assert.Equal(valida, PromemoriaService.EmailValida(email));
}
