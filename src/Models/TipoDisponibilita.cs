/*
 * Lists how soon a member can be available and gives each value a long and a short Italian label.
 * The two labels differ only for Min15, whose long text adds a note. Values outside the enum fall
 * to the last arm and show their number, e.g. (TipoDisponibilita)7 gives "7".
 */
namespace ZalbeZo.Models;

/// <summary>Tempo con cui il radioamatore può rendersi disponibile.</summary>
public enum TipoDisponibilita
{
    /// <summary>
    /// Explicit values fix each member's integer; both label switches name exactly these four.
    /// </summary>
    Immediata = 0,
    Min15     = 1,
    Min30     = 2,
    Min45     = 3
}

/// <summary>Testi per la UI di <see cref="TipoDisponibilita"/>.</summary>
public static class TipoDisponibilitaEstensioni
{
    /// <summary>Testo esteso.</summary>
    public static string Testo(this TipoDisponibilita t) => t switch
    {
        TipoDisponibilita.Immediata => "Immediata",
        TipoDisponibilita.Min15     => "15 minuti (vicino a casa/sede)",
        TipoDisponibilita.Min30     => "30 minuti",
        TipoDisponibilita.Min45     => "45 minuti",
        _                           => t.ToString()
    };

    /// <summary>Testo breve per le colonne della griglia.</summary>
    public static string TestoBreve(this TipoDisponibilita t) => t switch
    {
        TipoDisponibilita.Immediata => "Immediata",
        TipoDisponibilita.Min15     => "15 minuti",
        TipoDisponibilita.Min30     => "30 minuti",
        TipoDisponibilita.Min45     => "45 minuti",
        _                           => t.ToString()
    };
}
