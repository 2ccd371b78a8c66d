/*
 * Cash book, mail register with its encrypted attachments, internal documents and the home page.
 */
using System.IO.Compression;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Tests;

public class SegreteriaTests
{
    [Fact]
    public void PrimaNota_MovimentiSaldoETotali()
    {
        Ambiente.NuovoDatabase();
        int anno = DateTime.Today.Year;
        var entrata = new DialogoMovimentoContabileViewModel { ImportoTesto = "12,50", Categoria = " " };
        Assert.False(entrata.Salva());
        entrata.Categoria = " Quote ";
        entrata.ImportoTesto = "-5";
        Assert.False(entrata.Salva());
        Assert.Equal("Inserisci un importo valido maggiore di zero", entrata.MessaggioErrore);
        // A comma is read as the decimal separator, so "12,50" becomes 12.5.
        entrata.ImportoTesto = "12,50";
        Assert.True(entrata.Salva(), entrata.MessaggioErrore);
        Assert.True(new DialogoMovimentoContabileViewModel { EUscita = true, ImportoTesto = "1234,5", Categoria = "Affitto" }.Salva());
        // A movement from last year stays out of this year's totals, but its year is added to the
        // list of years.
        Assert.True(new DialogoMovimentoContabileViewModel { Data = new DateTime(anno - 1, 6, 1), ImportoTesto = "1", Categoria = "Vecchio" }.Salva());

        var vm = new PrimaNotaViewModel();
        vm.SalvaSaldoIniziale(2000m);
        // Final balance is 2000 + 12.5 − 1234.5 = 778.
        Assert.Equal((2000m, 12.5m, 1234.5m, 778m), (vm.SaldoIniziale, vm.TotaleEntrate, vm.TotaleUscite, vm.SaldoFinale));
        // Years are listed newest first.
        Assert.Equal([anno, anno - 1], vm.AnniDisponibili);
        // An outflow is shown negative, with a dot between thousands and a comma before the
        // decimals.
        Assert.Equal("-1.234,50 €", vm.Movimenti.Single(m => m.Categoria == "Affitto").ImportoTesto);

        vm.Elimina(vm.Movimenti.Single(m => m.Categoria == "Affitto"));
        // Removing the outflow leaves 2000 + 12.5 = 2012.5.
        Assert.Equal(2012.5m, vm.SaldoFinale);

        string pdf = Path.Combine(Ambiente.CartellaTemp(), "primanota.pdf");
        PdfExportService.EsportaPrimaNota(anno, vm.SaldoIniziale, vm.Movimenti.ToList(), pdf);
        Assert.Equal(1, Pdf.Pagine(pdf));
    }

    [Fact]
    public void Protocollo_NumerazionePerAnnoEAllegatoCifrato()
    {
        Ambiente.NuovoDatabase();
        string cartella = Ambiente.CartellaTemp();
        string originale = Path.Combine(cartella, "Nota prefettura.pdf");
        // These bytes let the test check the round trip through encryption byte for byte.
        byte[] contenuto = [37, 80, 68, 70, 0, 1, 2, 250];
        File.WriteAllBytes(originale, contenuto);

        var senzaOggetto = new DialogoProtocolloViewModel { MittenteDestinatario = "Prefettura" };
        senzaOggetto.ScegliFile(originale);
        Assert.False(senzaOggetto.Salva());
        // A rejected save must not even create the attachment folder, so nothing is encrypted
        // before the entry passes its checks.
        Assert.False(Directory.Exists(ProtocolloAllegatiService.CartellaAllegati));

        var vm = new DialogoProtocolloViewModel { Oggetto = "Nota", MittenteDestinatario = "Prefettura" };
        vm.ScegliFile(originale);
        Assert.True(vm.Salva(), vm.MessaggioErrore);
        Assert.True(new DialogoProtocolloViewModel { Oggetto = "Risposta", MittenteDestinatario = "Prefettura", EUscita = true }.Salva());
        Assert.True(new DialogoProtocolloViewModel { Data = new DateTime(2020, 1, 1), Oggetto = "Vecchia", MittenteDestinatario = "X" }.Salva());

        var registro = new ProtocolloViewModel();
        // Only entries of the current year appear, numbered from 1 within that year. The entry
        // dated 2020 is not among them.
        Assert.Equal(["1/" + DateTime.Today.Year, "2/" + DateTime.Today.Year], registro.Voci.Select(v => v.NumeroTesto));
        var voce = registro.Voci[0];
        Assert.True(voce.HaAllegato);
        // The stored copy differs from the original because it is kept encrypted.
        Assert.NotEqual(contenuto, File.ReadAllBytes(Path.Combine(ProtocolloAllegatiService.CartellaAllegati, voce.NomeFileAllegato!)));

        string aperto = ProtocolloAllegatiService.DecifraInTemp(voce.NomeFileAllegato!, voce.NomeOriginaleAllegato);
        // Decryption restores the original file name as well as the content.
        Assert.Equal("Nota prefettura.pdf", Path.GetFileName(aperto));
        Assert.Equal(contenuto, File.ReadAllBytes(aperto));
        ProtocolloAllegatiService.PuliziaCartellaTemp();
        Assert.False(File.Exists(aperto));
        // A second cleanup on an already emptied folder must not throw.
        ProtocolloAllegatiService.PuliziaCartellaTemp();

        // An edit without a new file keeps the attachment.
        var modifica = new DialogoProtocolloViewModel(voce) { Oggetto = "Nota rivista" };
        Assert.True(modifica.Salva());
        Assert.Equal(voce.NomeFileAllegato, new ProtocolloViewModel().Voci[0].NomeFileAllegato);

        // The documents backup carries it under PROTOCOLLO/ and the restore puts it back.
        Assert.True(BackupService.EseguiBackupDocumentiSeNecessario());
        // There is exactly one backup, and its only entry is the encrypted attachment under
        // PROTOCOLLO/.
        string zip = BackupService.ElencoBackupDocumenti().Single().FullName;
        using (var archivio = ZipFile.OpenRead(zip))
            Assert.Equal("PROTOCOLLO/" + voce.NomeFileAllegato, archivio.Entries.Single().FullName);
        // After the folder is deleted, the restore has to bring back a file that still decrypts to
        // the original bytes.
        Directory.Delete(ProtocolloAllegatiService.CartellaAllegati, true);
        BackupService.RipristinaDocumenti(zip);
        Assert.Equal(contenuto, File.ReadAllBytes(ProtocolloAllegatiService.DecifraInTemp(voce.NomeFileAllegato!, voce.NomeOriginaleAllegato)));
    }

    [Fact]
    public void DocumentiInterni_SalvaModificaSostitutoIlleggibileApreInviaElimina()
    {
        Ambiente.NuovoDatabase();
        string cartella = Ambiente.CartellaTemp();
        string file = Path.Combine(cartella, "Verbale assemblea.pdf");
        File.WriteAllText(file, "verbale");
        var dialogo = new DialogoDocumentoInternoViewModel(file);
        // The display name comes from the file name without its extension.
        Assert.Equal("Verbale assemblea", dialogo.NomeVisualizzato);
        // Validation fails until a category is set.
        Assert.False(dialogo.Valida());
        dialogo.Categoria = "Verbali";
        Assert.True(dialogo.Valida());
        DocumentiInterniService.Salva(dialogo.PercorsoFile, dialogo.NomeVisualizzato!, dialogo.Categoria, null, "admin", DateTime.Today);

        var vm = new DocumentiInterniViewModel();
        var doc = Assert.Single(vm.Documenti);
        // The stored file gets 32 hex digits and .enc, not the original name.
        Assert.Matches("^[0-9a-f]{32}\\.enc$", doc.NomeFileSalvato);
        DocumentiInterniService.Aggiorna(doc, "Verbale a/b", "Verbali", "firmato", null, null);
        // A slash in the new name becomes an underscore in the decrypted file's name, and the .pdf
        // extension is kept.
        Assert.Equal("Verbale a_b.pdf", Path.GetFileName(DocumentiInterniService.DecifraInCartella(doc, cartella)));
        // A replacement that cannot be read leaves the stored document as it was.
        string sostituto = Path.Combine(cartella, "Sostituto.pdf");
        File.WriteAllText(sostituto, "nuovo");
        // Opening the replacement with no sharing makes it unreadable, so the update has to fail
        // with an IOException.
        using (new FileStream(sostituto, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.ThrowsAny<IOException>(() => DocumentiInterniService.Aggiorna(doc, "Verbale a/b", "Verbali", "firmato", sostituto, null));
        Assert.Equal("verbale", File.ReadAllText(DocumentiInterniService.DecifraInCartella(doc, cartella)));

        DisponibilitaTests.CreaSocio("Rossi");
        var whatsapp = new DialogoInvioWhatsAppDocumentoViewModel(doc);
        // The only member is selected by default.
        Assert.True(Assert.Single(whatsapp.Radioamatori).Selezionato);
        string messaggio = PromemoriaService.ComponiMessaggioDocumento(whatsapp.Radioamatori[0].Radioamatore, doc);
        // The message keeps the display name as written, slash included.
        Assert.Contains("Verbale a/b", messaggio);
        Assert.Contains("firmato", messaggio);

        vm.Elimina(doc);
        Assert.Empty(vm.Documenti);
        // Deleting the document also removes its encrypted file from the documents folder.
        Assert.Empty(Directory.GetFiles(DocumentiInterniService.CartellaDocumenti));
    }

    [Fact]
    public void Home_SeiSettimaneEventiEComunicazioniAttive()
    {
        Ambiente.NuovoDatabase();
        // A new database already holds event types, so the first one is taken.
        long tipo = new TipoEventoRepository().Elenca().First().Id;
        var eventi = new EventoRepository();
        eventi.Crea(new Evento { TipoEventoId = tipo, Titolo = "Oggi", DataInizio = DateTime.Today, DataFine = DateTime.Today });
        eventi.Crea(new Evento { TipoEventoId = tipo, Titolo = "Tra due mesi", DataInizio = DateTime.Today.AddMonths(2), DataFine = DateTime.Today.AddMonths(2) });
        string file = Path.Combine(Ambiente.CartellaTemp(), "a.pdf");
        File.WriteAllText(file, "x");
        // A document saved 15 days ago still counts as an active notice, while one from 16 days
        // ago does not.
        DocumentiInterniService.Salva(file, "Recente", "Avvisi", null, "admin", DateTime.Today.AddDays(-15));
        DocumentiInterniService.Salva(file, "Vecchia", "Avvisi", null, "admin", DateTime.Today.AddDays(-16));

        var vm = new HomeViewModel();
        // The home calendar shows six weeks of seven days, and today's event has to appear on
        // today's cell.
        Assert.Equal(6, vm.Settimane.Count);
        Assert.All(vm.Settimane, s => Assert.Equal(7, s.Giorni.Count));
        Assert.Contains(vm.Settimane.SelectMany(s => s.Giorni), g => g.Data == DateTime.Today && g.Eventi.Any(e => e.Titolo == "Oggi"));
        // An event two months ahead falls within the three-month list of upcoming events.
        Assert.Contains(vm.EventiProssimi3Mesi, e => e.Titolo == "Tra due mesi");
        Assert.Equal(["Recente"], vm.ComunicazioniAttive.Select(d => d.NomeVisualizzato));
    }
}
