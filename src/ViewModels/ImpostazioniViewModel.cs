/*
 * Loads the saved settings into bindable properties when it is constructed, lets the view edit
 * them, and writes each group back through its own save method. The letterhead is stored as one
 * newline-separated string: the constructor splits it into the club and e-mail fields, and
 * SalvaCartaIntestataMimit joins them again in the same format. Backup file lists are filled by
 * Carica, which the constructor calls last. The passphrase status is read from storage each time
 * it is accessed, so the view must call SegnalaPassphrasePortaleSalvata after saving one. The QR
 * image is built once for each instance.
 */
using System.IO;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ZalbeZo.Services;
using ZalbeZo.Api;
using ZalbeZo.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using QRCoder;
 
namespace ZalbeZo.ViewModels
{
    public partial class ImpostazioniViewModel : ObservableObject
    {
        public string CartellaBackup => BackupService.CartellaBackup;
        public string CartellaBackupDocumenti => BackupService.CartellaBackupDocumenti;
        public ObservableCollection<FileInfo> Backups { get; } = new ObservableCollection<FileInfo>();
        public ObservableCollection<FileInfo> BackupsDocumenti { get; } = new ObservableCollection<FileInfo>();

        /// <summary>
        /// Setting CartellaBackupSecondaria also raises a change notification for
        /// HaBackupSecondario, so controls bound to the flag update with it.
        /// </summary>
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(HaBackupSecondario))] private string _cartellaBackupSecondaria;
        public bool HaBackupSecondario => !string.IsNullOrWhiteSpace(CartellaBackupSecondaria);
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(HaRepoPortale))] private string _cartellaRepoPortale;
        public bool HaRepoPortale => !string.IsNullOrWhiteSpace(CartellaRepoPortale);
        /// <summary>
        /// Reads the stored passphrase on every access and caches nothing, so bindings refresh only
        /// when SegnalaPassphrasePortaleSalvata raises a notification.
        /// </summary>
        public bool HaPassphrasePortale => !string.IsNullOrWhiteSpace(PortaleWebPasswordService.Leggi());
        public string StatoPassphrasePortale => HaPassphrasePortale ? "impostata" : "non impostata";

        public ImpostazioniViewModel()
        {
            FirmatarioMimit         = ImpostazioniService.LeggiFirmatarioMimit();
            var testoMimit = (ImpostazioniService.LeggiCartaIntestataMimit() ?? string.Empty)
                             .Replace("\r\n", "\n").Split('\n');
            CircoloMimitTesto       = testoMimit.Length > 0 && !string.IsNullOrWhiteSpace(testoMimit[0]) ? testoMimit[0] : null;
            // Strips the "E-mail:" label that SalvaCartaIntestataMimit writes, e.g. "E-mail: a@b"
            // becomes "a@b".
            EmailMimit              = testoMimit.Length > 1 ? testoMimit[1].Replace("E-mail:", "").Trim() : null;
            // When the letterhead has no club line, one is built from the saved club name. The
            // block below falls back to the saved club e-mail in the same way.
            if (string.IsNullOrWhiteSpace(CircoloMimitTesto))
            {
                var nomeCircolo = ImpostazioniService.LeggiCircolo();
                if (!string.IsNullOrWhiteSpace(nomeCircolo)) CircoloMimitTesto = "Circolo " + nomeCircolo;
            }
            if (string.IsNullOrWhiteSpace(EmailMimit))
            {
                var emailSalvata = ImpostazioniService.LeggiEmailCircolo();
                if (!string.IsNullOrWhiteSpace(emailSalvata)) EmailMimit = emailSalvata;
            }
            IspettoratoTesto        = ImpostazioniService.LeggiIspettorato() ?? "Ispettorato Territoriale Friuli Venezia Giulia";
            EmailCircolo            = ImpostazioniService.LeggiEmailCircolo();
            SmtpHost               = ImpostazioniService.LeggiSmtpHost();
            // Port and encryption fall back to 587 and STARTTLS when nothing is stored.
            SmtpPorta              = ImpostazioniService.LeggiSmtpPorta() ?? "587";
            SmtpCifratura          = ImpostazioniService.LeggiSmtpCifratura() ?? "STARTTLS";
            CartellaBackupSecondaria = ImpostazioniService.LeggiCartellaBackupSecondaria();
            CartellaRepoPortale      = ImpostazioniService.LeggiCartellaRepoPortale();
            Carica();
        }

        /// <summary>
        /// Persists the value, then mirrors it. A blank input is held as null, so
        /// HaBackupSecondario becomes false.
        /// </summary>
        public void ImpostaCartellaBackupSecondaria(string cartella)
        {
            ImpostazioniService.ImpostaCartellaBackupSecondaria(cartella);
            CartellaBackupSecondaria = string.IsNullOrWhiteSpace(cartella) ? null : cartella;
        }

        public void ImpostaCartellaRepoPortale(string cartella)
        {
            ImpostazioniService.ImpostaCartellaRepoPortale(cartella);
            CartellaRepoPortale = string.IsNullOrWhiteSpace(cartella) ? null : cartella;
        }

        /// <summary>
        /// Raises notifications for both derived properties so the view re-reads the stored
        /// passphrase.
        /// </summary>
        public void SegnalaPassphrasePortaleSalvata()
        {
            OnPropertyChanged(nameof(HaPassphrasePortale));
            OnPropertyChanged(nameof(StatoPassphrasePortale));
        }

        public string IndirizzoMobile => MobileApiServer.IndirizzoCompleto;

        public IReadOnlyList<string> ProvinceDisponibili => IspettoratoTerritoriale.Provincie;
        public IReadOnlyList<Models.Circolo> CircoliMimit => Models.Circolo.SeedIniziale;

        [ObservableProperty] private string _smtpHost;
        [ObservableProperty] private string _smtpPorta;
        [ObservableProperty] private string _smtpCifratura = "STARTTLS";
        public IReadOnlyList<string> CifratureDisponibili { get; } = new[] { "STARTTLS", "SSL" };

        [ObservableProperty] private string _firmatarioMimit;
        [ObservableProperty] private string _circoloMimitTesto;
        [ObservableProperty] private string _emailMimit;
        [ObservableProperty] private string _provinciaMimit;
        [ObservableProperty] private string _ispettoratoTesto;
        [ObservableProperty] private string _emailCircolo;

        /// <summary>
        /// Generated hook that runs whenever ProvinciaMimit changes. It overwrites IspettoratoTesto
        /// only when Risolvi returns a value. A blank or unresolved province keeps the current
        /// text.
        /// </summary>
        partial void OnProvinciaMimitChanged(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            var risolto = IspettoratoTerritoriale.Risolvi(value);
            if (risolto != null)
                IspettoratoTesto = "Ispettorato Territoriale " + risolto;
        }

        /// <summary>
        /// Fills host, port and encryption from the preset matched to EmailCircolo and persists
        /// nothing. When no preset matches, the fields stay unchanged.
        /// </summary>
        public void RilevaPresetSmtp()
        {
            var preset = SmtpPresetService.Rileva(EmailCircolo);
            if (preset == null) return;
            SmtpHost      = preset.Host;
            SmtpPorta     = preset.Porta.ToString();
            SmtpCifratura = preset.Cifratura;
        }

        /// <summary>
        /// Trims and stores every field. The port falls back to "587" only when it is null, so a
        /// blank port is stored as an empty string. An empty password leaves the stored password
        /// untouched.
        /// </summary>
        public void SalvaSmtp(string nuovaPassword)
        {
            ImpostazioniService.ImpostaEmailCircolo(EmailCircolo?.Trim() ?? string.Empty);
            ImpostazioniService.ImpostaSmtpHost(SmtpHost?.Trim() ?? string.Empty);
            ImpostazioniService.ImpostaSmtpPorta(SmtpPorta?.Trim() ?? "587");
            ImpostazioniService.ImpostaSmtpCifratura(SmtpCifratura);
            if (!string.IsNullOrEmpty(nuovaPassword))
                SmtpPasswordService.Salva(nuovaPassword);
        }

        public void SalvaFirmatarioMimit()
            => ImpostazioniService.ImpostaFirmatarioMimit(FirmatarioMimit?.Trim() ?? string.Empty);

        public void SalvaIspettorato()
            => ImpostazioniService.ImpostaIspettorato(IspettoratoTesto?.Trim() ?? string.Empty);

        /// <summary>
        /// Writes at most two lines, the club line and then "E-mail: " plus the address, matching
        /// what the constructor parses. With an e-mail the club line is written even when empty,
        /// so the address stays on the second line.
        /// </summary>
        public void SalvaCartaIntestataMimit()
        {
            var righe = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrWhiteSpace(CircoloMimitTesto) || !string.IsNullOrWhiteSpace(EmailMimit))
                righe.Add(CircoloMimitTesto?.Trim() ?? string.Empty);
            if (!string.IsNullOrWhiteSpace(EmailMimit))
                righe.Add("E-mail: " + EmailMimit.Trim());
            ImpostazioniService.ImpostaCartaIntestataMimit(string.Join("\n", righe));
        }

        /// <summary>
        /// Uses error-correction level M and 8 pixels per module. OnLoad decodes the image during
        /// EndInit, so the stream can be disposed when the method returns. Freeze makes the image
        /// read-only and usable from other threads.
        /// </summary>
        private static BitmapImage GeneraQr(string testo)
        {
            using var qrGen  = new QRCodeGenerator();
            using var qrData = qrGen.CreateQrCode(testo, QRCodeGenerator.ECCLevel.M);
            var png = new PngByteQRCode(qrData).GetGraphic(8);
            var img = new BitmapImage();
            using var ms = new System.IO.MemoryStream(png);
            img.BeginInit();
            img.CacheOption   = BitmapCacheOption.OnLoad;
            img.StreamSource  = ms;
            img.EndInit();
            img.Freeze();
            return img;
        }

        /// <summary>
        /// The initializer runs once for each instance, before the constructor body, so the image
        /// does not follow later changes to the address.
        /// </summary>
        public BitmapImage IndirizzoMobileQr { get; } =
            GeneraQr(MobileApiServer.IndirizzoCompleto);

        /// <summary>
        /// Clears each list before refilling it, so repeated calls do not duplicate entries.
        /// </summary>
        public void Carica()
        {
            Backups.Clear();
            foreach (var b in BackupService.ElencoBackup()) Backups.Add(b);
            BackupsDocumenti.Clear();
            foreach (var b in BackupService.ElencoBackupDocumenti()) BackupsDocumenti.Add(b);
        }
    }
}
