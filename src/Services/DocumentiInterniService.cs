/*
 * Keeps internal documents as encrypted files in the data folder, with their metadata stored
 * through the repository. Saving encrypts the source into a new GUID-named .enc file and then
 * writes the row. Updating can swap the file for a new one. Opening decrypts the file into a
 * temporary folder under its display name and hands it to the shell. Deleting removes the file and
 * then the row, and PuliziaCartellaTemp clears decrypted copies left in the temporary folder.
 */
using System.Diagnostics;
using System.IO;
using ZalbeZo.Data;
using ZalbeZo.Models;

namespace ZalbeZo.Services;

/// <summary>
/// Orchestrazione file-system + DB per i Documenti interni: la cifratura su disco
/// e' in FileCryptoService, l'archivio e' in Data/DocumentoInternoRepository.
/// </summary>
public static class DocumentiInterniService
{
    public static string CartellaDocumenti { get; } = Path.Combine(App.CartellaDati, "DocumentiInterni");
    private static string CartellaTemp { get; } = Path.Combine(Path.GetTempPath(), "ZalbeZo_DocInterni");

    private static readonly DocumentoInternoRepository Repo = new();

    public static IEnumerable<DocumentoInterno> Elenca() => Repo.Elenca();

    public static void Salva(string percorsoOriginale, string nomeVisualizzato, string categoria, string? note, string utente, DateTime? dataPubblicazione = null)
    {
        Directory.CreateDirectory(CartellaDocumenti);
        // The "N" format gives 32 hex digits with no hyphens, so stored names do not reveal the
        // display name.
        string nomeCifrato = $"{Guid.NewGuid():N}.enc";
        // The file is encrypted before the row is created, so if encryption throws, no row is
        // written.
        FileCryptoService.Cifra(percorsoOriginale, Path.Combine(CartellaDocumenti, nomeCifrato));
        Repo.Crea(new DocumentoInterno
        {
            NomeVisualizzato = nomeVisualizzato,
            NomeFileSalvato = nomeCifrato,
            Estensione = Path.GetExtension(percorsoOriginale),
            Categoria = categoria,
            Note = note,
            CreatoDa = utente,
            DataPubblicazione = dataPubblicazione
        });
    }

    public static void Aggiorna(DocumentoInterno d, string nomeVisualizzato, string categoria, string? note, string? nuovoPercorsoFile, DateTime? dataPubblicazione)
    {
        string? vecchioFile = null;
        if (nuovoPercorsoFile is not null)
        {
            // The replacement gets a fresh GUID name, and the old encrypted file is deleted only
            // once the row points at the new one, so a replacement that fails loses nothing.
            vecchioFile = Path.Combine(CartellaDocumenti, d.NomeFileSalvato);
            string nuovoCifrato = $"{Guid.NewGuid():N}.enc";
            FileCryptoService.Cifra(nuovoPercorsoFile, Path.Combine(CartellaDocumenti, nuovoCifrato));
            d.NomeFileSalvato = nuovoCifrato;
            d.Estensione = Path.GetExtension(nuovoPercorsoFile);
        }
        d.NomeVisualizzato = nomeVisualizzato;
        d.Categoria = categoria;
        d.Note = note;
        d.DataPubblicazione = dataPubblicazione;
        // Writes the metadata changes whether or not the file was replaced.
        Repo.Aggiorna(d);
        if (vecchioFile is not null && File.Exists(vecchioFile)) File.Delete(vecchioFile);
    }

    public static string DecifraInTemp(DocumentoInterno d) => DecifraInCartella(d, CartellaTemp);

    public static string DecifraInCartella(DocumentoInterno d, string cartellaDestinazione)
    {
        Directory.CreateDirectory(cartellaDestinazione);
        // The output name is the sanitized display name plus the stored extension. For example,
        // "Verbale a/b" with ".pdf" becomes "Verbale a_b.pdf".
        string percorsoTemp = Path.Combine(cartellaDestinazione, SanificaNomeFile(d.NomeVisualizzato) + d.Estensione);
        FileCryptoService.Decifra(Path.Combine(CartellaDocumenti, d.NomeFileSalvato), percorsoTemp);
        return percorsoTemp;
    }

    public static void Apri(DocumentoInterno d)
    {
        string percorsoTemp = DecifraInTemp(d);
        // UseShellExecute opens the file with the program that Windows associates with its
        // extension.
        Process.Start(new ProcessStartInfo(percorsoTemp) { UseShellExecute = true });
    }

    public static void Elimina(DocumentoInterno d)
    {
        string path = Path.Combine(CartellaDocumenti, d.NomeFileSalvato);
        // Deletes the encrypted file first, then removes the repository row.
        if (File.Exists(path)) File.Delete(path);
        Repo.Elimina(d.Id);
    }

    /// <summary>Cancella i file decifrati lasciati nella cartella temporanea dalle aperture precedenti.</summary>
    public static void PuliziaCartellaTemp() => SvuotaCartella(CartellaTemp);

    /// <summary>Cancella i file della cartella e poi la cartella, ignorando gli errori (anche per le altre cartelle temporanee).</summary>
    internal static void SvuotaCartella(string cartella)
    {
        if (!Directory.Exists(cartella)) return;
        foreach (string f in Directory.EnumerateFiles(cartella))
        {
            // Errors on a single file, for example one still open in another program, are ignored
            // so the loop can continue.
            try { File.Delete(f); } catch { }
        }
        // Deleting the folder fails while any files remain, and that error is ignored too.
        try { Directory.Delete(cartella); } catch { }
    }

    internal static string SanificaNomeFile(string nome)
    {
        // Replaces every character that is not allowed in a file name with an underscore.
        foreach (char c in Path.GetInvalidFileNameChars())
            nome = nome.Replace(c, '_');
        return nome;
    }
}
