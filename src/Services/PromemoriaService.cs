/*
 * Prepares the reminders sent to members by WhatsApp and e-mail: a member's shifts in a week
 * (stored slots and recurrences, counted once per hour as the calendar counts them), the weekly
 * and event PDFs written into a temporary folder, the Italian message texts, and the WhatsApp
 * chat link handed to the shell. PuliziaCartellaPdf clears the temporary folder, which also
 * receives the exports and the decrypted documents sent to members.
 */
using System.Diagnostics;
using System.Text;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Services;

/// <summary>
/// Promemoria ai radioamatori (turni, eventi, documenti) via WhatsApp ed email.
/// </summary>
public static class PromemoriaService
{
    /// <summary>Cartella dei PDF temporanei: la creano i chiamanti prima di scriverci.</summary>
    public static string CartellaPdfTemporanei { get; } = Path.Combine(Path.GetTempPath(), "ZalbeZo_Pdf");

    /// <summary>Vuoto e' non valido; altrimenti la stessa regola della scheda radioamatore.</summary>
    public static bool TelefonoValido(string? telefono)
        => !string.IsNullOrWhiteSpace(telefono) && DialogoRadioamatoreViewModel.TelefonoValido(telefono);

    public static bool EmailValida(string? email)
        => !string.IsNullOrWhiteSpace(email) && DialogoRadioamatoreViewModel.EmailValida(email);

    /// <summary>
    /// Le ore di disponibilita' del radioamatore da lunedi' a domenica, salvate o da ricorrenza,
    /// in ordine e senza doppioni.
    /// </summary>
    public static List<Disponibilita> TurniSettimana(long radioamatoreId, DateTime lunedi)
        => TurniSettimana(radioamatoreId, lunedi, RicorrentiSettimana(lunedi));

    private static List<Disponibilita> TurniSettimana(long radioamatoreId, DateTime lunedi, ILookup<long, DateTime> ricorrenti)
    {
        var salvate = new DisponibilitaRepository()
            .PerRadioamatore(radioamatoreId, lunedi.Date, lunedi.Date.AddDays(7))
            .Select(d => d.InizioSlot);
        return salvate.Concat(ricorrenti[radioamatoreId]).Distinct().Order()
            .Select(s => new Disponibilita { RadioamatoreId = radioamatoreId, InizioSlot = s })
            .ToList();
    }

    /// <summary>Le ore da ricorrenza della settimana, per radioamatore: un'espansione per tutti.</summary>
    private static ILookup<long, DateTime> RicorrentiSettimana(DateTime lunedi)
    {
        // Ical.Net rifiuta le date Local: la settimana si conta su date "floating".
        lunedi = DateTime.SpecifyKind(lunedi.Date, DateTimeKind.Unspecified);
        return new RicorrenzeService().Espandi(lunedi, lunedi.AddDays(7))
            .ToLookup(o => o.RadioamatoreId, o => o.Giorno.AddHours(o.Ora));
    }

    /// <summary>
    /// Scrive il PDF dei turni della settimana e ne restituisce il percorso. Con usaGruppo ogni
    /// fascia riporta anche gli altri radioamatori disponibili alla stessa ora.
    /// </summary>
    public static string GeneraPdfSettimana(Radioamatore r, DateTime lunedi, IReadOnlyList<Disponibilita> turni, bool usaGruppo)
    {
        var colleghiPerOra = turni.ToDictionary(t => t.InizioSlot, _ => new List<string>());
        if (usaGruppo)
        {
            var ricorrenti = RicorrentiSettimana(lunedi);
            foreach (Radioamatore altro in new RadioamatoreRepository().Elenca().Where(a => a.Id != r.Id))
                foreach (Disponibilita t in TurniSettimana(altro.Id, lunedi, ricorrenti))
                    if (colleghiPerOra.TryGetValue(t.InizioSlot, out List<string>? nomi))
                        nomi.Add(altro.NomeCompleto);
        }

        Directory.CreateDirectory(CartellaPdfTemporanei);
        string percorso = Path.Combine(CartellaPdfTemporanei,
            DocumentiInterniService.SanificaNomeFile($"Turni_{r.NomeCompleto}_{lunedi:yyyy-MM-dd}") + ".pdf");
        PdfExportService.EsportaSettimanaRadioamatore(r, lunedi, turni, colleghiPerOra, percorso);
        return percorso;
    }

    /// <summary>
    /// Scrive il riepilogo dell'evento per un destinatario (un file per destinatario); gli altri
    /// partecipanti compaiono per nome solo con usaGruppo.
    /// </summary>
    public static string GeneraPdfPartecipantiEvento(Evento e, Radioamatore destinatario, IReadOnlyList<Radioamatore> partecipanti, bool usaGruppo)
    {
        List<string> altri = usaGruppo
            ? partecipanti.Where(p => p.Id != destinatario.Id).Select(p => p.NomeCompleto).ToList()
            : [];
        Directory.CreateDirectory(CartellaPdfTemporanei);
        string percorso = Path.Combine(CartellaPdfTemporanei,
            DocumentiInterniService.SanificaNomeFile($"Evento_{e.Id}_{destinatario.Id}_{destinatario.NomeCompleto}") + ".pdf");
        PdfExportService.EsportaRiepilogoEvento(e, destinatario, altri, partecipanti.Count, percorso);
        return percorso;
    }

    /// <summary>Testo del promemoria turni (WhatsApp e corpo dell'email).</summary>
    public static string ComponiMessaggio(Radioamatore r, DateTime lunedi, DateTime domenica)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Ciao {r.Nome},");
        sb.AppendLine($"ecco i tuoi turni della settimana {lunedi:dd/MM}–{domenica:dd/MM}:");
        foreach (var giorno in TurniSettimana(r.Id, lunedi).GroupBy(t => t.InizioSlot.Date))
            sb.AppendLine($"- {giorno.Key:dddd dd/MM}: " +
                string.Join(", ", giorno.Select(t => $"{t.InizioSlot:HH:mm}-{t.FineSlot:HH:mm}")));
        sb.AppendLine("In allegato il PDF con il dettaglio.");
        sb.Append(Firma());
        return sb.ToString();
    }

    /// <summary>Testo del promemoria di un evento.</summary>
    public static string ComponiMessaggioEvento(Radioamatore r, Evento e)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Ciao {r.Nome},");
        sb.AppendLine($"ti ricordiamo l'evento \"{e.Titolo}\" ({e.TipoEventoNome}), {e.PeriodoTesto}.");
        if (!string.IsNullOrWhiteSpace(e.Luogo))
            sb.AppendLine($"Luogo: {e.Luogo}");
        sb.AppendLine("In allegato il PDF con il riepilogo.");
        sb.Append(Firma());
        return sb.ToString();
    }

    /// <summary>Testo personale per l'invio di un documento interno.</summary>
    public static string ComponiMessaggioDocumento(Radioamatore r, DocumentoInterno d)
        => $"Ciao {r.Nome},\n" + TestoDocumento(d) +
           "Il file e' selezionato nella cartella aperta: trascinalo in questa chat.\n" + Firma();

    /// <summary>Testo per l'invio di un documento a piu' destinatari (in Ccn): senza saluto personale.</summary>
    public static string ComponiMessaggioDocumentoBroadcast(DocumentoInterno d)
        => "Buongiorno,\n" + TestoDocumento(d) + "Il documento e' in allegato.\n" + Firma();

    /// <summary>
    /// Apre la chat WhatsApp del numero col messaggio pronto e, se c'e' un file, lo mostra
    /// selezionato in Esplora risorse, da trascinare nella chat.
    /// </summary>
    public static void ApriWhatsApp(string telefono, string messaggio, string? percorsoFile)
    {
        string t = telefono.Trim();
        string cifre = new(t.Where(char.IsDigit).ToArray());
        // Numero internazionale senza '+': un numero italiano senza prefisso prende il 39.
        if (t.StartsWith("00")) cifre = cifre[2..];
        else if (!t.StartsWith('+')) cifre = "39" + cifre;
        Process.Start(new ProcessStartInfo(
            $"https://wa.me/{cifre}?text={Uri.EscapeDataString(messaggio)}") { UseShellExecute = true });
        if (percorsoFile != null)
            Process.Start("explorer.exe", $"/select,\"{percorsoFile}\"");
    }

    /// <summary>Cancella tutto il contenuto della cartella temporanea; non lancia mai.</summary>
    public static void PuliziaCartellaPdf() => DocumentiInterniService.SvuotaCartella(CartellaPdfTemporanei);

    private static string TestoDocumento(DocumentoInterno d)
        => $"ti inviamo il documento \"{d.NomeVisualizzato}\" ({d.Categoria}).\n" +
           (string.IsNullOrWhiteSpace(d.Note) ? "" : $"Note: {d.Note}\n");

    private static string Firma() => ImpostazioniService.LeggiCircolo() is { Length: > 0 } circolo
        ? $"Saluti,\n{circolo}"
        : "Saluti";
}
