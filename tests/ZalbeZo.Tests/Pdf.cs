/*
 * Reads a PDF back with PDFsharp, so tests check that an export is a readable document.
 */
using PdfSharp.Pdf.IO;

namespace ZalbeZo.Tests;

public static class Pdf
{
    public static int Pagine(string percorso)
    {
        using var doc = PdfReader.Open(percorso, PdfDocumentOpenMode.Import);
        return doc.PageCount;
    }
}
