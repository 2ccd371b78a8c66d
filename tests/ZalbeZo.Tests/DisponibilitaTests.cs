/*
 * Members, availability slots, recurrences, the monthly coverage calendar, the day detail, the
 * coverage notifications and the calendar PDFs.
 */
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Tests;

/// <summary>
/// Covers members, hourly availability and weekly recurrences, and the views built on them: the
/// monthly calendar, the day detail, coverage alerts and the PDF exports. CreaRicorrenza goes
/// through the dialog view model, so recurrences are stored as the user interface would store them.
/// Coverage counts 16 hours per day, and an hour with one member is still red. A slot and a
/// recurrence for the same member and hour count once.
/// </summary>
public class DisponibilitaTests
{
    internal static Radioamatore CreaSocio(string cognome, string nome = "Luca", string telefono = "+39 333 1234567",
        string? email = null, bool consensoColleghi = false)
    {
        var r = new Radioamatore { Cognome = cognome, Nome = nome, Telefono = telefono, Email = email,
            ConsensoWhatsAppPersonale = true, ConsensoWhatsAppColleghi = consensoColleghi };
        // The repository returns the new Id, which is copied back so callers can use it.
        r.Id = new RadioamatoreRepository().Crea(r);
        return r;
    }

    internal static void CreaRicorrenza(Radioamatore r, DateTime dal, int oraInizio, int oraFine, DateTime? al = null, bool lun = true)
    {
        // lun picks Monday, otherwise Wednesday. OraFine is exclusive: 9 to 11 expands to hours 9
        // and 10.
        var vm = new DialogoRicorrenzaViewModel { Lun = lun, Mer = !lun, OraInizio = oraInizio, OraFine = oraFine, DataInizio = dal, DataFine = al };
        // The member must be chosen from the dialog's own list.
        vm.RadioamatoreSelezionato = vm.Radioamatori.Single(x => x.Id == r.Id);
        Assert.True(vm.Salva(), vm.MessaggioErrore);
    }

    /// <summary>
    /// Finds the Monday of d's week: Sunday (0) gives (0+6)%7 = 6 days back, Wednesday (3) gives 2.
    /// Date keeps d's Kind.
    /// </summary>
    private static DateTime Lunedi(DateTime d) => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7));

    [Fact]
    public void Soci_NuovoCercaEliminaConCascata()
    {
        Ambiente.NuovoDatabase();
        var nuovo = new DialogoRadioamatoreViewModel { Nome = " Anna ", Cognome = "Bianchi", Telefono = "12345" };
        // A short phone number is rejected.
        Assert.False(nuovo.Salva());
        nuovo.Telefono = "+39 333 1234567";
        nuovo.Email = "non-valida";
        // So is a malformed email; a blank one is later stored as null.
        Assert.False(nuovo.Salva());
        nuovo.Email = " ";
        // The call sign is stored in upper case and the name trimmed.
        nuovo.Nominativo = "iz1abc";
        Assert.True(nuovo.Salva(), nuovo.MessaggioErrore);

        // Search matches part of the surname, ignoring case.
        var elenco = new RadioamatoriViewModel { TestoRicerca = "bianc" };
        var anna = Assert.Single(elenco.Radioamatori);
        Assert.Equal(("Anna", "IZ1ABC", (string?)null), (anna.Nome, anna.Nominativo, anna.Email));

        new DisponibilitaRepository().Aggiungi(anna.Id, DateTime.Today.AddHours(10));
        // Deleting the member also removes their availability.
        elenco.Elimina(anna);
        Assert.Empty(elenco.Radioamatori);
        Assert.Empty(new DisponibilitaRepository().PerGiorno(DateTime.Today));
    }

    [Fact]
    public void Ricorrenza_ControlliERegolaSettimanale()
    {
        Ambiente.NuovoDatabase();
        var r = CreaSocio("Rossi");
        var vm = new DialogoRicorrenzaViewModel { RadioamatoreSelezionato = null };
        Assert.False(vm.Salva());
        Assert.Equal("Seleziona un radioamatore", vm.MessaggioErrore);
        vm.RadioamatoreSelezionato = vm.Radioamatori.Single();
        Assert.False(vm.Salva());
        Assert.Equal("Seleziona almeno un giorno della settimana", vm.MessaggioErrore);
        vm.Ven = vm.Lun = true;
        vm.OraInizio = vm.OraFine = 9;
        // A start hour equal to the end hour is refused.
        Assert.False(vm.Salva());
        vm.OraFine = 11;
        Assert.True(vm.Salva());
        // Two days give one weekly RRULE listing both.
        Assert.Equal("FREQ=WEEKLY;BYDAY=MO,FR", new RicorrenzaRepository().Elenca().Single().RRule);
    }

    [Fact]
    public void Ricorrenza_EspandeOreESiFermaAllaDataFine()
    {
        Ambiente.NuovoDatabase();
        var r = CreaSocio("Rossi");
        // 2 March 2026 is a Monday; the end date a week later still includes the second Monday.
        var lunedi = new DateTime(2026, 3, 2);
        CreaRicorrenza(r, lunedi, 9, 11, al: lunedi.AddDays(7));

        var slot = new RicorrenzeService().Espandi(lunedi, lunedi.AddDays(28)).ToList();
        // Each tuple is member, day and hour, and nothing comes after the end date.
        Assert.Equal([(r.Id, lunedi, 9), (r.Id, lunedi, 10), (r.Id, lunedi.AddDays(7), 9), (r.Id, lunedi.AddDays(7), 10)], slot);
    }

    [Fact]
    public void Calendario_UltimoGiornoDelMeseEStessaOraContataUnaVolta()
    {
        // TZ=Europe/Rome: March starts in UTC on 28 February 23:00.
        Ambiente.NuovoDatabase();
        var a = CreaSocio("Alfa");
        var b = CreaSocio("Beta");
        var disp = new DisponibilitaRepository();
        // Two members at 10:00 on the 31st make that hour orange.
        disp.Aggiungi(a.Id, new DateTime(2027, 3, 31, 10, 0, 0));
        disp.Aggiungi(b.Id, new DateTime(2027, 3, 31, 10, 0, 0));
        // Monday 29 March: a slot and a recurrence at the same hour count once.
        disp.Aggiungi(a.Id, new DateTime(2027, 3, 29, 9, 0, 0));
        // The recurrence from 1 March also covers Monday the 29th at 9.
        CreaRicorrenza(a, new DateTime(2027, 3, 1), 9, 10);

        var vm = new CalendarioMensileViewModel { Anno = 2027, Mese = 3 };
        vm.Carica();
        var giorni = vm.Giorni.Where(g => g.InMeseCorrente).ToList();
        Assert.Equal(31, giorni.Count);
        // The grid is padded to whole weeks.
        Assert.Equal(0, vm.Giorni.Count % 7);
        // On the 31st, the one orange hour leaves the other 15 red.
        Assert.Equal((15, 1, 0), (giorni[30].OreRosso, giorni[30].OreArancio, giorni[30].OreVerde));
        // The slot and the recurrence at 9 on the 29th are one member, so the hour stays red;
        // counting them twice would make it orange.
        Assert.Equal(16, giorni[28].OreRosso);
        // 16 × 31 = 496 hours, minus the one orange hour, gives 495.
        Assert.Equal(16 * 31 - 1, vm.TotaleOreScoperte);

        vm.Mese = 1;
        // Going back from January wraps to December of the year before.
        vm.MesePrecedenteCommand.Execute(null);
        Assert.Equal((2026, 12), (vm.Anno, vm.Mese));
        Assert.Equal("Dicembre 2026", vm.TestoMeseAnno);
    }

    [Fact]
    public void DettaglioGiorno_AssegnaRimuoviECopertura()
    {
        Ambiente.NuovoDatabase();
        var a = CreaSocio("Alfa");
        var b = CreaSocio("Beta");
        var giorno = new DateTime(2027, 4, 5);
        CreaRicorrenza(b, giorno, 8, 9);
        var vm = new DettaglioGiornoViewModel(giorno);
        // Beta alone at 8 leaves that hour red, so all 16 hours are uncovered.
        Assert.Equal("16 h scoperte su 16", vm.TestoStatistiche);

        // A second member at 8 turns it orange and leaves 15 uncovered.
        vm.Assegna(a.Id, 8);
        Assert.True(vm.Righe.Single(r => r.Radioamatore.Id == a.Id).Celle.Single(c => c.Ora == 8).Disponibile);
        Assert.Equal(LivelloCopertura.Arancio, vm.Copertura.Single(c => c.Ora == 8).Livello);
        Assert.Equal("15 h scoperte su 16", vm.TestoStatistiche);

        // Removing an hour that only a recurrence gives changes nothing.
        vm.Rimuovi(b.Id, 8);
        // Beta is still counted, so there are two members.
        Assert.Equal(2, vm.Copertura.Single(c => c.Ora == 8).NumeroRadioamatori);
        // Removing Alfa's assigned hour drops the count to one.
        vm.Rimuovi(a.Id, 8);
        Assert.Equal(1, vm.Copertura.Single(c => c.Ora == 8).NumeroRadioamatori);
    }

    [Fact]
    public void Notifiche_GiorniScopertiEdEventiVicini()
    {
        Ambiente.NuovoDatabase();
        // With no members, each of the three days from today has all 16 hours red.
        var avvisi = NotificheService.CalcolaAvvisi(3);
        Assert.Equal([DateTime.Today, DateTime.Today.AddDays(1), DateTime.Today.AddDays(2)], avvisi.Select(a => a.Giorno));
        Assert.All(avvisi, a => Assert.Equal(16, a.OreRosso));
        // MostraToast is only called, to show it does not throw.
        NotificheService.MostraToast(avvisi);

        long tipo = new TipoEventoRepository().Elenca().First().Id;
        var eventi = new EventoRepository();
        // Events fall yesterday, today, and in 3 and 4 days; with a range of 3 only today and day
        // 3 are reported.
        foreach (int giorni in new[] { -1, 0, 3, 4 })
            eventi.Crea(new Evento { TipoEventoId = tipo, Titolo = "T" + giorni, DataInizio = DateTime.Today.AddDays(giorni), DataFine = DateTime.Today.AddDays(giorni) });
        Assert.Equal(["T0", "T3"], NotificheService.CalcolaAvvisiEventi(3).Select(e => e.Titolo));
    }

    [Fact]
    public void PdfCalendario_MensileESettimanaleDaUnaDataLocaleConRicorrenza()
    {
        Ambiente.NuovoDatabase();
        var a = CreaSocio("Alfa");
        // A recurrence from 9 to 12 starting 30 days ago, plus a slot today at 15, puts data into
        // both exports.
        CreaRicorrenza(a, DateTime.Today.AddDays(-30), 9, 12);
        new DisponibilitaRepository().Aggiungi(a.Id, DateTime.Today.AddHours(15));
        string cartella = Ambiente.CartellaTemp();

        // The export dialog's date picker starts at DateTime.Today, which is Local.
        DateTime lunedi = Lunedi(DateTime.Today);
        Assert.Equal(DateTimeKind.Local, lunedi.Kind);
        string settimana = Path.Combine(cartella, "settimana.pdf");
        // The weekly export takes a Monday with Local Kind, as the date picker gives.
        PdfExportService.EsportaSettimanaDettagliata(lunedi, settimana);
        Assert.True(Pdf.Pagine(settimana) >= 1);

        string mese = Path.Combine(cartella, "mese.pdf");
        // The monthly export takes the current year and month.
        PdfExportService.EsportaCalendarioMensile(DateTime.Today.Year, DateTime.Today.Month, mese);
        Assert.True(Pdf.Pagine(mese) >= 1);
    }
}
