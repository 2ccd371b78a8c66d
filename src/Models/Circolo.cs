/*
 * Describes a club branch and supplies the starting list of 28 branches. Each has a fixed Id from
 * 1 to 28, a display name and, for some, a callsign; the rest leave Nominativo null. SeedIniziale
 * is one static list whose Circolo objects are shared and have public setters, so a change made to
 * one of them is seen by every later reader of the list.
 */
using System.Collections.Generic;

namespace ZalbeZo.Models;

/// <summary>Sede del circolo.</summary>
public class Circolo
{
    /// <summary>
    /// The seed list assigns Ids explicitly, so each branch keeps its Id wherever it sits in the
    /// list.
    /// </summary>
    public long Id { get; set; }
    /// <summary>Nome della città della sede del circolo.</summary>
    public string Nome { get; set; } = string.Empty;
    /// <summary>Nominativo radioamatoriale della sede
    /// (es. "IQ8UN" per Caserta), quando previsto.</summary>
    public string? Nominativo { get; set; }

    /// <summary>
    /// Returning only Nome makes lists and combo boxes that show the object directly display the
    /// city name without an item template.
    /// </summary>
    public override string ToString() => Nome;

    /// <summary>Elenco iniziale delle 28 sedi.</summary>
    public static readonly IReadOnlyList<Circolo> SeedIniziale = new List<Circolo>
    {
        new() { Id =  1, Nome = "Bergamo" },
        new() { Id =  2, Nome = "Brescia" },
        new() { Id =  3, Nome = "Cagliari" },
        new() { Id =  4, Nome = "Caserta",                  Nominativo = "IQ8UN" },
        new() { Id =  5, Nome = "Como/Brughiera Comasca",  Nominativo = "IQ2WU" },
        new() { Id =  6, Nome = "Cosenza",                 Nominativo = "IQ8KK" },
        new() { Id =  7, Nome = "Sezione Internazionale" },
        new() { Id =  8, Nome = "Firenze/Pontassieve Valdarno", Nominativo = "IQ5OX" },
        new() { Id =  9, Nome = "Genova" },
        new() { Id = 10, Nome = "Latina/Formia",           Nominativo = "IQ0WY" },
        new() { Id = 11, Nome = "Lucca e Versilia" },
        new() { Id = 12, Nome = "Milano" },
        new() { Id = 13, Nome = "Napoli" },
        new() { Id = 14, Nome = "Palermo" },
        new() { Id = 15, Nome = "Perugia" },
        new() { Id = 16, Nome = "Prato",                   Nominativo = "IQ5ZP" },
        new() { Id = 17, Nome = "Pistoia/Valdinievole",    Nominativo = "IQ5WT" },
        new() { Id = 18, Nome = "Pistoia",                 Nominativo = "IQ5CA" },
        new() { Id = 19, Nome = "Ravenna" },
        new() { Id = 20, Nome = "Rieti" },
        new() { Id = 21, Nome = "Roma" },
        new() { Id = 22, Nome = "Rovigo/Villadose" },
        new() { Id = 23, Nome = "Salerno" },
        new() { Id = 24, Nome = "Sassari",                 Nominativo = "IQ0NV" },
        new() { Id = 25, Nome = "Savona/Albenga",          Nominativo = "IQ1JS" },
        new() { Id = 26, Nome = "Torino" },
        new() { Id = 27, Nome = "Udine/Alto Friuli",       Nominativo = "IQ3DSK" },
        new() { Id = 28, Nome = "Varese",                  Nominativo = "IQ2QB" },
    };
}
