/*
 * Schema and migrations, settings, file encryption, database and documents backups and the
 * new-PC export and import.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using Dapper;
using Microsoft.Data.Sqlite;
using ZalbeZo.Data;
using ZalbeZo.Models;

namespace ZalbeZo.Tests;

/// <summary>
/// Tests the data layer on a fresh database each time: the schema version and migrations, settings
/// with and without a database, and the encrypted SMTP and portal secrets. It also covers file
/// encryption, daily database backups, zipped document backups, and the new-PC export and its
/// import. Several tests break things on purpose, by dropping columns, locking a file or using a
/// wrong passphrase. They then check what is left on disk, to show whether an operation rolls back
/// or leaves partial output.
/// </summary>
public class DatiTests
{
    [Fact]
    public void Schema_NuovoAllaVersione18_MigrazioniRipetibiliAnnullateSeFallisconoEFileCifrato()
    {
        Ambiente.NuovoDatabase();
        // Running migrations on a database already at the latest version, and creating the schema
        // again, are both harmless.
        DatabaseInitializer.VerificaMigrazioni();
        DatabaseInitializer.CreaSchema();
        using (var c = DatabaseContext.ApriConnessione())
            Assert.Equal("18", c.ExecuteScalar<string>("SELECT Valore FROM Impostazioni WHERE Chiave = 'SchemaVersione'"));

        // A step that fails halfway leaves the schema as it was, so the upgrade can run again.
        using (var c = DatabaseContext.ApriConnessione())
            c.Execute(@"ALTER TABLE Protocollo DROP COLUMN NomeFileAllegato; ALTER TABLE DocumentiInterni DROP COLUMN DataPubblicazione;
                UPDATE Impostazioni SET Valore = '15' WHERE Chiave = 'SchemaVersione'");
        // With NomeOriginaleAllegato still present, the step that re-adds the dropped columns
        // fails.
        Assert.Throws<SqliteException>(DatabaseInitializer.VerificaMigrazioni);
        using (var c = DatabaseContext.ApriConnessione())
        {
            // The part of the step that had already run was rolled back, so NomeFileAllegato is
            // still missing.
            Assert.Equal(0, c.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info('Protocollo') WHERE name = 'NomeFileAllegato'"));
            // Dropping the remaining column lets the whole step run on the retry, which reaches
            // version 18.
            c.Execute("ALTER TABLE Protocollo DROP COLUMN NomeOriginaleAllegato");
        }
        DatabaseInitializer.VerificaMigrazioni();
        using (var c = DatabaseContext.ApriConnessione())
            Assert.Equal("18", c.ExecuteScalar<string>("SELECT Valore FROM Impostazioni WHERE Chiave = 'SchemaVersione'"));

        // Without the key the file does not open: SQLite3MC encrypts it.
        SqliteConnection.ClearAllPools();
        using var senzaChiave = new SqliteConnection($"Data Source={App.PercorsoDatabase};Pooling=False");
        senzaChiave.Open();
        // The connection opens without a key, and the error appears at the first read.
        Assert.Throws<SqliteException>(() => senzaChiave.ExecuteScalar<long>("SELECT COUNT(*) FROM Impostazioni"));
    }

    [Fact]
    public void Impostazioni_SenzaDatabaseValoriPredefinitiESenzaCreareFile_PoiUpsert()
    {
        // Reading settings without a database returns defaults and must not create the file.
        Ambiente.NuovoDatabase(conSchema: false);
        Assert.Equal("Chiaro", ImpostazioniService.LeggiTema());
        Assert.Null(ImpostazioniService.LeggiCircolo());
        Assert.Null(ImpostazioniService.LeggiSmtpHost());
        Assert.False(File.Exists(App.PercorsoDatabase));

        DatabaseInitializer.CreaSchema();
        // Writing the same key twice updates one row instead of failing.
        ImpostazioniService.ImpostaTema("Scuro");
        ImpostazioniService.ImpostaTema("Chiaro");
        Assert.Equal("Chiaro", ImpostazioniService.LeggiTema());
        ImpostazioniService.ImpostaCartellaBackupSecondaria("/media/backup");
        Assert.Equal("/media/backup", ImpostazioniService.LeggiCartellaBackupSecondaria());
        // A blank folder clears the setting, which then reads as null.
        ImpostazioniService.ImpostaCartellaBackupSecondaria(" ");
        Assert.Null(ImpostazioniService.LeggiCartellaBackupSecondaria());
    }

    [Fact]
    public void PasswordCifrate_SmtpEPortaleSeparate()
    {
        Ambiente.NuovoDatabase();
        // A secret that was never saved reads as null.
        Assert.Null(PortaleWebPasswordService.Leggi());
        SmtpPasswordService.Salva("smtp-segreta");
        PortaleWebPasswordService.Salva("frase del portale");
        Assert.Equal("smtp-segreta", SmtpPasswordService.Leggi());
        Assert.Equal("frase del portale", PortaleWebPasswordService.Leggi());
        // The portal key file does not hold the phrase in plain text.
        Assert.DoesNotContain("portale", File.ReadAllText(Path.Combine(App.CartellaDati, "portale.key")));
    }

    [Fact]
    public void CifraturaFile_AndataERitorno_ManomissioneRifiutata()
    {
        Ambiente.NuovoDatabase();
        string cartella = Ambiente.CartellaTemp();
        string chiaro = Path.Combine(cartella, "a.txt"), cifrato = Path.Combine(cartella, "a.enc"), uscita = Path.Combine(cartella, "b.txt");
        File.WriteAllText(chiaro, "verbale riservato");
        FileCryptoService.Cifra(chiaro, cifrato);
        // Encryption adds exactly 28 bytes, so the 17-byte text becomes 45.
        Assert.Equal(new FileInfo(chiaro).Length + 28, new FileInfo(cifrato).Length);
        FileCryptoService.Decifra(cifrato, uscita);
        Assert.Equal("verbale riservato", File.ReadAllText(uscita));

        byte[] dati = File.ReadAllBytes(cifrato);
        // Flipping one bit of the last byte makes decryption fail.
        dati[^1] ^= 1;
        File.WriteAllBytes(cifrato, dati);
        File.Delete(uscita);
        Assert.ThrowsAny<CryptographicException>(() => FileCryptoService.Decifra(cifrato, uscita));
        // A failed decryption leaves no output file behind.
        Assert.False(File.Exists(uscita));
    }

    [Fact]
    public void BackupDatabase_UnoAlGiorno_RipristinoRiportaIDati()
    {
        Ambiente.NuovoDatabase();
        // A fresh install has no backups.
        Assert.Empty(BackupService.ElencoBackup());
        ImpostazioniService.ImpostaCircolo("Prima");
        // The first call of the day makes a backup, and the second returns false.
        Assert.True(BackupService.EseguiSeNecessario());
        Assert.False(BackupService.EseguiSeNecessario());
        ImpostazioniService.ImpostaCircolo("Dopo");

        // Restoring the only backup brings back the earlier club name.
        BackupService.Ripristina(BackupService.ElencoBackup().Single().FullName);
        Assert.Equal("Prima", ImpostazioniService.LeggiCircolo());
    }

    [Fact]
    public void BackupDatabase_CopiaSulDiscoSecondario()
    {
        Ambiente.NuovoDatabase();
        string secondario = Ambiente.CartellaTemp();
        ImpostazioniService.ImpostaCartellaBackupSecondaria(secondario);
        Assert.True(BackupService.EseguiSeNecessario());
        // The copy goes into a ZalbeZo subfolder of the secondary folder, under a dati_*.db name.
        Assert.Single(Directory.GetFiles(Path.Combine(secondario, "ZalbeZo"), "dati_*.db"));
    }

    [Fact]
    public void BackupDocumenti_SenzaFileNienteZip_FileBloccatoNessunoZipParziale()
    {
        Ambiente.NuovoDatabase();
        // With no documents there is no zip, and not even the backup folder.
        Assert.False(BackupService.EseguiBackupDocumentiSeNecessario());
        Assert.False(Directory.Exists(BackupService.CartellaBackupDocumenti));

        Directory.CreateDirectory(DocumentiInterniService.CartellaDocumenti);
        File.WriteAllText(Path.Combine(DocumentiInterniService.CartellaDocumenti, "a.enc"), "a");
        string bloccato = Path.Combine(DocumentiInterniService.CartellaDocumenti, "b.enc");
        File.WriteAllText(bloccato, "b");
        // An open handle with FileShare.None makes reading b.enc fail.
        using (new FileStream(bloccato, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.ThrowsAny<IOException>(() => BackupService.EseguiBackupDocumentiSeNecessario());
        // The failure leaves no partial zip.
        Assert.Empty(Directory.GetFiles(BackupService.CartellaBackupDocumenti));

        // Once the handle is released, both files go into the zip.
        Assert.True(BackupService.EseguiBackupDocumentiSeNecessario());
        using var zip = ZipFile.OpenRead(Directory.GetFiles(BackupService.CartellaBackupDocumenti).Single());
        Assert.Equal(["a.enc", "b.enc"], zip.Entries.Select(e => e.FullName).Order());
    }

    [Fact]
    public void NuovoPC_EsportazioneCompletaEImportazione()
    {
        Ambiente.NuovoDatabase();
        ImpostazioniService.ImpostaCircolo("Circolo esportato");
        string cartella = Ambiente.CartellaTemp();
        string documento = Path.Combine(cartella, "verbale.pdf");
        File.WriteAllText(documento, "contenuto");
        // One internal document and one protocol attachment are made from the same source file.
        DocumentiInterniService.Salva(documento, "Verbale", "Verbali", null, "admin");
        string allegato = ProtocolloAllegatiService.Salva(documento);
        string pacchetto = Path.Combine(cartella, "nuovo-pc.zip");
        BackupService.EsportaPerNuovoPC(pacchetto, "passphrase lunga", includiDocumenti: true);
        using (var zip = ZipFile.OpenRead(pacchetto))
            Assert.Equal(["DOCUMENTI/", "PROTOCOLLO/" + allegato, "chiave.bin", "dati.db"],
                zip.Entries.Select(e => e.FullName.StartsWith("DOCUMENTI/") ? "DOCUMENTI/" : e.FullName).Order(StringComparer.Ordinal));

        // The new PC: another key and an empty folder.
        Ambiente.NuovoDatabase(conSchema: false);
        // A wrong passphrase throws and writes no database.
        Assert.ThrowsAny<CryptographicException>(() => BackupService.ImportaDaNuovoPC(pacchetto, "passphrase errata"));
        Assert.False(File.Exists(App.PercorsoDatabase));

        // The right passphrase restores the settings, a document that decrypts again, and the
        // attachment.
        BackupService.ImportaDaNuovoPC(pacchetto, "passphrase lunga");
        Assert.Equal("Circolo esportato", ImpostazioniService.LeggiCircolo());
        var doc = DocumentiInterniService.Elenca().Single();
        Assert.Equal("contenuto", File.ReadAllText(DocumentiInterniService.DecifraInCartella(doc, cartella)));
        Assert.True(File.Exists(Path.Combine(ProtocolloAllegatiService.CartellaAllegati, allegato)));
    }

    [Fact]
    public void NuovoPC_PacchettoSenzaChiave()
    {
        Ambiente.NuovoDatabase();
        string pacchetto = Path.Combine(Ambiente.CartellaTemp(), "vuoto.zip");
        using (ZipFile.Open(pacchetto, ZipArchiveMode.Create)) { }
        // A package without chiave.bin is refused with InvalidDataException.
        Assert.Throws<InvalidDataException>(() => BackupService.ImportaDaNuovoPC(pacchetto, "x"));
    }

    /// <summary>
    /// Rileva takes the domain after the last @, ignoring case and trailing spaces, and maps it to
    /// a known host; unknown domains and addresses without @ give null.
    /// </summary>
    [Theory]
    [InlineData("socio@gmail.com", "smtp.gmail.com")]
    [InlineData("a@b@LIBERO.it ", "smtp.libero.it")]
    [InlineData("nessuno@sconosciuto.example", null)]
    [InlineData("senza-chiocciola", null)]
    public void PresetSmtp(string email, string? host)
        => Assert.Equal(host, SmtpPresetService.Rileva(email)?.Host);
}
