/*
 * Builds one PDF report per public method: it fills a MigraDoc document in memory, renders it with
 * PdfDocumentRenderer and saves it to the path the caller gives. Each exporter uses a single A4
 * section. It adds a title, the report body and the same small grey centred footer from
 * TestoFooter, then renders and saves. The monthly calendar and the weekly detail load their own
 * data through view models. The shift sheets, event lists, cash book and register print lists the
 * caller has already loaded. Private helpers merge hourly slots into contiguous ranges, write
 * multi-line paragraphs and draw the letterhead. The class keeps no mutable state, only readonly
 * colours and lookup data, so calls need no particular order.
 */
using ZalbeZo.Models;
using ZalbeZo.ViewModels;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;

namespace ZalbeZo.Services;

/// <summary>
/// Esportazione in PDF del calendario mensile e del dettaglio settimanale.
/// </summary>
public static class PdfExportService
{
    /// <summary>
    /// Colours shared by every report. The cell fills mark coverage levels in the calendar and
    /// weekly strip, and the shift marker bar. RossoTesto marks shortfalls, outgoings and outgoing
    /// mail. VerdeTesto marks incomes and incoming mail.
    /// </summary>
    private static readonly Color VerdeCella = Color.FromRgb(192, 221, 151);     // #C0DD97
    private static readonly Color ArancioCella = Color.FromRgb(245, 196, 179);    // #F5C4B3
    private static readonly Color ArancioTesto = Color.FromRgb(113, 43, 19);      // #712B13
    private static readonly Color RossoCella = Color.FromRgb(240, 168, 168);      // #F0A8A8
    private static readonly Color RossoTesto = Color.FromRgb(122, 19, 19);        // #7A1313
    private static readonly Color GialloCella = Color.FromRgb(245, 226, 140);     // #F5E28C
    private static readonly Color GialloTesto = Color.FromRgb(107, 83, 0);        // #6B5300
    private static readonly Color VerdeTesto = Color.FromRgb(39, 80, 10);         // #27500A

    private static readonly string[] GiorniSettimana =
        { "Lunedi'", "Martedi'", "Mercoledi'", "Giovedi'", "Venerdi'", "Sabato", "Domenica" };

    /// <summary>
    /// Used only to print long Italian month names in the ministry letter. Every other date in this
    /// class uses a fixed numeric dd/MM/yyyy pattern that does not depend on culture.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Italiano = new("it-IT");

    /// <summary>
    /// Letterhead colours: blue for the association name, subtitle and rules, red for the sigla
    /// after the name.
    /// </summary>
    private static readonly Color BluIntestazione = Color.FromRgb(23, 54, 93);    // #17365D
    private static readonly Color RossoIntestazione = Colors.Red;

    // Footer PDF: nome del circolo da impostazioni + firma dello sviluppatore.
    private static string TestoFooter()
    {
        // The club name is read from settings on every export, so a change in settings shows up in
        // the next PDF. A blank value drops the dash and name suffix from the footer.
        string circolo = ImpostazioniService.LeggiCircolo();
        string riga1 = string.IsNullOrWhiteSpace(circolo)
            ? "Calendario Circolo G.O.V."
            : "Calendario Circolo G.O.V. — " + circolo;
        // DateTime.Now is read when the footer text is built, just before rendering, so each file
        // carries its own local generation time. Everything after the club part is fixed text.
        return $"Generato il {DateTime.Now:dd/MM/yyyy HH:mm} — {riga1} — sviluppo: Mario Bianchi, " +
               "mario.bianchi@example.com";
    }

    // Una riga per elemento, separate da un a capo nello stesso paragrafo.
    private static void AggiungiRigheTesto(Paragraph paragrafo, params string[] righe)
    {
        // Line breaks are added only between items, so there is never a trailing empty line. For
        // example, ("A", "B") gives A, a break, then B. One item adds plain text. An empty array
        // leaves the paragraph empty.
        for (int i = 0; i < righe.Length; i++)
        {
            if (i > 0)
            {
                paragrafo.AddLineBreak();
            }

            paragrafo.AddText(righe[i]);
        }
    }

    // Parola con l'iniziale grande e il resto in maiuscoletto.
    private static void AggiungiParolaDropCap(Paragraph p, string primaLettera, string resto, Color colore,
        double dimGrande, double dimPiccola)
    {
        // Two runs in the same paragraph share font, weight and colour and differ only in size, so
        // the first letter stands taller than the rest. Callers chain several calls on one
        // paragraph to build a line word by word. The trailing space in resto separates the words.
        FormattedText iniziale = p.AddFormattedText(primaLettera);
        iniziale.Font.Name = "Cambria";
        iniziale.Font.Bold = true;
        iniziale.Font.Color = colore;
        iniziale.Font.Size = dimGrande;
        FormattedText coda = p.AddFormattedText(resto);
        coda.Font.Name = "Cambria";
        coda.Font.Bold = true;
        coda.Font.Color = colore;
        coda.Font.Size = dimPiccola;
    }

    // Carta intestata della comunicazione MIMIT: logo in filigrana al centro della pagina,
    // logo e nome dell'associazione in testata, poi le righe del circolo da impostazioni.
    private static void AggiungiCartaIntestataMimit(Section section, string righeCircolo)
    {
        // The watermark is optional: if the image file is missing under the application folder, it
        // is skipped and the letter still renders.
        string filigrana = Path.Combine(AppContext.BaseDirectory, "Assets", "DraraLorWatermark.png");
        if (File.Exists(filigrana))
        {
            // The image is positioned relative to the page, not the margins, and centred both
            // ways. WrapStyle.Through lets the following text run over it instead of being pushed
            // aside.
            Image sfondo = section.AddImage(filigrana);
            sfondo.Width = Unit.FromCentimeter(14);
            sfondo.LockAspectRatio = true;
            sfondo.RelativeHorizontal = RelativeHorizontal.Page;
            sfondo.RelativeVertical = RelativeVertical.Page;
            sfondo.Left = ShapePosition.Center;
            sfondo.Top = ShapePosition.Center;
            sfondo.WrapFormat.Style = WrapStyle.Through;
        }

        // A borderless two-column table holds the header. 2.6 cm for the logo plus 13.4 cm for the
        // text gives 16 cm, which is exactly the letter's text width (21 cm minus 2.5 cm margins
        // on each side).
        var intestazione = section.AddTable();
        intestazione.AddColumn(Unit.FromCentimeter(2.6));
        intestazione.AddColumn(Unit.FromCentimeter(13.4));
        Row riga = intestazione.AddRow();
        // The logo is also optional. Without it the first cell stays empty but keeps its width, so
        // the name block does not shift left.
        string logo = Path.Combine(AppContext.BaseDirectory, "Assets", "DraraLorDiamante.png");
        if (File.Exists(logo))
        {
            Image immagine = riga.Cells[0].AddImage(logo);
            // At 2.3 cm the logo fits inside the 2.6 cm column with a little padding.
            // LockAspectRatio derives the height from the width.
            immagine.Width = Unit.FromCentimeter(2.3);
            immagine.LockAspectRatio = true;
        }

        Paragraph nome = riga.Cells[1].AddParagraph();
        // The three words each get a 22 pt initial followed by 12 pt capitals. The trailing spaces
        // inside the strings keep the words apart.
        AggiungiParolaDropCap(nome, "G", "RUPPO ", BluIntestazione, 22, 12);
        AggiungiParolaDropCap(nome, "O", "NDE ", BluIntestazione, 22, 12);
        AggiungiParolaDropCap(nome, "V", "OLONTARIE ", BluIntestazione, 22, 12);
        // The sigla follows on the same line in red at the small size, with no enlarged initial.
        FormattedText sigla = nome.AddFormattedText("– IQ0ZZ");
        sigla.Font.Name = "Cambria";
        sigla.Font.Bold = true;
        sigla.Font.Color = RossoIntestazione;
        sigla.Font.Size = 12;

        // The subtitle carries a thin blue bottom rule 2 pt below the text, which separates the
        // name block from the club lines.
        Paragraph sottotitolo = riga.Cells[1].AddParagraph("GRUPPO VOLONTARI COMUNICAZIONI DI EMERGENZA");
        sottotitolo.Format.Font.Name = "Cambria";
        sottotitolo.Format.Font.Color = BluIntestazione;
        sottotitolo.Format.Font.Bold = true;
        sottotitolo.Format.Font.Size = 8;
        sottotitolo.Format.Borders.Bottom.Width = 0.75;
        sottotitolo.Format.Borders.Bottom.Color = BluIntestazione;
        sottotitolo.Format.Borders.DistanceFromBottom = Unit.FromPoint(2);
        sottotitolo.Format.SpaceAfter = Unit.FromPoint(4);

        // The club block comes from a settings text. The first line prints large with its own
        // rule. Any further lines go into one smaller paragraph joined by line breaks. A blank
        // setting prints no club block at all.
        if (!string.IsNullOrWhiteSpace(righeCircolo))
        {
            // CRLF is normalised to LF first so text saved with either line ending splits the same
            // way. For example, "A\r\nB\nC" becomes ["A", "B", "C"] with no stray carriage
            // returns. A trailing newline yields a final empty element, which prints as an empty
            // detail line.
            string[] righe = righeCircolo.Replace("\r\n", "\n").Split('\n');
            Paragraph circolo = riga.Cells[1].AddParagraph(righe[0]);
            circolo.Format.Font.Name = "Cambria";
            circolo.Format.Font.Color = BluIntestazione;
            circolo.Format.Font.Bold = true;
            circolo.Format.Font.Size = 15;
            circolo.Format.Borders.Bottom.Width = 0.75;
            circolo.Format.Borders.Bottom.Color = BluIntestazione;
            circolo.Format.Borders.DistanceFromBottom = Unit.FromPoint(2);
            circolo.Format.SpaceAfter = Unit.FromPoint(3);
            // A single-line setting has no details, so the second paragraph is not created at all.
            if (righe.Length > 1)
            {
                Paragraph dettagli = riga.Cells[1].AddParagraph();
                dettagli.Format.Font.Name = "Cambria";
                dettagli.Format.Font.Color = BluIntestazione;
                dettagli.Format.Font.Bold = true;
                dettagli.Format.Font.Size = 9;
                AggiungiRigheTesto(dettagli, righe.Skip(1).ToArray());
            }
        }

        // An empty paragraph with 0.8 cm space after pushes the recipient block down from the
        // header.
        section.AddParagraph().Format.SpaceAfter = Unit.FromCentimeter(0.8);
    }

    /// <summary>
    /// Carica fills the view model's grid of days and its totals for the given month. This method
    /// only lays them out. The grid starts on a Monday, since column g is labelled
    /// GiorniSettimana[g].
    /// </summary>
    public static void EsportaCalendarioMensile(int anno, int mese, string percorsoFile)
    {
        var vm = new CalendarioMensileViewModel { Anno = anno, Mese = mese };
        vm.Carica();

        var document = new Document();
        Section section = document.AddSection();
        // Landscape A4 with 1 cm margins leaves 27.7 cm of width. The seven 3.6 cm columns take
        // 25.2 cm, so the grid fits on one page width.
        section.PageSetup.Orientation = Orientation.Landscape;
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1);
        Paragraph titolo = section.AddParagraph($"Copertura disponibilita' — {vm.TestoMeseAnno}");
        titolo.Format.Font.Size = 16;
        titolo.Format.Font.Bold = true;
        titolo.Format.SpaceAfter = Unit.FromCentimeter(0.4);

        var table = section.AddTable();
        table.Borders.Width = 0.5;
        table.Borders.Color = Colors.Gray;
        for (int i = 0; i < 7; i++)
        {
            table.AddColumn(Unit.FromCentimeter(3.6));
        }

        // The header row labels the columns Monday to Sunday from GiorniSettimana.
        Row intestazione = table.AddRow();
        intestazione.Shading.Color = Colors.LightGray;
        for (int i = 0; i < 7; i++)
        {
            Cell cell = intestazione.Cells[i];
            cell.Format.Alignment = ParagraphAlignment.Center;
            cell.Format.Font.Bold = true;
            cell.AddParagraph(GiorniSettimana[i]);
        }

        // Integer division gives the number of week rows. 35 grid days make 5 rows and 42 make 6.
        // Any remainder beyond a whole week is not printed.
        int settimane = vm.Giorni.Count / 7;
        for (int s = 0; s < settimane; s++)
        {
            Row row = table.AddRow();
            row.Height = Unit.FromCentimeter(2.4);
            for (int g = 0; g < 7; g++)
            {
                // Days are read row by row, so week s and weekday g map to index s * 7 + g. For
                // example, the third row's Wednesday is index 2 * 7 + 2 = 16.
                GiornoCalendario giorno = vm.Giorni[s * 7 + g];
                Cell cell = row.Cells[g];
                // Top alignment is set before the month check, so days outside the month still get
                // it. They are then left blank, with no shading or number.
                cell.VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Top;
                if (!giorno.InMeseCorrente)
                {
                    continue;
                }

                // Severity decides the fill: any red hours give RossoCella; otherwise any orange
                // hours give GialloCella; otherwise VerdeCella. A day with 2 red and 5 orange
                // hours is therefore filled with RossoCella.
                cell.Shading.Color = giorno.OreRosso > 0 ? RossoCella :
                    giorno.OreArancio > 0 ? GialloCella : VerdeCella;
                Paragraph numero = cell.AddParagraph(giorno.GiornoNumero);
                numero.Format.Font.Bold = true;
                numero.Format.Font.Size = 12;
                // The uncovered-hours note is added only when the count is positive, so fully
                // covered days show just their number.
                if (giorno.OreScoperte > 0)
                {
                    Paragraph scoperte = cell.AddParagraph($"{giorno.OreScoperte} h scoperte");
                    scoperte.Format.Font.Size = 8;
                    scoperte.Format.Font.Color = RossoTesto;
                }
            }
        }

        // The monthly total comes from the view model and is not summed from the cells here.
        Paragraph totale = section.AddParagraph($"Totale ore scoperte nel mese: {vm.TotaleOreScoperte}");
        totale.Format.SpaceBefore = Unit.FromCentimeter(0.4);
        totale.Format.Font.Bold = true;

        // The footer goes into the primary footer, so it repeats at the bottom of every page the
        // calendar needs.
        Paragraph footerDocCal = section.Footers.Primary.AddParagraph(TestoFooter());
        footerDocCal.Format.Font.Size = 8;
        footerDocCal.Format.Font.Color = Colors.Gray;
        footerDocCal.Format.Alignment = ParagraphAlignment.Center;

        // PdfDocument is read only after RenderDocument has laid out the MigraDoc document. Saving
        // writes the finished PDF to percorsoFile.
        var rendererCal = new PdfDocumentRenderer { Document = document };
        rendererCal.RenderDocument();
        rendererCal.PdfDocument.Save(percorsoFile);
    }

    public static void EsportaSettimanaDettagliata(DateTime lunedi, string percorsoFile)
    {
        // Only the date part is kept, so the title and the per-day view models ignore any time of
        // day. Day labels are taken by offset from GiorniSettimana, so the caller passes a Monday.
        lunedi = lunedi.Date;
        // Sunday is six days after the start and is used only in the title.
        DateTime domenica = lunedi.AddDays(6);
        var document = new Document();
        Section section = document.AddSection();
        section.PageSetup.Orientation = Orientation.Portrait;
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);
        Paragraph titolo = section.AddParagraph($"Dettaglio settimanale — dal {lunedi:dd/MM/yyyy} al {domenica:dd/MM/yyyy}");
        titolo.Format.Font.Size = 16;
        titolo.Format.Font.Bold = true;
        titolo.Format.SpaceAfter = Unit.FromCentimeter(0.5);

        for (int i = 0; i < 7; i++)
        {
            DateTime giorno = lunedi.AddDays(i);
            // A new view model is created for each of the seven days, so each day's coverage and
            // availability rows are loaded separately.
            var dettaglio = new DettaglioGiornoViewModel(giorno);
            Paragraph intestazione = section.AddParagraph($"{GiorniSettimana[i]} {giorno:dd/MM/yyyy}");
            intestazione.Format.Font.Size = 13;
            intestazione.Format.Font.Bold = true;
            // The first day's heading gets no space above, so it sits right under the title. Later
            // days are separated by 0.5 cm.
            intestazione.Format.SpaceBefore = Unit.FromCentimeter(i == 0 ? 0 : 0.5);
            intestazione.Format.SpaceAfter = Unit.FromCentimeter(0.15);
            intestazione.Format.Borders.Bottom.Width = 0.5;
            intestazione.Format.Borders.Bottom.Color = Colors.Gray;

            // Striscia di copertura: una cella per ora.
            var copertura = section.AddTable();
            // The coverage strip has one 1.05 cm column per entry in Copertura, so its width
            // follows however many hours the view model returns.
            copertura.Borders.Width = 0.25;
            copertura.Borders.Color = Colors.LightGray;
            for (int col = 0; col < dettaglio.Copertura.Count; col++)
            {
                copertura.AddColumn(Unit.FromCentimeter(1.05));
            }

            Row striscia = copertura.AddRow();
            striscia.Height = Unit.FromCentimeter(0.6);
            for (int col = 0; col < dettaglio.Copertura.Count; col++)
            {
                CellaOra cellaOra = dettaglio.Copertura[col];
                Cell cella = striscia.Cells[col];
                // The same severity mapping as the monthly calendar: Rosso gives RossoCella,
                // Arancio gives GialloCella, and any other level gives VerdeCella.
                cella.Shading.Color = cellaOra.Livello == LivelloCopertura.Rosso ? RossoCella :
                    cellaOra.Livello == LivelloCopertura.Arancio ? GialloCella : VerdeCella;
                cella.VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Center;
                cella.Format.Alignment = ParagraphAlignment.Center;
                // Each strip cell shows its hour number in 7 pt, centred both ways.
                Paragraph numero = cella.AddParagraph(cellaOra.Ora.ToString());
                numero.Format.Font.Size = 7;
            }

            // Elenco disponibilita' del giorno, una per riga, con fasce orarie contigue
            // raggruppate in un'unica riga.
            var righeConDisponibilita = dettaglio.Righe.Where(r => r.Celle.Any(c => c.Disponibile)).ToList();
            // Only people with at least one available hour are listed. The small spacer paragraph
            // is added only when a table will follow it.
            if (righeConDisponibilita.Count > 0)
            {
                section.AddParagraph().Format.SpaceAfter = Unit.FromCentimeter(0.1);
            }
            // A day with no availability gets the italic note, and continue skips the table for
            // that day only. The loop still goes on to the following days.
            if (righeConDisponibilita.Count == 0)
            {
                Paragraph vuoto = section.AddParagraph("Nessuna disponibilita'");
                vuoto.Format.Font.Size = 10;
                vuoto.Format.Font.Italic = true;
                vuoto.Format.Font.Color = ArancioTesto;
                continue;
            }

            // Three columns of 6, 4 and 4.5 cm, for the name, the time range and the availability
            // type.
            var tabella = section.AddTable();
            tabella.Borders.Width = 0.25;
            tabella.Borders.Color = Colors.LightGray;
            tabella.AddColumn(Unit.FromCentimeter(6));
            tabella.AddColumn(Unit.FromCentimeter(4));
            tabella.AddColumn(Unit.FromCentimeter(4.5));
            // Each person contributes one row per contiguous range, and all rows of the day are
            // then sorted by start hour. OrderBy is stable, so equal start hours keep the order of
            // the people. For example, A available 8–10 and 14, and B available 9, give A 8–11, B
            // 9–10, then A 14–15.
            var righeFasce = righeConDisponibilita
                .SelectMany(riga => FasceContigue(riga.Celle).Select(fascia => (riga, fascia)))
                .OrderBy(x => x.fascia.Inizio);
            foreach (var (riga, fascia) in righeFasce)
            {
                Row row = tabella.AddRow();
                row.Cells[0].AddParagraph(riga.Radioamatore.NomeCompleto);
                // Fine is the first hour not available, so a range covering hours 8, 9 and 10
                // prints as 08:00–11:00.
                row.Cells[1].AddParagraph($"{fascia.Inizio:00}:00–{fascia.Fine:00}:00");
                // The type column shows the person's general availability type, not something
                // specific to this range.
                row.Cells[2].AddParagraph(TipoDisponibilitaEstensioni.TestoBreve(riga.Radioamatore.Disponibilita));
                for (int col = 0; col < 3; col++)
                {
                    row.Cells[col].Format.Font.Size = 10;
                }
            }
        }

        Paragraph footerDocSet = section.Footers.Primary.AddParagraph(TestoFooter());
        footerDocSet.Format.Font.Size = 8;
        footerDocSet.Format.Font.Color = Colors.Gray;
        footerDocSet.Format.Alignment = ParagraphAlignment.Center;

        var rendererSet = new PdfDocumentRenderer { Document = document };
        rendererSet.RenderDocument();
        rendererSet.PdfDocument.Save(percorsoFile);
    }

    /// <summary>
    /// PDF dei turni settimanali di un singolo radioamatore, un giorno per sezione,
    /// con a fianco i colleghi presenti in ciascuna fascia oraria.
    /// </summary>
    public static void EsportaSettimanaRadioamatore(
        Radioamatore radioamatore, DateTime lunedi, IReadOnlyList<Disponibilita> turni,
        IReadOnlyDictionary<DateTime, List<string>> colleghiPerOra, string percorsoFile)
    {
        // The start is reduced to its date so that the seven lookup keys below are midnight
        // values, which match InizioSlot.Date.
        lunedi = lunedi.Date;
        DateTime domenica = lunedi.AddDays(6);
        var document = new Document();
        Section section = document.AddSection();
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);
        Paragraph titolo = section.AddParagraph($"Turni settimanali — {radioamatore.NomeCompleto}");
        titolo.Format.Font.Size = 16;
        titolo.Format.Font.Bold = true;
        Paragraph sub = section.AddParagraph($"Dal {lunedi:dd/MM/yyyy} al {domenica:dd/MM/yyyy}");
        sub.Format.Font.Size = 10;
        sub.Format.Font.Color = Colors.Gray;
        sub.Format.SpaceAfter = Unit.FromCentimeter(0.35);

        // Ogni giorno della settimana ha sempre la sua sezione, anche quando non ci sono turni.
        var turniPerGiorno = turni.ToLookup(t => t.InizioSlot.Date);
        // Set to true as soon as any day produces at least one range. It decides whether the
        // whole-week note is printed.
        bool trovato = false;
        // All seven days always get a heading, because the lookup returns an empty sequence for
        // dates with no shifts. Shifts dated outside the week are never looked up, so they do not
        // print. Shifts keep their input order within a day, so the caller passes them in
        // chronological order for the merging to work.
        for (int i = 0; i < 7; i++)
        {
            DateTime giorno = lunedi.AddDays(i);
            var turniGiorno = turniPerGiorno[giorno].ToList();
            // The label shows day and month only. The year already appears in the subtitle.
            if (AggiungiTurniGiorno(section, $"{GiorniSettimana[i]} {giorno:dd/MM}",
                    turniGiorno, colleghiPerOra))
            {
                trovato = true;
            }
        }
        // The note appears only when all seven days returned false, below the seven empty
        // headings.
        if (!trovato)
        {
            Paragraph nessuno = section.AddParagraph("Nessun turno assegnato in questa settimana.");
            nessuno.Format.Font.Italic = true;
            nessuno.Format.SpaceBefore = Unit.FromCentimeter(0.4);
        }

        Paragraph footer = section.Footers.Primary.AddParagraph(TestoFooter());
        footer.Format.Font.Size = 8;
        footer.Format.Font.Color = Colors.Gray;
        footer.Format.Alignment = ParagraphAlignment.Center;

        var renderer = new PdfDocumentRenderer { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(percorsoFile);
    }

    /// <summary>
    /// PDF di uno o piu' turni dello stesso giorno di un evento per un radioamatore.
    /// </summary>
    public static void EsportaGiornoEvento(
        Radioamatore radioamatore, DateTime giorno, IReadOnlyList<Disponibilita> turni,
        IReadOnlyDictionary<DateTime, List<string>> colleghiPerOra, string titoloEvento, string percorsoFile)
    {
        // Only the date is kept, for the heading. The shifts themselves are not filtered by this
        // date.
        giorno = giorno.Date;
        var document = new Document();
        Section section = document.AddSection();
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);
        Paragraph titolo = section.AddParagraph($"{titoloEvento} — {radioamatore.NomeCompleto}");
        titolo.Format.Font.Size = 16;
        titolo.Format.Font.Bold = true;
        titolo.Format.SpaceAfter = Unit.FromCentimeter(0.35);
        // DayOfWeek counts from Sunday = 0. Adding 6 and taking the result modulo 7 shifts it to
        // the Monday-first array. Monday (1) gives 0, Lunedi', and Sunday (0) gives 6, Domenica.
        string giornoTesto = $"{GiorniSettimana[((int)giorno.DayOfWeek + 6) % 7]} {giorno:dd/MM/yyyy}";
        // Sorting by slot start here meets the chronological order that RaggruppaFasceConsecutive
        // needs. The return value is ignored, so an empty list simply prints the "nessun turno"
        // note.
        AggiungiTurniGiorno(section, giornoTesto,
            turni.OrderBy(t => t.InizioSlot).ToList(), colleghiPerOra);

        Paragraph footer = section.Footers.Primary.AddParagraph(TestoFooter());
        footer.Format.Font.Size = 8;
        footer.Format.Font.Color = Colors.Gray;
        footer.Format.Alignment = ParagraphAlignment.Center;

        var renderer = new PdfDocumentRenderer { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(percorsoFile);
    }

    /// <summary>
    /// PDF di un evento con l'elenco dei partecipanti confermati e lo spazio per la firma.
    /// </summary>
    public static void EsportaListaPartecipantiEvento(Evento evento, IReadOnlyList<Radioamatore> partecipanti, string percorsoFile)
    {
        var document = new Document();
        Section section = document.AddSection();
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);

        Paragraph titolo = section.AddParagraph("Elenco partecipanti — " + evento.Titolo);
        titolo.Format.Font.Size = 16;
        titolo.Format.Font.Bold = true;

        Paragraph sottotitolo = section.AddParagraph(evento.TipoEventoNome + " · " + evento.PeriodoTesto);
        sottotitolo.Format.Font.Size = 12;
        sottotitolo.Format.Font.Color = Colors.Gray;
        sottotitolo.Format.SpaceAfter = Unit.FromCentimeter(0.3);

        // The description is printed only when it has visible text.
        if (!string.IsNullOrWhiteSpace(evento.Descrizione))
        {
            Paragraph desc = section.AddParagraph(evento.Descrizione);
            desc.Format.Font.Size = 11;
            desc.Format.SpaceAfter = Unit.FromCentimeter(0.3);
        }

        Paragraph minimo = section.AddParagraph($"Partecipanti minimi richiesti: {evento.MinPartecipanti}");
        minimo.Format.Font.Size = 10;

        Paragraph conteggio = section.AddParagraph($"Partecipanti confermati: {partecipanti.Count}");
        conteggio.Format.Font.Size = 10;
        conteggio.Format.Font.Bold = true;
        // The confirmed count turns red when it falls short of the minimum. With a minimum of 5
        // and 3 participants it is red; with exactly 5 it stays black.
        if (partecipanti.Count < evento.MinPartecipanti)
        {
            conteggio.Format.Font.Color = RossoTesto;
        }

        conteggio.Format.SpaceAfter = Unit.FromCentimeter(0.4);

        // With no participants, an italic note replaces the table, so the signature sheet has no
        // header row.
        if (partecipanti.Count == 0)
        {
            Paragraph vuoto = section.AddParagraph("Nessun partecipante confermato.");
            vuoto.Format.Font.Italic = true;
            vuoto.Format.Font.Color = Colors.Gray;
        }
        else
        {
            var tab = section.AddTable();
            tab.Borders.Width = 0.25;
            tab.Borders.Color = Colors.LightGray;
            // Columns of 1.2, 9.5 and 4.8 cm, for the number, the name and an empty signature
            // space; 15.5 cm in total.
            tab.AddColumn(Unit.FromCentimeter(1.2));
            tab.AddColumn(Unit.FromCentimeter(9.5));
            tab.AddColumn(Unit.FromCentimeter(4.8));

            Row intest = tab.AddRow();
            intest.Shading.Color = Colors.LightGray;
            intest.Format.Font.Bold = true;
            intest.Cells[0].AddParagraph("N.");
            intest.Cells[1].AddParagraph("Radioamatore");
            intest.Cells[2].AddParagraph("Firma");

            int n = 1;
            // Participants are sorted by full name before numbering, so N. follows alphabetical
            // order and not the caller's order.
            foreach (Radioamatore r in partecipanti.OrderBy(p => p.NomeCompleto))
            {
                Row row = tab.AddRow();
                // The 0.9 cm row height leaves room for a handwritten signature in the third cell,
                // which is never filled.
                row.Height = Unit.FromCentimeter(0.9);
                row.Cells[0].AddParagraph(n.ToString());
                row.Cells[1].AddParagraph(r.NomeCompleto);
                for (int col = 0; col < 3; col++)
                {
                    row.Cells[col].Format.Font.Size = 10;
                }

                n++;
            }
        }

        Paragraph footer = section.Footers.Primary.AddParagraph(TestoFooter());
        footer.Format.Font.Size = 8;
        footer.Format.Font.Color = Colors.Gray;
        footer.Format.Alignment = ParagraphAlignment.Center;

        var renderer = new PdfDocumentRenderer { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(percorsoFile);
    }

    /// <summary>
    /// Comunicazione al MIMIT (Ispettorato Territoriale) del servizio di assistenza radio
    /// per una manifestazione: elenco degli operatori, firma del responsabile del circolo.
    /// </summary>
    public static void EsportaComunicazioneMimit(Evento evento, IReadOnlyList<Radioamatore> operatori, string percorsoFile)
    {
        string circoloNome = ImpostazioniService.LeggiCircolo();
        // A blank club name falls back to the fixed group sigla. It is used both in the body text
        // and as the default signature.
        string circolo = string.IsNullOrWhiteSpace(circoloNome) ? "G.O.V." : circoloNome;
        string firmatario = ImpostazioniService.LeggiFirmatarioMimit();
        string cartaIntestataMimit = ImpostazioniService.LeggiCartaIntestataMimit();
        string ispettorato = ImpostazioniService.LeggiIspettorato();
        // A blank inspectorate setting falls back to a fixed default recipient line.
        string destinatario = string.IsNullOrWhiteSpace(ispettorato)
            ? "Ispettorato Territoriale Friuli Venezia Giulia"
            : ispettorato;

        var document = new Document();
        Section section = document.AddSection();
        // The 2.5 cm side margins leave the 16 cm text width that the letterhead table is sized
        // for.
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(2);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(2.5);
        section.PageSetup.RightMargin = Unit.FromCentimeter(2.5);

        // The letterhead is added first, so it sits at the top of the letter above the recipient
        // block.
        AggiungiCartaIntestataMimit(section, cartaIntestataMimit);

        Paragraph dest = section.AddParagraph();
        // The ministry line and the inspectorate line form one paragraph separated by a line
        // break, followed by 1 cm of space.
        AggiungiRigheTesto(dest, "Spett.le Ministero delle Imprese e del Made in Italy (MIMIT)",
            destinatario);
        dest.Format.Font.Size = 11;
        dest.Format.SpaceAfter = Unit.FromCentimeter(1);

        // The two ends are compared by calendar date only, so an event that starts and ends on the
        // same day at different hours still gets the single-day wording. Months are written as
        // Italian names through the Italiano culture.
        string periodo = evento.DataInizio.Date == evento.DataFine.Date
            ? "il giorno " + evento.DataInizio.ToString("d MMMM yyyy", Italiano)
            : "nei giorni dal " + evento.DataInizio.ToString("d MMMM yyyy", Italiano) +
              " al " + evento.DataFine.ToString("d MMMM yyyy", Italiano);
        // A blank place prints a bracketed placeholder, so the sentence still reads as complete.
        string luogo = string.IsNullOrWhiteSpace(evento.Luogo) ? "(luogo non indicato)" : evento.Luogo!;
        // The body sentence puts the club, the period, the quoted event title and the place into
        // one indented paragraph.
        Paragraph corpo = section.AddParagraph(
            $"Il sottoscritto circolo {circolo}, a nome dei sotto indicati Radioamatori, ai sensi dell'Art. 142 D.Lgs. 259/2003, " +
            $"comunica che {periodo} effettueranno servizio di assistenza radio nella manifestazione " +
            $"\"{evento.Titolo}\" presso {luogo}.");
        corpo.Format.Font.Size = 11;
        corpo.Format.FirstLineIndent = Unit.FromCentimeter(1);
        corpo.Format.SpaceAfter = Unit.FromCentimeter(0.6);

        Paragraph elencoTit = section.AddParagraph("Elenco operatori:");
        elencoTit.Format.Font.Size = 11;
        elencoTit.Format.Font.Bold = true;
        elencoTit.Format.SpaceAfter = Unit.FromCentimeter(0.2);

        // A borderless three-column table for surname, name and call sign, 9.4 cm wide in total.
        var tab = section.AddTable();
        tab.AddColumn(Unit.FromCentimeter(3.4));
        tab.AddColumn(Unit.FromCentimeter(3.3));
        tab.AddColumn(Unit.FromCentimeter(2.7));
        // Operators are sorted by surname with an ordinal, case-insensitive comparison. Equal
        // surnames keep the caller's order because OrderBy is stable.
        foreach (Radioamatore r in operatori.OrderBy(r => r.Cognome, StringComparer.OrdinalIgnoreCase))
        {
            Row row = tab.AddRow();
            // Surnames are printed in capitals using invariant rules. A missing call sign leaves
            // the third cell empty.
            row.Cells[0].AddParagraph(r.Cognome.ToUpperInvariant());
            row.Cells[1].AddParagraph(r.Nome);
            row.Cells[2].AddParagraph(r.Nominativo ?? string.Empty);
            for (int i = 0; i < 3; i++)
            {
                row.Cells[i].Format.Font.Size = 10;
            }
        }

        // An empty paragraph adds 1.5 cm of space above the signature block.
        section.AddParagraph().Format.SpaceBefore = Unit.FromCentimeter(1.5);
        // The signer setting is split on line breaks in the same way as the letterhead. When it is
        // blank, the club name alone becomes the single signature line.
        string[] righeFirma = string.IsNullOrWhiteSpace(firmatario)
            ? new[] { circolo }
            : firmatario.Replace("\r\n", "\n").Split('\n');
        Paragraph firma = section.AddParagraph();
        AggiungiRigheTesto(firma, righeFirma);
        firma.Format.Font.Size = 11;
        // The whole signature block is right-aligned, and its lines are joined by line breaks in
        // one paragraph.
        firma.Format.Alignment = ParagraphAlignment.Right;

        Paragraph footer = section.Footers.Primary.AddParagraph(TestoFooter());
        footer.Format.Font.Size = 8;
        footer.Format.Font.Color = Colors.Gray;
        footer.Format.Alignment = ParagraphAlignment.Center;

        var renderer = new PdfDocumentRenderer { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(percorsoFile);
    }

    // Riepilogo dell'evento per un singolo partecipante: niente orari personali, niente telefono.
    public static void EsportaRiepilogoEvento(Evento evento, Radioamatore destinatario,
        IReadOnlyList<string> altriPartecipanti, int totalePartecipanti, string percorsoFile)
    {
        // The confirmed count and the list of other participants are taken as given. The count is
        // not derived from the list, and the recipient appears only on the "Tu" line.
        var document = new Document();
        Section section = document.AddSection();
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);

        Paragraph titolo = section.AddParagraph("Evento — " + evento.Titolo);
        titolo.Format.Font.Size = 16;
        titolo.Format.Font.Bold = true;

        Paragraph sottotitolo = section.AddParagraph(evento.TipoEventoNome + " · " + evento.PeriodoTesto);
        sottotitolo.Format.Font.Size = 12;
        sottotitolo.Format.Font.Color = Colors.Gray;
        sottotitolo.Format.SpaceAfter = Unit.FromCentimeter(0.3);

        if (!string.IsNullOrWhiteSpace(evento.Descrizione))
        {
            Paragraph desc = section.AddParagraph(evento.Descrizione);
            desc.Format.Font.Size = 11;
            desc.Format.SpaceAfter = Unit.FromCentimeter(0.3);
        }

        Paragraph minimo = section.AddParagraph($"Partecipanti minimi richiesti: {evento.MinPartecipanti}");
        minimo.Format.Font.Size = 10;

        Paragraph conteggio = section.AddParagraph($"Partecipanti confermati: {totalePartecipanti}");
        conteggio.Format.Font.Size = 10;
        conteggio.Format.Font.Bold = true;
        // The same rule as the participant list: the count is red only when strictly below the
        // minimum.
        if (totalePartecipanti < evento.MinPartecipanti)
        {
            conteggio.Format.Font.Color = RossoTesto;
        }

        conteggio.Format.SpaceAfter = Unit.FromCentimeter(0.35);

        Paragraph tu = section.AddParagraph();
        tu.Format.SpaceAfter = Unit.FromCentimeter(0.15);
        // The bold label and the plain name are separate runs, each set to 11 pt through the
        // returned FormattedText.
        tu.AddFormattedText("Tu: ", TextFormat.Bold).Font.Size = 11;
        tu.AddFormattedText(destinatario.NomeCompleto).Font.Size = 11;

        Paragraph altri = section.AddParagraph();
        altri.AddFormattedText("Altri partecipanti: ", TextFormat.Bold).Font.Size = 11;
        // The other participants are joined with commas in the caller's order. An empty list
        // prints "nessuno".
        altri.AddFormattedText(altriPartecipanti.Count > 0
            ? string.Join(", ", altriPartecipanti)
            : "nessuno").Font.Size = 11;

        Paragraph footer = section.Footers.Primary.AddParagraph(TestoFooter());
        footer.Format.Font.Size = 8;
        footer.Format.Font.Color = Colors.Gray;
        footer.Format.Alignment = ParagraphAlignment.Center;

        var renderer = new PdfDocumentRenderer { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(percorsoFile);
    }

    /// <summary>
    /// Esporta in PDF la sezione "Prima Nota" di un anno: il saldo di apertura e' il saldo
    /// di chiusura dell'anno precedente (riporto). Include saldo iniziale (`saldoIniziale`),
    /// tutti i movimenti registrati dell'anno e il saldo finale.
    /// </summary>
    public static void EsportaPrimaNota(int anno, decimal saldoIniziale, IReadOnlyList<MovimentoContabile> movimenti,
        string percorsoFile)
    {
        var document = new Document();
        Section section = document.AddSection();
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);

        // A blank club name leaves just the fixed subtitle, without the dash prefix.
        string circolo = ImpostazioniService.LeggiCircolo();
        Paragraph titolo = section.AddParagraph($"Prima Nota — Anno {anno}");
        titolo.Format.Font.Size = 16;
        titolo.Format.Font.Bold = true;
        Paragraph sottotitolo = section.AddParagraph(string.IsNullOrWhiteSpace(circolo)
            ? "Rendiconto per l'Assemblea soci"
            : circolo + " — Rendiconto per l'Assemblea soci");
        sottotitolo.Format.Font.Size = 12;
        sottotitolo.Format.Font.Color = Colors.Gray;
        sottotitolo.Format.SpaceAfter = Unit.FromCentimeter(0.4);

        Paragraph riga = section.AddParagraph();
        riga.Format.SpaceAfter = Unit.FromCentimeter(0.35);
        riga.AddFormattedText($"Saldo al 01/01/{anno} (riporto anno precedente): ", TextFormat.Bold)
            .Font.Size = 11;
        // N2 uses the current thread culture, not Italiano. Under an Italian culture, 1234.5
        // prints as 1.234,50 €.
        riga.AddFormattedText($"{saldoIniziale:N2} €").Font.Size = 11;

        // Even with no movements, the totals and the final balance below are still printed, and
        // both totals are zero.
        if (movimenti.Count == 0)
        {
            Paragraph vuoto = section.AddParagraph("Nessun movimento registrato in questo anno.");
            vuoto.Format.Font.Italic = true;
            vuoto.Format.Font.Color = Colors.Gray;
        }
        else
        {
            var tabella = section.AddTable();
            tabella.Borders.Width = 0.25;
            tabella.Borders.Color = Colors.LightGray;
            // Six columns totalling 17.5 cm fit within the 18 cm text width.
            tabella.AddColumn(Unit.FromCentimeter(2.2));
            tabella.AddColumn(Unit.FromCentimeter(3.5));
            tabella.AddColumn(Unit.FromCentimeter(5.3));
            tabella.AddColumn(Unit.FromCentimeter(2.2));
            tabella.AddColumn(Unit.FromCentimeter(2.2));
            tabella.AddColumn(Unit.FromCentimeter(2.1));
            Row intest = tabella.AddRow();
            intest.Shading.Color = Colors.LightGray;
            intest.Format.Font.Bold = true;
            intest.Format.Font.Size = 9;
            intest.Cells[0].AddParagraph("Data");
            intest.Cells[1].AddParagraph("Categoria");
            intest.Cells[2].AddParagraph("Descrizione");
            intest.Cells[3].AddParagraph("Entrata");
            intest.Cells[4].AddParagraph("Uscita");
            intest.Cells[5].AddParagraph("Saldo");

            // The running balance follows the list order, so the caller orders movements by date
            // for the column to read chronologically. For example, start 100.00, an income of
            // 50.00 gives 150.00, then an outgoing of 30.00 gives 120.00.
            decimal saldo = saldoIniziale;
            foreach (MovimentoContabile m in movimenti)
            {
                // An Entrata adds its amount; any other type subtracts it.
                saldo += m.Tipo == TipoMovimento.Entrata ? m.Importo : -m.Importo;
                Row row = tabella.AddRow();
                row.Cells[0].AddParagraph(m.Data.ToString("dd/MM/yyyy"));
                row.Cells[1].AddParagraph(m.Categoria);
                row.Cells[2].AddParagraph(m.Descrizione ?? "");
                // Each amount goes into only one of the two columns: green under Entrata, red
                // under Uscita.
                if (m.Tipo == TipoMovimento.Entrata)
                {
                    var t = row.Cells[3].AddParagraph($"{m.Importo:N2}");
                    t.Format.Font.Color = VerdeTesto;
                }
                else
                {
                    var t = row.Cells[4].AddParagraph($"{m.Importo:N2}");
                    t.Format.Font.Color = RossoTesto;
                }

                row.Cells[5].AddParagraph($"{saldo:N2}");
                for (int c = 0; c < 6; c++)
                {
                    row.Cells[c].Format.Font.Size = 9;
                }
            }
        }

        // The totals are recomputed from the list rather than taken from the running balance. In
        // the example above, 100.00 + 50.00 − 30.00 gives a final balance of 120.00, equal to the
        // last printed row.
        decimal totEntrate = movimenti.Where(m => m.Tipo == TipoMovimento.Entrata).Sum(m => m.Importo);
        decimal totUscite = movimenti.Where(m => m.Tipo == TipoMovimento.Uscita).Sum(m => m.Importo);
        decimal saldoFinale = saldoIniziale + totEntrate - totUscite;

        Paragraph riepilogo = section.AddParagraph();
        riepilogo.Format.SpaceBefore = Unit.FromCentimeter(0.4);
        riepilogo.Format.SpaceAfter = Unit.FromCentimeter(0.1);
        riepilogo.AddFormattedText("Totale entrate dell'anno: ", TextFormat.Bold).Font.Size = 11;
        var entrateFmt = riepilogo.AddFormattedText($"{totEntrate:N2} €");
        entrateFmt.Font.Size = 11;
        entrateFmt.Font.Color = VerdeTesto;

        Paragraph riepilogoUscite = section.AddParagraph();
        riepilogoUscite.Format.SpaceAfter = Unit.FromCentimeter(0.1);
        riepilogoUscite.AddFormattedText("Totale uscite dell'anno: ", TextFormat.Bold).Font.Size = 11;
        var usciteFmt = riepilogoUscite.AddFormattedText($"{totUscite:N2} €");
        usciteFmt.Font.Size = 11;
        usciteFmt.Font.Color = RossoTesto;

        Paragraph finale = section.AddParagraph();
        finale.Format.SpaceAfter = Unit.FromCentimeter(0.8);
        finale.AddFormattedText($"Saldo al 31/12/{anno}: ", TextFormat.Bold).Font.Size = 13;
        finale.AddFormattedText($"{saldoFinale:N2} €", TextFormat.Bold).Font.Size = 13;

        // A borderless table draws two signature lines. Its first row is empty, 1.2 cm tall, with
        // a bottom border only under the outer cells. The second row holds the captions. The outer
        // cells are 8.4 cm wide with a 1 cm gap between them.
        var firma = section.AddTable();
        firma.Borders.Width = 0;
        firma.AddColumn(Unit.FromCentimeter(8.4));
        firma.AddColumn(Unit.FromCentimeter(1));
        firma.AddColumn(Unit.FromCentimeter(8.4));
        Row rigaFirma = firma.AddRow();
        rigaFirma.Cells[0].Borders.Bottom.Width = 0.5;
        rigaFirma.Cells[2].Borders.Bottom.Width = 0.5;
        rigaFirma.Height = Unit.FromCentimeter(1.2);
        Row rigaNomi = firma.AddRow();
        rigaNomi.Cells[0].AddParagraph("Il Tesoriere").Format.Font.Size = 9;
        rigaNomi.Cells[2].AddParagraph("Il Presidente").Format.Font.Size = 9;

        Paragraph footer = section.Footers.Primary.AddParagraph(TestoFooter());
        footer.Format.Font.Size = 8;
        footer.Format.Font.Color = Colors.Gray;
        footer.Format.Alignment = ParagraphAlignment.Center;

        var renderer = new PdfDocumentRenderer { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(percorsoFile);
    }

    /// <summary>Esporta in PDF il Registro Protocollo di un anno (entrata e uscita).</summary>
    public static void EsportaProtocollo(int anno, IReadOnlyList<Protocollo> voci, string percorsoFile)
    {
        // Entries are printed in the order the caller gives. NumeroTesto and TipoTesto supply the
        // text already formatted.
        var document = new Document();
        Section section = document.AddSection();
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);

        // As in the cash book, a blank club name leaves only the fixed subtitle.
        string circolo = ImpostazioniService.LeggiCircolo();
        Paragraph titolo = section.AddParagraph($"Registro Protocollo — Anno {anno}");
        titolo.Format.Font.Size = 16;
        titolo.Format.Font.Bold = true;
        Paragraph sottotitolo = section.AddParagraph(string.IsNullOrWhiteSpace(circolo)
            ? "Riepilogo corrispondenza in entrata e in uscita"
            : circolo + " — Riepilogo corrispondenza in entrata e in uscita");
        sottotitolo.Format.Font.Size = 12;
        sottotitolo.Format.Font.Color = Colors.Gray;
        sottotitolo.Format.SpaceAfter = Unit.FromCentimeter(0.4);

        // With no entries, only the italic note appears, and both counts below are zero.
        if (voci.Count == 0)
        {
            Paragraph vuoto = section.AddParagraph("Nessun protocollo registrato in questo anno.");
            vuoto.Format.Font.Italic = true;
            vuoto.Format.Font.Color = Colors.Gray;
        }
        else
        {
            var tabella = section.AddTable();
            tabella.Borders.Width = 0.25;
            tabella.Borders.Color = Colors.LightGray;
            // Six columns totalling 17.6 cm fit within the 18 cm text width.
            tabella.AddColumn(Unit.FromCentimeter(1.8));
            tabella.AddColumn(Unit.FromCentimeter(2.2));
            tabella.AddColumn(Unit.FromCentimeter(1.8));
            tabella.AddColumn(Unit.FromCentimeter(4.5));
            tabella.AddColumn(Unit.FromCentimeter(4.5));
            tabella.AddColumn(Unit.FromCentimeter(2.8));
            Row intest = tabella.AddRow();
            intest.Shading.Color = Colors.LightGray;
            intest.Format.Font.Bold = true;
            intest.Format.Font.Size = 9;
            intest.Cells[0].AddParagraph("N.");
            intest.Cells[1].AddParagraph("Data");
            intest.Cells[2].AddParagraph("Tipo");
            intest.Cells[3].AddParagraph("Oggetto");
            intest.Cells[4].AddParagraph("Mittente / Destinatario");
            intest.Cells[5].AddParagraph("Riferimento");
            foreach (Protocollo p in voci)
            {
                Row row = tabella.AddRow();
                row.Cells[0].AddParagraph(p.NumeroTesto);
                row.Cells[1].AddParagraph(p.Data.ToString("dd/MM/yyyy"));
                var tipo = row.Cells[2].AddParagraph(p.TipoTesto);
                // Incoming entries are coloured green and any other type red.
                tipo.Format.Font.Color = p.Tipo == TipoProtocollo.Entrata ? VerdeTesto : RossoTesto;
                row.Cells[3].AddParagraph(p.Oggetto);
                row.Cells[4].AddParagraph(p.MittenteDestinatario);
                // A missing reference leaves the last cell empty.
                row.Cells[5].AddParagraph(p.Riferimento ?? "");
                for (int c = 0; c < 6; c++)
                {
                    row.Cells[c].Format.Font.Size = 9;
                }
            }
        }

        // The two counts are computed independently by type.
        int totEntrate = voci.Count(p => p.Tipo == TipoProtocollo.Entrata);
        int totUscite = voci.Count(p => p.Tipo == TipoProtocollo.Uscita);
        Paragraph riepilogo = section.AddParagraph();
        riepilogo.Format.SpaceBefore = Unit.FromCentimeter(0.4);
        riepilogo.Format.SpaceAfter = Unit.FromCentimeter(0.8);
        riepilogo.AddFormattedText("Totale protocolli in entrata: ", TextFormat.Bold).Font.Size = 11;
        // The four trailing spaces separate the two counts on the same line.
        riepilogo.AddFormattedText($"{totEntrate}    ").Font.Size = 11;
        riepilogo.AddFormattedText("Totale protocolli in uscita: ", TextFormat.Bold).Font.Size = 11;
        riepilogo.AddFormattedText($"{totUscite}").Font.Size = 11;

        // The same two-signature layout as the cash book, captioned for secretary and president.
        var firma = section.AddTable();
        firma.Borders.Width = 0;
        firma.AddColumn(Unit.FromCentimeter(8.4));
        firma.AddColumn(Unit.FromCentimeter(1));
        firma.AddColumn(Unit.FromCentimeter(8.4));
        Row rigaFirma = firma.AddRow();
        rigaFirma.Cells[0].Borders.Bottom.Width = 0.5;
        rigaFirma.Cells[2].Borders.Bottom.Width = 0.5;
        rigaFirma.Height = Unit.FromCentimeter(1.2);
        Row rigaNomi = firma.AddRow();
        rigaNomi.Cells[0].AddParagraph("Il Segretario").Format.Font.Size = 9;
        rigaNomi.Cells[2].AddParagraph("Il Presidente").Format.Font.Size = 9;

        Paragraph footer = section.Footers.Primary.AddParagraph(TestoFooter());
        footer.Format.Font.Size = 8;
        footer.Format.Font.Color = Colors.Gray;
        footer.Format.Alignment = ParagraphAlignment.Center;

        var renderer = new PdfDocumentRenderer { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(percorsoFile);
    }

    // Un giorno = un'intestazione e, sotto, una riga per ogni fascia di turni consecutivi.
    // true se il giorno ha almeno un turno.
    private static bool AggiungiTurniGiorno(Section section, string etichettaGiorno,
        List<Disponibilita> turniGiorno, IReadOnlyDictionary<DateTime, List<string>> colleghiPerOra)
    {
        // Una riga di testata per il giorno.
        Paragraph intestazione = section.AddParagraph();
        // Every day gets this bold heading, whether or not it has shifts.
        intestazione.Format.SpaceAfter = Unit.FromCentimeter(0.08);
        intestazione.AddFormattedText(etichettaGiorno, TextFormat.Bold).Font.Size = 10;

        // A day without shifts gets a small grey italic note, and the method returns false so the
        // caller knows nothing was listed.
        if (turniGiorno.Count == 0)
        {
            Paragraph vuoto = section.AddParagraph();
            vuoto.Format.SpaceAfter = Unit.FromCentimeter(0.15);
            var testo = vuoto.AddFormattedText("nessun turno");
            testo.Font.Italic = true;
            testo.Font.Color = Colors.Gray;
            testo.Font.Size = 8;
            return false;
        }

        // Turni consecutivi con gli stessi colleghi: una riga sola per l'intera fascia.
        var fasce = RaggruppaFasceConsecutive(turniGiorno, colleghiPerOra);
        // Each merged range becomes its own small table followed by a spacer paragraph.
        for (int i = 0; i < fasce.Count; i++)
        {
            var (inizio, fine, colleghi) = fasce[i];
            var tabella = section.AddTable();
            tabella.Borders.Width = 0;
            // Each further range of the same day shifts right by 0.3 cm, capped after six steps.
            // Range 0 is not indented, range 2 sits at 0.6 cm, and range 9 stops at 1.8 cm.
            tabella.Rows.LeftIndent = Unit.FromCentimeter(Math.Min(i, 6) * 0.3);
            // The narrow 0.4 cm first cell is only filled with VerdeCella and acts as a coloured
            // marker bar beside the text.
            tabella.AddColumn(Unit.FromCentimeter(0.4));
            tabella.AddColumn(Unit.FromCentimeter(12));
            Row fasciaRow = tabella.AddRow();
            fasciaRow.Height = Unit.FromCentimeter(0.4);
            fasciaRow.Cells[0].Shading.Color = VerdeCella;
            fasciaRow.Cells[1].VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Center;
            fasciaRow.Cells[1].Format.LeftIndent = Unit.FromCentimeter(0.2);
            // The end time is exclusive: shifts starting at 14:00 and 15:00 merge into one range
            // printed as 14:00–16:00.
            string testo = $"{inizio:HH:mm}–{fine:HH:mm}";
            // Colleague names are appended only when the slot has any. An empty list prints the
            // time range alone.
            if (colleghi.Count > 0)
            {
                testo += "   con " + string.Join(", ", colleghi);
            }
            Paragraph etichetta = fasciaRow.Cells[1].AddParagraph(testo);
            etichetta.Format.Font.Size = 9;

            // The spacer after the last range is larger (0.15 cm) than between ranges (0.04 cm),
            // which separates the days.
            section.AddParagraph().Format.SpaceAfter = Unit.FromCentimeter(i == fasce.Count - 1 ? 0.15 : 0.04);
        }
        return true;
    }

    /// <summary>
    /// Walks the shifts in the given order and treats each one as one hour from InizioSlot. A shift
    /// extends the open range when it starts exactly at the range end and has the same colleagues;
    /// otherwise the open range is closed and a new one starts. For example, 09:00 [A], 10:00 [A],
    /// 11:00 [B] give (09–11, [A]) and (11–12, [B]). Unsorted input or two shifts at the same hour
    /// start separate ranges.
    /// </summary>
    private static List<(DateTime inizio, DateTime fine, List<string> colleghi)> RaggruppaFasceConsecutive(
        List<Disponibilita> turniGiorno, IReadOnlyDictionary<DateTime, List<string>> colleghiPerOra)
    {
        var fasce = new List<(DateTime inizio, DateTime fine, List<string> colleghi)>();
        // The default values are never emitted, because colleghiFascia stays null until the first
        // shift opens a range.
        DateTime inizio = default, fine = default;
        List<string>? colleghiFascia = null;
        foreach (Disponibilita t in turniGiorno)
        {
            // A slot without a dictionary entry gets an empty list, so consecutive shifts without
            // colleagues still merge with each other.
            List<string> colleghi =
                colleghiPerOra.TryGetValue(t.InizioSlot, out List<string>? cOra) ? cOra : new List<string>();
            // SequenceEqual compares the colleague lists in order, ignoring case. The same names
            // listed in a different order count as different and split the range.
            if (colleghiFascia is not null && t.InizioSlot == fine &&
                colleghi.SequenceEqual(colleghiFascia, StringComparer.OrdinalIgnoreCase))
            {
                fine = t.InizioSlot.AddHours(1);
                continue;
            }

            // A range is closed only once it exists, so the first shift simply opens one.
            if (colleghiFascia is not null)
            {
                fasce.Add((inizio, fine, colleghiFascia));
            }

            inizio = t.InizioSlot;
            fine = t.InizioSlot.AddHours(1);
            colleghiFascia = colleghi;
        }

        // The range still open after the loop is added here. An empty input returns an empty list.
        if (colleghiFascia is not null)
        {
            fasce.Add((inizio, fine, colleghiFascia));
        }

        return fasce;
    }

    // Le fasce orarie del dettaglio giornaliero sono per singola ora: in stampa le ore
    // disponibili contigue si raggruppano. Ogni elemento e' (ora di inizio, ora di fine esclusa).
    private static IEnumerable<(int Inizio, int Fine)> FasceContigue(IEnumerable<CellaOra> celle)
    {
        // aperta holds the start hour of the run being built, or null when no run is open.
        // ultimaDisponibile holds the latest available hour seen in that run.
        int? aperta = null;
        int ultimaDisponibile = 0;
        // Cells are sorted by hour first, so their input order does not matter. Only an
        // unavailable cell closes a run; a hour number with no cell at all does not.
        foreach (CellaOra cella in celle.OrderBy(c => c.Ora))
        {
            if (cella.Disponibile)
            {
                // ??= sets the start only on the first available hour of a run. Later hours just
                // move ultimaDisponibile forward.
                aperta ??= cella.Ora;
                ultimaDisponibile = cella.Ora;
            }
            else if (aperta.HasValue)
            {
                // The end is one past the last available hour. Hours 8, 9 and 10 available
                // followed by 11 unavailable yield (8, 11).
                yield return (aperta.Value, ultimaDisponibile + 1);
                aperta = null;
            }
        }

        // A run that reaches the last cell has no closing unavailable cell, so it is emitted here.
        // For example, a final available hour 14 on its own yields (14, 15).
        if (aperta.HasValue)
        {
            yield return (aperta.Value, ultimaDisponibile + 1);
        }
    }

}
