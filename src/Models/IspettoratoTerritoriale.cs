using System.Collections.Generic;
using System.Linq;

namespace ZalbeZo.Models;

/// <summary>
/// Suddivisione TERRITORIALE: associa ogni provincia italiana al proprio
/// ispettorato territoriale.
///
/// NB: "Forli'-Cesena" ha l'apostrofo SEMPLICE.
/// </summary>
public static class IspettoratoTerritoriale
{
    /// <summary>Dizionario provincia → ispettorato territoriale.</summary>
    public static readonly IReadOnlyDictionary<string, string> PerProvincia =
        new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
    {
        ["Torino"]                  = "Piemonte e Valle d'Aosta",
        ["Vercelli"]                = "Piemonte e Valle d'Aosta",
        ["Novara"]                  = "Piemonte e Valle d'Aosta",
        ["Cuneo"]                   = "Piemonte e Valle d'Aosta",
        ["Asti"]                    = "Piemonte e Valle d'Aosta",
        ["Alessandria"]             = "Piemonte e Valle d'Aosta",
        ["Biella"]                  = "Piemonte e Valle d'Aosta",
        ["Verbano-Cusio-Ossola"]    = "Piemonte e Valle d'Aosta",
        ["Aosta"]                   = "Piemonte e Valle d'Aosta",
        ["Milano"]                  = "Lombardia",
        ["Bergamo"]                 = "Lombardia",
        ["Brescia"]                 = "Lombardia",
        ["Como"]                    = "Lombardia",
        ["Cremona"]                 = "Lombardia",
        ["Mantova"]                 = "Lombardia",
        ["Pavia"]                   = "Lombardia",
        ["Sondrio"]                 = "Lombardia",
        ["Varese"]                  = "Lombardia",
        ["Lecco"]                   = "Lombardia",
        ["Lodi"]                    = "Lombardia",
        ["Monza e della Brianza"]   = "Lombardia",
        ["Trento"]                  = "Trentino Alto Adige",
        ["Bolzano"]                 = "Trentino Alto Adige",
        ["Verona"]                  = "Veneto",
        ["Vicenza"]                 = "Veneto",
        ["Belluno"]                 = "Veneto",
        ["Treviso"]                 = "Veneto",
        ["Venezia"]                 = "Veneto",
        ["Padova"]                  = "Veneto",
        ["Rovigo"]                  = "Veneto",
        ["Udine"]                   = "Friuli Venezia Giulia",
        ["Gorizia"]                 = "Friuli Venezia Giulia",
        ["Trieste"]                 = "Friuli Venezia Giulia",
        ["Pordenone"]               = "Friuli Venezia Giulia",
        ["Genova"]                  = "Liguria",
        ["Imperia"]                 = "Liguria",
        ["La Spezia"]               = "Liguria",
        ["Savona"]                  = "Liguria",
        ["Bologna"]                 = "Emilia Romagna",
        ["Ferrara"]                 = "Emilia Romagna",
        ["Forli'-Cesena"]           = "Emilia Romagna",
        ["Modena"]                  = "Emilia Romagna",
        ["Parma"]                   = "Emilia Romagna",
        ["Piacenza"]                = "Emilia Romagna",
        ["Ravenna"]                 = "Emilia Romagna",
        ["Reggio Emilia"]           = "Emilia Romagna",
        ["Rimini"]                  = "Emilia Romagna",
        ["Firenze"]                 = "Toscana",
        ["Arezzo"]                  = "Toscana",
        ["Grosseto"]                = "Toscana",
        ["Livorno"]                 = "Toscana",
        ["Lucca"]                   = "Toscana",
        ["Massa-Carrara"]           = "Toscana",
        ["Pisa"]                    = "Toscana",
        ["Pistoia"]                 = "Toscana",
        ["Prato"]                   = "Toscana",
        ["Siena"]                   = "Toscana",
        ["Perugia"]                 = "Marche e Umbria",
        ["Terni"]                   = "Marche e Umbria",
        ["Ancona"]                  = "Marche e Umbria",
        ["Ascoli Piceno"]           = "Marche e Umbria",
        ["Fermo"]                   = "Marche e Umbria",
        ["Macerata"]                = "Marche e Umbria",
        ["Pesaro e Urbino"]         = "Marche e Umbria",
        ["Roma"]                    = "Lazio e Abruzzo",
        ["Frosinone"]               = "Lazio e Abruzzo",
        ["Latina"]                  = "Lazio e Abruzzo",
        ["Rieti"]                   = "Lazio e Abruzzo",
        ["Viterbo"]                 = "Lazio e Abruzzo",
        ["L'Aquila"]                = "Lazio e Abruzzo",
        ["Chieti"]                  = "Lazio e Abruzzo",
        ["Pescara"]                 = "Lazio e Abruzzo",
        ["Teramo"]                  = "Lazio e Abruzzo",
        ["Campobasso"]              = "Puglia, Basilicata e Molise",
        ["Isernia"]                 = "Puglia, Basilicata e Molise",
        ["Bari"]                    = "Puglia, Basilicata e Molise",
        ["Barletta-Andria-Trani"]   = "Puglia, Basilicata e Molise",
        ["Brindisi"]                = "Puglia, Basilicata e Molise",
        ["Foggia"]                  = "Puglia, Basilicata e Molise",
        ["Lecce"]                   = "Puglia, Basilicata e Molise",
        ["Taranto"]                 = "Puglia, Basilicata e Molise",
        ["Potenza"]                 = "Puglia, Basilicata e Molise",
        ["Matera"]                  = "Puglia, Basilicata e Molise",
        ["Napoli"]                  = "Campania",
        ["Avellino"]                = "Campania",
        ["Benevento"]               = "Campania",
        ["Caserta"]                 = "Campania",
        ["Salerno"]                 = "Campania",
        ["Catanzaro"]               = "Calabria",
        ["Cosenza"]                 = "Calabria",
        ["Crotone"]                 = "Calabria",
        ["Reggio Calabria"]         = "Calabria",
        ["Vibo Valentia"]           = "Calabria",
        ["Palermo"]                 = "Sicilia",
        ["Agrigento"]               = "Sicilia",
        ["Caltanissetta"]           = "Sicilia",
        ["Catania"]                 = "Sicilia",
        ["Enna"]                    = "Sicilia",
        ["Messina"]                 = "Sicilia",
        ["Ragusa"]                  = "Sicilia",
        ["Siracusa"]                = "Sicilia",
        ["Trapani"]                 = "Sicilia",
        ["Cagliari"]                = "Sardegna",
        ["Nuoro"]                   = "Sardegna",
        ["Oristano"]                = "Sardegna",
        ["Sassari"]                 = "Sardegna",
        ["Sud Sardegna"]            = "Sardegna",
    };

    /// <summary>Risolve l'ispettorato di una provincia (case-insensitive).
    /// Null se la provincia non e' nell'elenco.</summary>
    public static string? Risolvi(string provincia) =>
        PerProvincia.TryGetValue(provincia.Trim(), out var ispettorato)
            ? ispettorato
            : null;

    /// <summary>Lista provincie ordinata.</summary>
    public static IReadOnlyList<string> Provincie { get; } =
        PerProvincia.Keys.OrderBy(p => p).ToList();
}
