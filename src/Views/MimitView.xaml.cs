/*
 * Runs the register of mandatory ministry communications. Each button handler either opens a modal
 * dialog or runs an export, then tells the shared view model to reload so the bound list matches
 * the stored data. Row buttons find their record through the button's DataContext, an Evento.
 * Creating a communication takes three steps in a fixed order: save it through the event dialog,
 * link every registered radio amateur to the newest event, then open the participants dialog.
 * Generation writes a PDF into the temporary PDF folder, logs the export for the session user and
 * shows it in a separate viewer window.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    /// <summary>
    /// Sezione "Comunicazioni MIMIT": registro delle comunicazioni obbligatorie al Ministero,
    /// riutilizzando la tabella Evento.
    /// </summary>
    public partial class MimitView : UserControl
    {
        /// <summary>
        /// Single view model instance, also set as DataContext, so every reload in this view
        /// updates the same bound collections.
        /// </summary>
        private readonly MimitViewModel _vm;

        /// <summary>
        /// Used only to store the participant links of a communication that has just been created.
        /// </summary>
        private readonly EventoRepository _eventoRepo = new();

        public MimitView()
        {
            InitializeComponent();
            _vm = new MimitViewModel();
            DataContext = _vm;
        }

        private void Nuova_Click(object sender, RoutedEventArgs e)
        {
            // The id returned by the view model goes to the dialog as its second argument; the
            // edit path passes 0 there instead.
            long tipoId = _vm.TrovaTipoAssistenzaId();
            var dialog = new DialogoEventoWindow(null, tipoId)
            {
                Owner = Window.GetWindow(this)
            };
            bool? ok = dialog.ShowDialog();
            // Even on cancel the list is reloaded, but the method returns before any participants
            // are linked.
            if (ok != true)
            {
                _vm.Carica();
                return;
            }

            _vm.Carica();

            // La comunicazione appena salvata è l'evento con id più alto: vi si associano
            // tutti i radioamatori e si apre subito la sezione partecipanti.
            var creato = _vm.Assistenze.OrderByDescending(i => i.Id).FirstOrDefault();
            // Null when the reloaded list is empty; then nothing is linked and no participants
            // dialog opens.
            if (creato != null)
            {
                // All registered radio amateurs are linked at once: records with ids 2, 5 and 9
                // give the list [2, 5, 9] for the new event.
                var idPartecipanti = new RadioamatoreRepository().Elenca().Select(r => r.Id).ToList();
                _eventoRepo.ImpostaPartecipanti(creato.Id, idPartecipanti);

                var dialogoPartecipanti = new DialogoPartecipantiEventoWindow(creato)
                {
                    Owner = Window.GetWindow(this)
                };
                dialogoPartecipanti.ShowDialog();
            }

            // A last reload picks up changes made in the participants dialog.
            _vm.Carica();
        }

        private void Modifica_Click(object sender, RoutedEventArgs e)
        {
            // Anything other than a row button carrying an Evento is ignored.
            if (sender is not Button { DataContext: Evento evento })
            {
                return;
            }

            // The existing event is passed with 0 as the second argument, and the list reloads
            // only when the dialog reports success.
            var dialog = new DialogoEventoWindow(evento, 0)
            {
                Owner = Window.GetWindow(this)
            };

            if (dialog.ShowDialog() == true)
            {
                _vm.Carica();
            }
        }

        private void Partecipanti_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { DataContext: Evento evento })
            {
                return;
            }

            var dialogo = new DialogoPartecipantiEventoWindow(evento)
            {
                Owner = Window.GetWindow(this)
            };
            dialogo.ShowDialog();

            // Reloads whatever the dialog result, because its outcome is not checked.
            _vm.Carica();
        }

        private void Elimina_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { DataContext: Evento evento })
            {
                return;
            }

            var risposta = MessageBox.Show(
                $"Eliminare la comunicazione \"{evento.Titolo}\" ({evento.PeriodoTesto})?",
                "Conferma eliminazione",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (risposta == MessageBoxResult.Yes)
            {
                _vm.Elimina(evento);
            }
        }

        private void Genera_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button { DataContext: Evento evento })
            {
                return;
            }

            // At least one radio amateur is needed; with an empty register a warning replaces the
            // export.
            var radioamatori = new RadioamatoreRepository().Elenca().ToList();
            if (radioamatori.Count == 0)
            {
                MessageBox.Show(
                    "Nessun radioamatore registrato. Aggiungili dalla sezione Radioamatori prima " +
                    "di generare la comunicazione.",
                    "Comunicazione MIMIT",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Characters that are invalid in file names are dropped from the title, so on Windows
            // "Fiera: aprile" becomes "Fiera aprile".
            string nomeBase = string.Concat(evento.Titolo.Where(c => !Path.GetInvalidFileNameChars().Contains(c)));
            // The start date is added as yyyy-MM-dd, giving names such as MIMIT_Fiera
            // aprile_<date>.pdf; two events with the same cleaned title and date share a file
            // name.
            string fileName = $"MIMIT_{nomeBase}_{evento.DataInizio:yyyy-MM-dd}.pdf";
            string percorso = Path.Combine(PromemoriaService.CartellaPdfTemporanei, fileName);

            try
            {
                // The folder must exist before the export writes into it; CreateDirectory does
                // nothing when it is already there.
                Directory.CreateDirectory(PromemoriaService.CartellaPdfTemporanei);
                PdfExportService.EsportaComunicazioneMimit(evento, radioamatori, percorso);

                var utente = SessionService.UtenteCorrente;
                // Without a session user, the log gets a null id and "?" as the name.
                LogRepository.Registra(utente?.Id, utente?.Username ?? "?", TipoAzione.Export,
                    $"Export comunicazione MIMIT evento {evento.Titolo}");

                var visualizzatore = new VisualizzatorePdfWindow(percorso)
                {
                    Owner = Window.GetWindow(this)
                };
                // Show rather than ShowDialog, so the viewer stays open next to the view.
                visualizzatore.Show();
            }
            catch (Exception ex)
            {
                // Failures in folder creation, export, logging or opening the viewer all end up in
                // this message and are not rethrown.
                MessageBox.Show("Errore durante l'esportazione: " + ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
