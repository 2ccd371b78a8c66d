/*
 * Tells PDFsharp where the font files of the families that PdfExportService uses are: MigraDoc's
 * default Arial, Courier New for its error font, and Cambria for the MIMIT letter. Each family maps
 * to its regular, bold, italic and bold-italic files in one folder; a style whose file is missing
 * is simulated from the regular one. PDFsharp reads no TrueType collection, and Windows keeps
 * Cambria in cambria.ttc, so the first font of a collection is handed over as a font of its own.
 * App registers the Windows fonts folder at start.
 */
using System.Buffers.Binary;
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

    public byte[]? GetFont(string faceName)
    {
        byte[] dati = File.ReadAllBytes(faceName);
        return dati.AsSpan(0, 4).SequenceEqual("ttcf"u8) ? PrimoFontDellaRaccolta(dati) : dati;
    }

    /// <summary>
    /// Copia la directory delle tabelle del primo font della raccolta e le sue tabelle, allineate a
    /// 4 byte, riscrivendo gli offset rispetto al nuovo file.
    /// </summary>
    private static byte[] PrimoFontDellaRaccolta(byte[] raccolta)
    {
        int inizio = BinaryPrimitives.ReadInt32BigEndian(raccolta.AsSpan(12));
        int tabelle = BinaryPrimitives.ReadUInt16BigEndian(raccolta.AsSpan(inizio + 4));
        byte[] directory = raccolta.AsSpan(inizio, 12 + 16 * tabelle).ToArray();
        using var font = new MemoryStream();
        font.Write(directory);
        for (int i = 0; i < tabelle; i++)
        {
            Span<byte> voce = directory.AsSpan(12 + 16 * i, 16);
            int offset = BinaryPrimitives.ReadInt32BigEndian(voce[8..]);
            int lunghezza = BinaryPrimitives.ReadInt32BigEndian(voce[12..]);
            BinaryPrimitives.WriteInt32BigEndian(voce[8..], (int)font.Length);
            font.Write(raccolta, offset, lunghezza);
            while (font.Length % 4 != 0) font.WriteByte(0);
        }
        byte[] risultato = font.ToArray();
        directory.CopyTo(risultato, 0);
        return risultato;
    }
}
