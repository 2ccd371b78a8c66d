/*
 * Club events: single and recurring events saved through the event dialog, the occurrences that
 * RicorrenzeEventoService generates, deleting a rule, event types, participants and MIMIT.
 */
using System.Buffers.Binary;
using PdfSharp.Fonts;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Tests;

public class EventiTests
{
    /// <summary>
    /// Occurrences are expected up to three months from today, the limit the recurrence tests check
    /// against. The value is computed once, when the class is first used.
    /// </summary>
    private static readonly DateTime Orizzonte = DateTime.Today.AddMonths(3);

    /// <summary>
    /// Builds a new EventiViewModel on each call, so it reads what the database holds at that
    /// moment. It keeps only the events with the given title, ordered by start.
    /// </summary>
    private static List<Evento> Occorrenze(string titolo)
        => new EventiViewModel().Eventi.Where(e => e.Titolo == titolo).OrderBy(e => e.DataInizio).ToList();

    /// <summary>
    /// Yields every day from dal to al, both ends included. It is used to compute by hand which
    /// days a rule should produce.
    /// </summary>
    private static IEnumerable<DateTime> Giorni(DateTime dal, DateTime al)
    {
        for (var d = dal; d <= al; d = d.AddDays(1)) yield return d;
    }

    [Fact]
    public void EventoSingolo_ControlliESalvataggio()
    {
        Ambiente.NuovoDatabase();
        // A title made only of spaces is rejected, like an end date before the start and a minimum
        // that is not a number.
        var vm = new DialogoEventoViewModel { Titolo = " ", DataInizio = DateTime.Today, DataFine = DateTime.Today };
        Assert.False(vm.Salva());
        vm.Titolo = " Contest ";
        vm.DataFine = DateTime.Today.AddDays(-1);
        Assert.False(vm.Salva());
        vm.DataFine = DateTime.Today.AddDays(1);
        vm.MinPartecipantiTesto = "tre";
        Assert.False(vm.Salva());
        vm.MinPartecipantiTesto = "3";
        vm.Luogo = " ";
        Assert.True(vm.Salva(), vm.MessaggioErrore);

        var ev = Assert.Single(new EventiViewModel().Eventi);
        // With no participants and a minimum of 3, the text reads "0/3" and the event counts as
        // under its minimum.
        Assert.Equal(("Contest", (string?)null, 3, "0/3", true), (ev.Titolo, ev.Luogo, ev.MinPartecipanti, ev.TestoPartecipanti, ev.SottoMinimo));
    }

    [Fact]
    public void RicorrenzaSettimanale_OccorrenzeFinoAll_OrizzonteSenzaDoppioni()
    {
        Ambiente.NuovoDatabase();
        // The rule starts two weeks in the past, so past occurrences must be generated as well as
        // future ones.
        DateTime inizio = DateTime.Today.AddDays(-14);
        var vm = new DialogoEventoViewModel { Titolo = "Riunione", Ricorrente = true, Lun = true, Gio = true,
            DataInizio = inizio, DataFine = inizio, MinPartecipantiTesto = "2" };
        Assert.True(vm.Salva(), vm.MessaggioErrore);

        // Every Monday and Thursday from the start to the horizon, in date order, is the exact
        // list expected.
        var attese = Giorni(inizio, Orizzonte)
            .Where(d => d.DayOfWeek is DayOfWeek.Monday or DayOfWeek.Thursday).ToList();
        var eventi = Occorrenze("Riunione");
        Assert.Equal(attese, eventi.Select(e => e.DataInizio));
        // Each occurrence lasts one day like the first one, and carries the minimum of 2 and the
        // type the dialog had selected.
        Assert.All(eventi, e => Assert.Equal((e.DataInizio, 2, vm.TipoEventoId), (e.DataFine, e.MinPartecipanti, e.TipoEventoId)));
        Assert.All(eventi, e => Assert.NotNull(e.RicorrenzaEventoId));

        // Running the generator a second time must add nothing, so the count stays the same.
        RicorrenzeEventoService.GeneraOccorrenzeMancanti();
        Assert.Equal(attese.Count, Occorrenze("Riunione").Count);
    }

    [Fact]
    public void RicorrenzaMensile_UltimoVenerdiDiDueGiorni()
    {
        Ambiente.NuovoDatabase();
        DateTime inizio = new(DateTime.Today.Year, DateTime.Today.Month, 1);
        // Index 4 for both ordinal and weekday gives the rule the assertion on the next line reads
        // back: the last Friday of each month.
        var vm = new DialogoEventoViewModel { Titolo = "Radioraduno", Ricorrente = true, RipetizioneMensile = true,
            OrdinaleMensileIndice = 4, GiornoMensileIndice = 4, DataInizio = inizio, DataFine = inizio.AddDays(1) };
        Assert.True(vm.Salva(), vm.MessaggioErrore);
        Assert.Equal("Ogni ultimo Venerdi' del mese", new DialogoRicorrenzeEventoViewModel().Ricorrenze.Single().TestoRicorrenza);

        // A Friday is the last of its month when the date seven days later falls in another month.
        // For example, the 24th of a 30-day month is the last Friday, because seven days later is
        // the 1st of the next month.
        var attese = Giorni(inizio, Orizzonte)
            .Where(d => d.DayOfWeek == DayOfWeek.Friday && d.AddDays(7).Month != d.Month).ToList();
        var eventi = Occorrenze("Radioraduno");
        Assert.Equal(attese, eventi.Select(e => e.DataInizio));
        // The two-day length of the first event is repeated on every occurrence.
        Assert.All(eventi, e => Assert.Equal(e.DataInizio.AddDays(1), e.DataFine));
    }

    [Fact]
    public void Ricorrenza_SiFermaAllaDataFine_EliminarlaTogliePoiIFuturi()
    {
        Ambiente.NuovoDatabase();
        DateTime inizio = DateTime.Today.AddDays(-7);
        var vm = new DialogoEventoViewModel { Titolo = "Corso", Ricorrente = true, RipetizioneQuindicinale = true,
            DataInizio = inizio, DataFine = inizio, DataFineRicorrenza = inizio.AddDays(45) };
        Assert.True(vm.Salva(), vm.MessaggioErrore);
        // A fortnightly rule steps 15 days at a time. The end date of start plus 45 is included,
        // giving four occurrences at 0, 15, 30 and 45 days.
        Assert.Equal([inizio, inizio.AddDays(15), inizio.AddDays(30), inizio.AddDays(45)], Occorrenze("Corso").Select(e => e.DataInizio));

        var ricorrenze = new DialogoRicorrenzeEventoViewModel();
        // Deleting the rule keeps only the occurrence at start, which is seven days in the past,
        // and detaches it from the rule. The three later ones go.
        ricorrenze.Elimina(ricorrenze.Ricorrenze.Single());
        var rimasto = Assert.Single(Occorrenze("Corso"));
        Assert.Equal((inizio, (long?)null), (rimasto.DataInizio, rimasto.RicorrenzaEventoId));
    }

    [Fact]
    public void Ricorrenza_SenzaGiorniODataFinePrimaDellInizio()
    {
        Ambiente.NuovoDatabase();
        var vm = new DialogoEventoViewModel { Titolo = "X", Ricorrente = true };
        Assert.False(vm.Salva());
        Assert.Equal("Seleziona almeno un giorno della settimana per la ripetizione", vm.MessaggioErrore);
        vm.Mar = true;
        // The rule would end yesterday, which is before the start, so saving fails again.
        vm.DataFineRicorrenza = DateTime.Today.AddDays(-1);
        Assert.False(vm.Salva());
        // A failed save stores no rule.
        Assert.Empty(new RicorrenzaEventoRepository().Elenca());
    }

    [Fact]
    public void TipiPartecipantiEMimit()
    {
        Ambiente.NuovoDatabase();
        var tipi = new DialogoTipiEventoViewModel { NuovoTipo = " " };
        Assert.False(tipi.Aggiungi());
        tipi.NuovoTipo = "Assistenza";
        // A new database may already hold the "Assistenza" type, so it is added only when missing.
        if (!tipi.Tipi.Any(t => t.Nome == "Assistenza")) Assert.True(tipi.Aggiungi(), tipi.MessaggioErrore);
        tipi.NuovoTipo = "ASSISTENZA";
        // The name check ignores case, so "ASSISTENZA" counts as a duplicate.
        Assert.False(tipi.Aggiungi());

        long assistenza = new MimitViewModel().TrovaTipoAssistenzaId();
        Assert.True(assistenza > 0);
        // The second constructor argument presets the event type, so the event shows up in MIMIT's
        // list of assistance events.
        var vm = new DialogoEventoViewModel(null, assistenza) { Titolo = "Maratona" };
        Assert.True(vm.Salva());
        var ev = Assert.Single(new MimitViewModel().Assistenze);
        // Deleting a type that an event still uses is expected to return a non-null result.
        Assert.NotNull(tipi.Elimina(tipi.Tipi.Single(t => t.Id == assistenza)));

        var mario = DisponibilitaTests.CreaSocio("Rossi");
        var anna = DisponibilitaTests.CreaSocio("Bianchi");
        var partecipanti = new DialogoPartecipantiEventoViewModel(ev);
        // Only Rossi is marked, so only his id may come back from the repository.
        partecipanti.Radioamatori.Single(r => r.Radioamatore.Id == mario.Id).Partecipa = true;
        partecipanti.Salva();
        Assert.Equal([mario.Id], new EventoRepository().PartecipantiDi(ev.Id).Select(r => r.Id));
        Assert.Equal(1, new MimitViewModel().Assistenze.Single().NumPartecipanti);

        string pdf = Path.Combine(Ambiente.CartellaTemp(), "mimit.pdf");
        // Both exports write to the same path, each replacing the last. The MIMIT letter may take
        // more than one page, so it is only required to have at least one; the participant list
        // must fit on one.
        PdfExportService.EsportaComunicazioneMimit(ev, [mario, anna], pdf);
        Assert.True(Pdf.Pagine(pdf) >= 1);
        PdfExportService.EsportaListaPartecipantiEvento(ev, [mario], pdf);
        Assert.Equal(1, Pdf.Pagine(pdf));
    }

    [Fact]
    public void LetteraMimit_CambriaDaUnaRaccoltaTtc()
    {
        // Windows keeps Cambria in cambria.ttc: a collection holding DejaVu Serif stands in for it.
        string cartella = Ambiente.CartellaTemp();
        // The font files are read from a fixed Linux path, so this test needs DejaVu installed
        // there.
        byte[] ttf = File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSerif.ttf");
        // The TrueType collection header is 16 bytes: tag, version, font count of 1, and the
        // offset of the single font. The font's own bytes follow at offset 16.
        byte[] ttc = new byte[16 + ttf.Length];
        "ttcf"u8.CopyTo(ttc);
        BinaryPrimitives.WriteInt32BigEndian(ttc.AsSpan(4), 0x00010000);
        BinaryPrimitives.WriteInt32BigEndian(ttc.AsSpan(8), 1);
        BinaryPrimitives.WriteInt32BigEndian(ttc.AsSpan(12), 16);
        ttf.CopyTo(ttc, 16);
        // The table count is at byte 4 of the font. Each 16-byte table record follows the 12-byte
        // font header, with its offset at byte 8 of the record. Offsets in a collection count from
        // the start of the file, so each one grows by the 16 header bytes; a table that sat at
        // 1000 now sits at 1016.
        for (int i = 0; i < BinaryPrimitives.ReadUInt16BigEndian(ttf.AsSpan(4)); i++)
        {
            var offset = ttc.AsSpan(16 + 12 + 16 * i + 8, 4);
            BinaryPrimitives.WriteInt32BigEndian(offset, BinaryPrimitives.ReadInt32BigEndian(offset) + 16);
        }
        File.WriteAllBytes(Path.Combine(cartella, "cambria.ttc"), ttc);
        File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(cartella, "arial.ttf"));

        var ev = new Evento { Titolo = "Maratona", DataInizio = DateTime.Today, DataFine = DateTime.Today };
        string pdf = Path.Combine(cartella, "mimit.pdf");
        // Fonts resolved by earlier tests are cached, so the font management starts anew.
        PdfSharp.Diagnostics.PdfSharpCore.ResetAll();
        // The resolver maps each family to a file in the temp folder. Cambria points at the
        // collection, so the export has to read its font out of the .ttc.
        GlobalFontSettings.FontResolver = new RisolutoreFont(cartella, new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Arial"] = ["arial.ttf", "-", "-", "-"],
            ["Courier New"] = ["arial.ttf", "-", "-", "-"],
            ["Cambria"] = ["cambria.ttc", "-", "-", "-"],
        });
        // The finally block puts back the DejaVu resolver and clears the cache again, so later
        // tests do not use the fake fonts.
        try { PdfExportService.EsportaComunicazioneMimit(ev, [new Radioamatore { Nome = "Luca", Cognome = "Rossi" }], pdf); }
        finally
        {
            PdfSharp.Diagnostics.PdfSharpCore.ResetAll();
            GlobalFontSettings.FontResolver = FontDejaVu.Risolutore();
        }
        Assert.True(Pdf.Pagine(pdf) >= 1);
    }
}
