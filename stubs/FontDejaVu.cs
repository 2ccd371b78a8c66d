/*
 * Stand-in for the Windows fonts in the tests: the font families PdfExportService uses (MigraDoc's
 * default Arial, Courier New, Cambria) mapped to the DejaVu fonts of Debian's fonts-dejavu-core,
 * through the app's own RisolutoreFont. Compiled into the tests only; they register it before the
 * first PDF.
 */
using ZalbeZo.Services;

namespace ZalbeZo.Tests;

public static class FontDejaVu
{
    public static RisolutoreFont Risolutore() => new(
        "/usr/share/fonts/truetype/dejavu",
        new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Arial"] = ["DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf"],
            ["Courier New"] = ["DejaVuSansMono.ttf", "DejaVuSansMono-Bold.ttf", "DejaVuSansMono-Oblique.ttf", "DejaVuSansMono-BoldOblique.ttf"],
            ["Cambria"] = ["DejaVuSerif.ttf", "DejaVuSerif-Bold.ttf", "DejaVuSerif-Italic.ttf", "DejaVuSerif-BoldItalic.ttf"],
        });
}
