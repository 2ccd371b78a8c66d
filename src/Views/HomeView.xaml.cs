/*
 * Code-behind for the home page that turns clicks on event and document items into dialogs and
 * view-model calls. Each handler reads the clicked item from the sender's DataContext and returns
 * silently if it is not the expected type. Admin-only actions also return at once when
 * SessionService.IsAdmin is false. After a change, _vm.Carica() reloads the lists so the page
 * matches what was stored. Opening and sending documents need no admin rights.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using ZalbeZo.ViewModels;

namespace ZalbeZo.Views
{
    /// <summary>
    /// Pagina iniziale: mostra gli eventi e i documenti interni condivisi.
    /// Gli amministratori possono creare, modificare ed eliminare eventi e documenti
    /// e gestire i partecipanti degli eventi.
    /// </summary>
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Created once in the constructor and also set as DataContext, so the XAML bindings and
        /// these handlers share the same instance.
        /// </summary>
        private readonly HomeViewModel _vm;

        public HomeView()
        {
            InitializeComponent();
            _vm = new HomeViewModel();
            DataContext = _vm;
        }

        private void NuovoEventoGiorno_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionService.IsAdmin) return;
            // Passing no event opens the dialog in creation mode. ModificaEvento_Click passes the
            // clicked event to edit it instead.
            var dialog = new DialogoEventoWindow { Owner = Window.GetWindow(this) };
            // ShowDialog returns bool?, so only an explicit true reloads. False or null leaves the
            // lists untouched.
            if (dialog.ShowDialog() == true)
            {
                _vm.Carica();
            }
        }

        private void Evento_Click(object sender, MouseButtonEventArgs e)
        {
            if (!SessionService.IsAdmin) return;
            if ((sender as FrameworkElement)?.DataContext is not Evento evento) return;
            var dialog = new DialogoPartecipantiEventoWindow(evento) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();
            // Reloads whatever the participants dialog returns, unlike the edit handlers, which
            // reload only on true.
            _vm.Carica();
        }

        private void ModificaEvento_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionService.IsAdmin) return;
            if ((sender as FrameworkElement)?.DataContext is not Evento evento) return;
            var dialog = new DialogoEventoWindow(evento) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() == true)
            {
                _vm.Carica();
            }
        }

        private void EliminaEvento_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionService.IsAdmin) return;
            if ((sender as FrameworkElement)?.DataContext is not Evento evento) return;
            var conferma = MessageBox.Show(
                $"Eliminare l'evento \"{evento.Titolo}\" del {evento.PeriodoTesto}? Vengono rimossi anche i partecipanti registrati.",
                "Conferma eliminazione", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            // Deletion and its reload happen only inside _vm.Elimina and only on Yes.
            if (conferma == MessageBoxResult.Yes)
            {
                _vm.Elimina(evento);
            }
        }

        private void Comunicazione_Click(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno doc) return;
            // Any exception from opening is shown as an error box, so a missing or unopenable file
            // does not escape the click handler.
            try
            {
                DocumentiInterniService.Apri(doc);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Impossibile aprire il documento: " + ex.Message, "Errore",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ModificaComunicazione_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionService.IsAdmin) return;
            if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno documento) return;

            var dialog = new DialogoDocumentoInternoWindow(documento)
            {
                Owner = Window.GetWindow(this)
            };
            if (dialog.ShowDialog() != true) return;

            var vm = dialog.Vm;
            // Name and category are trimmed, and blank notes become null rather than an empty
            // string. For example, notes of "  " are stored as null, and "  bozza " as "bozza".
            DocumentiInterniService.Aggiorna(
                documento,
                vm.NomeVisualizzato.Trim(),
                vm.Categoria.Trim(),
                string.IsNullOrWhiteSpace(vm.Note) ? null : vm.Note.Trim(),
                vm.PercorsoFile, vm.DataPubblicazione);
            var attore = SessionService.UtenteCorrente;
            // Logged after the update. With no current user, the entry gets a null Id and the
            // username "?". The text uses the untrimmed name from the dialog.
            LogRepository.Registra(attore?.Id, attore?.Username ?? "?", TipoAzione.Modifica,
                $@"Modificato documento interno ""{vm.NomeVisualizzato}""");
            _vm.Carica();
        }

        private void WhatsAppComunicazione_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno documento) return;
            var dialog = new DialogoInvioWhatsAppDocumentoWindow(documento)
            {
                Owner = Window.GetWindow(this)
            };
            // The result is ignored and nothing is reloaded, because sending does not change the
            // listed data.
            dialog.ShowDialog();
        }

        private void EmailComunicazione_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno documento) return;
            var dialog = new DialogoInvioEmailMultiploWindow(documento)
            {
                Owner = Window.GetWindow(this)
            };
            dialog.ShowDialog();
        }

        private void EliminaComunicazione_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionService.IsAdmin) return;
            if ((sender as FrameworkElement)?.DataContext is not DocumentoInterno documento) return;

            var conferma = MessageBox.Show(
                $"Eliminare il documento \"{documento.NomeVisualizzato}\"?",
                "Conferma eliminazione", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            // Any answer other than Yes cancels the deletion.
            if (conferma != MessageBoxResult.Yes) return;

            _vm.EliminaComunicazione(documento);
        }
    }
}
