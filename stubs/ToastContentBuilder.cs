/*
 * Stand-in for the Windows toast builder (Microsoft.Toolkit.Uwp.Notifications), which needs a
 * Windows 10 target. Compiled into the tests only, with just the members NotificheService calls:
 * it collects the lines of text, and Show has no desktop to show them on.
 */
namespace Microsoft.Toolkit.Uwp.Notifications;

public class ToastContentBuilder
{
    private readonly List<string> _testi = [];

    public ToastContentBuilder AddText(string testo)
    {
        _testi.Add(testo);
        return this;
    }

    public void Show() { }
}
