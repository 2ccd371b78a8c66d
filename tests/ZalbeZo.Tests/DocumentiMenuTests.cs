/*
 * The three documents the menu opens from the docs folder beside the program: the app's build
 * (dotnet build src/ZalbeZo.csproj, run before the tests) copies them there.
 */
namespace ZalbeZo.Tests;

public class DocumentiMenuTests
{
    [Theory]
    [InlineData("manuale-utente.pdf")]
    [InlineData("riferimenti-legali-sicurezza.pdf")]
    [InlineData("modulo-consenso-whatsapp.pdf")]
    public void IlBuildDellAppCopiaIlPdfDiUnaPagina(string nome)
    {
        var cartella = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(cartella.FullName, "src", "ZalbeZo.csproj"))) cartella = cartella.Parent!;
        string uscita = Path.Combine(cartella.FullName, "src", "bin", "Debug", "net10.0-windows10.0.19041.0", "docs", nome);
        Assert.True(File.Exists(uscita), "manca " + uscita);
        Assert.Equal(1, Pdf.Pagine(uscita));
    }
}
