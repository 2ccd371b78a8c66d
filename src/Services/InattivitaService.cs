/*
 * Watches all keyboard and mouse input through WPF's InputManager and runs a callback once when no
 * input arrives for ten minutes. A DispatcherTimer and an input hook share static state: Avvia
 * sets both up and Ferma tears both down.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalbeZo.Services;

/// <summary>
/// Rileva l'inattivita' dell'utente (nessun tasto/mouse per <see cref="Timeout"/>).
/// </summary>
public static class InattivitaService
{
    public static readonly TimeSpan Timeout = TimeSpan.FromMinutes(10);

    private static DispatcherTimer? _timer;
    private static PreProcessInputEventHandler? _gestoreInput;

    /// <summary>
    /// Chiama <paramref name="alTimeout"/> (sul thread dell'UI) se passa <see cref="Timeout"/>
    /// senza input. Il conteggio riparte ad ogni input rilevato.
    /// </summary>
    public static void Avvia(Action alTimeout)
    {
        // Clearing any earlier run first stops a second call to Avvia from leaving an older timer
        // or hook alive.
        Ferma();

        _timer = new DispatcherTimer { Interval = Timeout };
        // Stopping before the callback makes it fire only once, and it lets the callback call
        // Avvia again.
        _timer.Tick += (_, _) => { Ferma(); alTimeout(); };
        _timer.Start();

        _gestoreInput = (_, _) =>
        {
            _timer?.Stop();
            _timer?.Start();
        };
        InputManager.Current.PreProcessInput += _gestoreInput;
    }

    public static void Ferma()
    {
        if (_gestoreInput != null)
        {
            InputManager.Current.PreProcessInput -= _gestoreInput;
            _gestoreInput = null;
        }
        _timer?.Stop();
        _timer = null;
    }
}
