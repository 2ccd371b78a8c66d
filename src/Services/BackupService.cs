/*
 * Keeps the club's data recoverable in three ways: a dated daily copy of the database file, a
 * dated daily zip of the internal documents and protocol attachments, and a passphrase-protected
 * package for moving to another PC. Each daily job skips if today's file already exists. Otherwise
 * it writes the file, prunes its folder to the newest thirty by creation time, then mirrors the
 * new file to the optional secondary folder. Every copy of the live database first clears the
 * SQLite connection pools and goes through ConRiprova, so brief locks held by other processes are
 * retried instead of failing at once.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using ZalbeZo;

namespace ZalbeZo.Services;

/// <summary>
/// Copia di sicurezza del database: una copia al giorno, tenendo le ultime 30, nella cartella
/// Backup dentro la cartella dati. Dopo la copia locale, se in Impostazioni è configurata la
/// cartella del disco secondario, la copia viene replicata lì (<see cref="MirrorSuDiscoSecondario"/>).
/// </summary>
public static class BackupService
{
    /// <summary>
    /// Created on demand by EseguiSeNecessario, so it may not exist yet when ElencoBackup is
    /// called.
    /// </summary>
    public static string CartellaBackup { get; } = Path.Combine(App.CartellaDati, "Backup");

    private const int GiorniDaConservare = 30;

    public static bool EseguiSeNecessario()
    {
        Directory.CreateDirectory(CartellaBackup);
        // The name uses the local date, so a second call on the same day finds the file and
        // returns false; after midnight a new file is made.
        string percorsoOggi = Path.Combine(CartellaBackup, $"dati_{DateTime.Now:yyyy-MM-dd}.db");
        if (File.Exists(percorsoOggi))
            return false;

        // Closes pooled connections so their handles on the database file are released before it
        // is copied.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // If the copy is still blocked after ten attempts the IOException propagates, and rotation
        // and mirroring do not run.
        ConRiprova(() => File.Copy(App.PercorsoDatabase, percorsoOggi, overwrite: true));
        // Pruning runs after the copy, so today's file counts among the thirty kept.
        Ruota();
        MirrorSuDiscoSecondario(percorsoOggi);
        return true;
    }

    /// <summary>Tiene solo gli ultimi GiorniDaConservare backup, eliminando i più vecchi.</summary>
    private static void Ruota()
    {
        // Ordine per data di creazione, non per nome: il nome è una stringa ordinabile solo "più o meno".
        var backup = new DirectoryInfo(CartellaBackup).GetFiles("dati_*.db")
            .OrderByDescending(f => f.CreationTimeUtc)
            .Skip(GiorniDaConservare);
        // Example: with 31 backups, Skip(30) leaves only the oldest one, which is deleted; with 30
        // or fewer nothing is removed.
        foreach (var vecchio in backup)
            vecchio.Delete();
    }

    /// <summary>I backup disponibili, dal più recente.</summary>
    public static IEnumerable<FileInfo> ElencoBackup()
    {
        // Returns an empty sequence rather than throwing when no backup has ever been made.
        if (!Directory.Exists(CartellaBackup))
            return [];
        return new DirectoryInfo(CartellaBackup).GetFiles("dati_*.db")
            .OrderByDescending(f => f.CreationTimeUtc);
    }

    /// <summary>
    /// Ripristina un backup. Il database attuale viene sostituito interamente.
    /// Le eventuali migrazioni mancanti vengono applicate subito.
    /// </summary>
    public static void Ripristina(string percorsoBackup)
    {
        // Pooled connections would keep the database file open and block overwriting it.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        ConRiprova(() => File.Copy(percorsoBackup, App.PercorsoDatabase, overwrite: true));
        // Runs after the copy so that an older backup is brought up to the current schema before
        // it is used.
        DatabaseInitializer.VerificaMigrazioni();
    }

    /// <summary>Cartella dove finiscono gli zip dei backup documenti interni (documenti + allegati protocollo).</summary>
    public static string CartellaBackupDocumenti { get; } = Path.Combine(App.CartellaDati, "BackupDocumenti");

    private const int GiorniDaConservareDocumenti = 30;

    /// <summary>
    /// Backup giornaliero dei documenti interni e degli allegati protocollo: 1 zip al giorno,
    /// tenendo gli ultimi 30.
    /// </summary>
    public static bool EseguiBackupDocumentiSeNecessario()
    {
        string cartellaDocumenti = DocumentiInterniService.CartellaDocumenti;
        string cartellaAllegatiProtocollo = ProtocolloAllegatiService.CartellaAllegati;
        // A missing folder counts as empty; only top-level files are taken, and subfolders are not
        // walked.
        string[] fileDocumenti = Directory.Exists(cartellaDocumenti) ? Directory.GetFiles(cartellaDocumenti) : [];
        string[] fileAllegatiProtocollo = Directory.Exists(cartellaAllegatiProtocollo) ? Directory.GetFiles(cartellaAllegatiProtocollo) : [];
        // With nothing to archive it returns false without creating the backup folder or checking
        // for today's zip.
        if (fileDocumenti.Length == 0 && fileAllegatiProtocollo.Length == 0)
            return false;

        Directory.CreateDirectory(CartellaBackupDocumenti);
        string percorsoOggi = Path.Combine(CartellaBackupDocumenti, $"documentivari_{DateTime.Now:yyyy-MM-dd}.zip");
        if (File.Exists(percorsoOggi))
            return false;

        // Documents go at the root of the zip and attachments under PROTOCOLLO/, which is the
        // prefix RipristinaDocumenti uses to route them back. A file that cannot be read removes
        // the partial zip, so the next call makes the day's backup again.
        try
        {
            using (ZipArchive archivio = ZipFile.Open(percorsoOggi, ZipArchiveMode.Create))
            {
                foreach (string file in fileDocumenti)
                    archivio.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
                foreach (string file in fileAllegatiProtocollo)
                    archivio.CreateEntryFromFile(file, "PROTOCOLLO/" + Path.GetFileName(file), CompressionLevel.Optimal);
            }
        }
        catch
        {
            File.Delete(percorsoOggi);
            throw;
        }

        // Pruning runs after the new zip is closed, so today's archive counts among the thirty
        // kept.
        RuotaDocumenti();
        MirrorSuDiscoSecondario(percorsoOggi);
        return true;
    }

    private static void RuotaDocumenti()
    {
        var zip = new DirectoryInfo(CartellaBackupDocumenti).GetFiles("documentivari_*.zip")
            .OrderByDescending(f => f.CreationTimeUtc)
            .Skip(GiorniDaConservareDocumenti);
        foreach (var vecchio in zip)
            vecchio.Delete();
    }

    public static IEnumerable<FileInfo> ElencoBackupDocumenti()
    {
        if (!Directory.Exists(CartellaBackupDocumenti))
            return [];
        return new DirectoryInfo(CartellaBackupDocumenti).GetFiles("documentivari_*.zip")
            .OrderByDescending(f => f.CreationTimeUtc);
    }

    /// <summary>Ripristina i file di uno zip di backup documenti nelle cartelle di lavoro (sovrascrivendo).</summary>
    public static void RipristinaDocumenti(string percorsoBackupZip)
    {
        // Both target folders are created first, because ExtractToFile needs the destination
        // directory to exist.
        Directory.CreateDirectory(DocumentiInterniService.CartellaDocumenti);
        Directory.CreateDirectory(ProtocolloAllegatiService.CartellaAllegati);
        using ZipArchive archivio = ZipFile.OpenRead(percorsoBackupZip);
        foreach (ZipArchiveEntry voce in archivio.Entries)
        {
            // Entries with an empty Name are folder entries and have nothing to extract.
            if (string.IsNullOrEmpty(voce.Name))
                continue;
            // Only the file name is kept, so an entry under any other prefix still lands flat in
            // the documents folder; an existing file with the same name is replaced.
            string destinazione = voce.FullName.StartsWith("PROTOCOLLO/", StringComparison.Ordinal)
                ? Path.Combine(ProtocolloAllegatiService.CartellaAllegati, voce.Name)
                : Path.Combine(DocumentiInterniService.CartellaDocumenti, voce.Name);
            voce.ExtractToFile(destinazione, overwrite: true);
        }
    }

    // Cifratura dell'esportazione per nuovo PC: AES-GCM con chiave da PBKDF2 (SHA-256, 600 000
    // iterazioni) della passphrase. Senza la passphrase la chiave del database non è leggibile.
    private const int IterazioniPbkdf2 = 600_000;

    /// <summary>
    /// Scrive un archivio che contiene il database attuale e la sua chiave, cifrata con AES-GCM
    /// (chiave da PBKDF2 della passphrase). Su richiesta include anche documenti interni e
    /// allegati protocollo.
    /// </summary>
    public static void EsportaPerNuovoPC(string percorsoFile, string passphrase, bool includiDocumenti = false)
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // The database key comes back as a hex string and is encrypted as raw bytes.
        var chiaveDb = Convert.FromHexString(DatabaseKeyService.OttieniOCrea());
        // A fresh random salt and nonce per export give a different ciphertext each time; both are
        // stored in clear in chiave.bin because the import needs them.
        var sale = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        var nonce = System.Security.Cryptography.RandomNumberGenerator.GetBytes(12);
        // Formato di chiave.bin: sale, nonce, tag GCM (16 byte), testo cifrato.
        var tag = new byte[16];
        var testoCifrato = new byte[chiaveDb.Length];
        // Derives a 32-byte AES-256 key from the passphrase; the 16-byte tag is what lets
        // ImportaDaNuovoPC detect a wrong passphrase.
        using (var aesGcm = new AesGcm(
            Rfc2898DeriveBytes.Pbkdf2(passphrase, sale, IterazioniPbkdf2, HashAlgorithmName.SHA256, 32),
            tag.Length))
        {
            aesGcm.Encrypt(nonce, chiaveDb, testoCifrato, tag);
        }

        // ZipArchiveMode.Create fails on an existing file, so any file already at the target is
        // removed first.
        if (File.Exists(percorsoFile))
            File.Delete(percorsoFile);
        using (var archivio = ZipFile.Open(percorsoFile, ZipArchiveMode.Create))
        {
            // The database goes in as dati.db at the root, read with retry because another process
            // may briefly hold it.
            ConRiprova(() => archivio.CreateEntryFromFile(App.PercorsoDatabase, "dati.db"));
            var voce = archivio.CreateEntry("chiave.bin");
            using (var flusso = voce.Open())
            using (var bw = new BinaryWriter(flusso))
            {
                // Write(byte[]) adds no length prefix, so this fixed 16/12/16-byte order must
                // match the reads in ImportaDaNuovoPC.
                bw.Write(sale);
                bw.Write(nonce);
                bw.Write(tag);
                bw.Write(testoCifrato);
            }

            // Returning inside the using still disposes the archive, so the package then holds
            // just dati.db and chiave.bin.
            if (!includiDocumenti)
                return;
            // Documenti interni e allegati protocollo, sotto cartelle dedicate nel pacchetto.
            string cartellaDocumenti = DocumentiInterniService.CartellaDocumenti;
            string cartellaAllegatiProtocollo = ProtocolloAllegatiService.CartellaAllegati;
            if (Directory.Exists(cartellaDocumenti))
                foreach (string file in Directory.GetFiles(cartellaDocumenti))
                    archivio.CreateEntryFromFile(file, "DOCUMENTI/" + Path.GetFileName(file), CompressionLevel.Optimal);
            if (Directory.Exists(cartellaAllegatiProtocollo))
                foreach (string file in Directory.GetFiles(cartellaAllegatiProtocollo))
                    archivio.CreateEntryFromFile(file, "PROTOCOLLO/" + Path.GetFileName(file), CompressionLevel.Optimal);
        }
    }

    /// <summary>
    /// Legge un archivio esportato e sostituisce database e chiave del database di questo PC.
    /// Con passphrase errata la decifratura fallisce prima di scrivere qualsiasi cosa.
    /// </summary>
    public static void ImportaDaNuovoPC(string percorsoFile, string passphrase)
    {
        using (var archivio = ZipFile.OpenRead(percorsoFile))
        {
            // Both required entries are checked before anything on disk changes.
            var voceChiave = archivio.GetEntry("chiave.bin")
                ?? throw new InvalidDataException("Archivio non valido: manca chiave.bin");
            byte[] sale, nonce, tag, testoCifrato;
            using (var flusso = voceChiave.Open())
            using (var br = new BinaryReader(flusso))
            {
                sale = br.ReadBytes(16);
                nonce = br.ReadBytes(12);
                tag = br.ReadBytes(16);
                // The ciphertext is whatever follows the 44 header bytes; for example, a 76-byte
                // entry gives 32 bytes of key.
                testoCifrato = br.ReadBytes((int)(voceChiave.Length - 16 - 12 - 16));
            }
            var chiaveDb = new byte[testoCifrato.Length];
            using (var aesGcm = new AesGcm(
                Rfc2898DeriveBytes.Pbkdf2(passphrase, sale, IterazioniPbkdf2, HashAlgorithmName.SHA256, 32),
                tag.Length))
            {
                // Decrypt throws when the tag does not match, as with a wrong passphrase or an
                // altered package, so the method stops before the database is replaced.
                aesGcm.Decrypt(nonce, testoCifrato, tag, chiaveDb);
            }

            var voceDb = archivio.GetEntry("dati.db")
                ?? throw new InvalidDataException("Archivio non valido: manca dati.db");
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // The database file is overwritten before the key is imported; later connections need
            // both to match.
            EstraiConRiprova(voceDb, App.PercorsoDatabase);
            DatabaseKeyService.Importa(chiaveDb);
            // Migrations run on the imported file, so a package with an older schema is upgraded.
            DatabaseInitializer.VerificaMigrazioni();

            // Se il pacchetto include documenti e allegati, si ripristinano nelle cartelle di lavoro.
            if (archivio.Entries.Any(v => v.FullName.StartsWith("DOCUMENTI/", StringComparison.Ordinal)
                || v.FullName.StartsWith("PROTOCOLLO/", StringComparison.Ordinal)))
            {
                Directory.CreateDirectory(DocumentiInterniService.CartellaDocumenti);
                Directory.CreateDirectory(ProtocolloAllegatiService.CartellaAllegati);
                foreach (ZipArchiveEntry voce in archivio.Entries)
                {
                    if (string.IsNullOrEmpty(voce.Name))
                        continue;
                    // dati.db and chiave.bin match neither prefix and are skipped here.
                    if (voce.FullName.StartsWith("PROTOCOLLO/", StringComparison.Ordinal))
                        voce.ExtractToFile(Path.Combine(ProtocolloAllegatiService.CartellaAllegati, voce.Name), overwrite: true);
                    else if (voce.FullName.StartsWith("DOCUMENTI/", StringComparison.Ordinal))
                        voce.ExtractToFile(Path.Combine(DocumentiInterniService.CartellaDocumenti, voce.Name), overwrite: true);
                }
            }
        }
    }

    /// <summary>
    /// Se è configurato un disco secondario (<see cref="ImpostazioniService.LeggiCartellaBackupSecondaria"/>),
    /// vi copia il file appena creato nella cartella di backup locale, creando la cartella di
    /// destinazione se manca. Se la cartella non è raggiungibile la copia viene saltata in silenzio.
    /// </summary>
    private static void MirrorSuDiscoSecondario(string percorsoSorgente)
    {
        string? cartellaSecondaria = ImpostazioniService.LeggiCartellaBackupSecondaria();
        // With no secondary folder configured, only the local copy exists.
        if (string.IsNullOrWhiteSpace(cartellaSecondaria))
            return;
        // Any exception inside is swallowed, so a mirroring failure never undoes or reports
        // against the local backup.
        try
        {
            // Files go into a ZalbeZo subfolder of the configured path with the same
            // name, so a repeat copy overwrites it.
            string dest = Path.Combine(cartellaSecondaria, "ZalbeZo",
                Path.GetFileName(percorsoSorgente));
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            File.Copy(percorsoSorgente, dest, true);
        }
        catch { /* Secondario non raggiungibile: resta il backup locale. */ }
    }

    /// <summary>Estrae la voce sovrascrivendo la destinazione, riprovando se il file è bloccato.</summary>
    private static void EstraiConRiprova(ZipArchiveEntry voce, string destinazione)
        => ConRiprova(() => voce.ExtractToFile(destinazione, overwrite: true));

    /// <summary>Antivirus e Everything tengono i file aperti per pochi istanti.</summary>
    private static void ConRiprova(Action azione)
    {
        // Example: nine IOExceptions in a row wait 9 × 200 ms = 1.8 s before the tenth attempt; if
        // that one fails too, the filter is false and the IOException reaches the caller. Other
        // exception types are never retried.
        for (int tentativo = 1; ; tentativo++)
        {
            try { azione(); return; }
            catch (IOException) when (tentativo < 10) { Thread.Sleep(200); }
        }
    }
}
