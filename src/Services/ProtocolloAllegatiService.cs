/*
 * Keeps the mail register's attachments as encrypted files in a flat folder under the data folder.
 * Salva encrypts the chosen file under a new GUID name and returns that bare name, which the entry
 * stores. DecifraInTemp decrypts an attachment into a private temporary folder under its original
 * name, so the shell can open it by its extension, and PuliziaCartellaTemp clears those copies.
 */

namespace ZalbeZo.Services;

/// <summary>
/// Allegati cifrati del protocollo: la cifratura su disco e' in FileCryptoService, il nome del
/// file salvato resta nella voce di protocollo (NomeFileAllegato).
/// </summary>
public static class ProtocolloAllegatiService
{
    public static string CartellaAllegati { get; } = Path.Combine(App.CartellaDati, "ProtocolloAllegati");
    private static string CartellaTemp { get; } = Path.Combine(Path.GetTempPath(), "ZalbeZo_Protocollo");

    /// <summary>Cifra il file nella cartella allegati e restituisce il nome del file salvato.</summary>
    public static string Salva(string percorsoOriginale)
    {
        Directory.CreateDirectory(CartellaAllegati);
        string nomeCifrato = $"{Guid.NewGuid():N}.enc";
        FileCryptoService.Cifra(percorsoOriginale, Path.Combine(CartellaAllegati, nomeCifrato));
        return nomeCifrato;
    }

    /// <summary>Decifra l'allegato nella cartella temporanea, col nome originale, e ne restituisce il percorso.</summary>
    public static string DecifraInTemp(string nomeFileAllegato, string? nomeOriginaleAllegato)
    {
        Directory.CreateDirectory(CartellaTemp);
        // Without an original name the stored name is used, so the file still decrypts.
        string nome = string.IsNullOrWhiteSpace(nomeOriginaleAllegato) ? nomeFileAllegato : nomeOriginaleAllegato;
        string percorsoTemp = Path.Combine(CartellaTemp, DocumentiInterniService.SanificaNomeFile(nome));
        FileCryptoService.Decifra(Path.Combine(CartellaAllegati, nomeFileAllegato), percorsoTemp);
        return percorsoTemp;
    }

    /// <summary>Cancella le copie decifrate lasciate nella cartella temporanea.</summary>
    public static void PuliziaCartellaTemp() => DocumentiInterniService.SvuotaCartella(CartellaTemp);
}
