/*
 * Lists assistance events, finds the id of the assistance event type, and deletes events with an
 * audit log entry, reloading the list afterwards.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ZalbeZo.Data;
using ZalbeZo.Models;
using ZalbeZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalbeZo.ViewModels
{
    public class MimitViewModel : ObservableObject
    {
        private readonly EventoRepository _repo = new EventoRepository();

        public ObservableCollection<Evento> Assistenze { get; } = new ObservableCollection<Evento>();

        public MimitViewModel() { Carica(); }

        /// <summary>
        /// Keeps only events whose type name is exactly "Assistenza", using a case-sensitive
        /// comparison.
        /// </summary>
        public void Carica()
        {
            Assistenze.Clear();
            foreach (var e in _repo.Elenca().Where(e => e.TipoEventoNome == "Assistenza"))
                Assistenze.Add(e);
        }

        /// <summary>
        /// Returns 0 when no event type is named exactly "Assistenza".
        /// </summary>
        public long TrovaTipoAssistenzaId()
        {
            var tipo = new TipoEventoRepository().Elenca()
                .FirstOrDefault(t => t.Nome == "Assistenza");
            return tipo?.Id ?? 0;
        }

        /// <summary>
        /// Deletes the event, then logs it with the current user's id. Without a session the id is
        /// null and the name is "?". Finally it reloads so the list drops the deleted item.
        /// </summary>
        public void Elimina(Evento e)
        {
            _repo.Elimina(e.Id);
            var u = Services.SessionService.UtenteCorrente;
            LogRepository.Registra(u?.Id, u?.Username ?? "?",
                Models.TipoAzione.Cancellazione, "Eliminato evento " + e.Titolo);
            Carica();
        }
    }
}
