/*
 * Tells PDFsharp where the font files of the families that PdfExportService uses are: MigraDoc's
 * default Arial, Courier New for its error font, and Cambria for the MIMIT letter. Each family maps
 * to its regular, bold, italic and bold-italic files in one folder; a style whose file is missing
 * is simulated from the regular one. App registers the Windows fonts folder at start.
 */
using PdfSharp.Fonts;

namespace ZalbeZo.Services;

/// <summary>Risolutore dei font per i PDF (PDFsharp Core non sa dove sono i font di sistema).</summary>
public class RisolutoreFont(string cartella, IReadOnlyDictionary<string, string[]> filePerFamiglia) : IFontResolver
{
    /// <summary>I font di Windows: file normale, grassetto, corsivo, grassetto corsivo.</summary>
    public static RisolutoreFont Windows() => new(
        Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
        new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Arial"] = ["arial.ttf", "arialbd.ttf", "ariali.ttf", "arialbi.ttf"],
            ["Courier New"] = ["cour.ttf", "courbd.ttf", "couri.ttf", "courbi.ttf"],
            ["Cambria"] = ["cambria.ttc", "cambriab.ttf", "cambriai.ttf", "cambriaz.ttf"],
        });

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        // Una famiglia sconosciuta usa la prima della tabella (Arial).
        if (!filePerFamiglia.TryGetValue(familyName, out string[]? file))
            file = filePerFamiglia.Values.First();
        string percorso = Path.Combine(cartella, file[(bold ? 1 : 0) + (italic ? 2 : 0)]);
        return File.Exists(percorso)
            ? new FontResolverInfo(percorso)
            : new FontResolverInfo(Path.Combine(cartella, file[0]), bold, italic);
    }

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(faceName);
}
