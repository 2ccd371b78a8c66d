/*
 * Reads and writes the Radioamatori table through Dapper. Every call opens its own connection from
 * DatabaseContext and disposes it when the method returns. All reads share the Colonne list and
 * the same case-insensitive order, surname then name, so list and search results line up. Writes
 * store the Disponibilita enum as its integer value and stamp creation or modification times as
 * UTC ISO 8601 text.
 */
using System.Collections.Generic;
using ZalbeZo.Models;
using ZalbeZo.Services;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ZalbeZo.Data;

/// <summary>Accesso all'elenco dei radioamatori.</summary>
public class RadioamatoreRepository
{
    /// <summary>
    /// Elenca and Cerca both use this list. A column added here must exist in the table and match a
    /// Radioamatore property of the same name.
    /// </summary>
    private const string Colonne =
        "Id, Nome, Cognome, Telefono, Email, Nominativo, Note, Disponibilita, " +
        "ConsensoWhatsAppPersonale, ConsensoWhatsAppColleghi, CreatoIl, ModificatoIl";

    public IEnumerable<Radioamatore> Elenca()
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // Dapper buffers rows by default, so the returned sequence can still be read after the
        // connection is disposed.
        return conn.Query<Radioamatore>(
            $"SELECT {Colonne} FROM Radioamatori ORDER BY Cognome COLLATE NOCASE, Nome COLLATE NOCASE");
    }

    public IEnumerable<Radioamatore> Cerca(string testo)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // The trimmed text is wrapped in % wildcards, so "ros " becomes "%ros%" and matches
        // anywhere in surname, name or phone. Blank text becomes "%%" and returns every row.
        return conn.Query<Radioamatore>(
            $"SELECT {Colonne} FROM Radioamatori " +
            "WHERE Cognome LIKE @T OR Nome LIKE @T OR Telefono LIKE @T " +
            "ORDER BY Cognome COLLATE NOCASE, Nome COLLATE NOCASE",
            new { T = $"%{testo.Trim()}%" });
    }

    /// <summary>Crea un radioamatore e ne restituisce l'Id.</summary>
    public long Crea(Radioamatore v)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // The INSERT and last_insert_rowid() run as one command on the same connection, so the
        // returned Id is the new row's.
        return conn.QuerySingle<long>(
            "INSERT INTO Radioamatori(Nome, Cognome, Telefono, Email, Nominativo, Note, " +
            "Disponibilita, ConsensoWhatsAppPersonale, ConsensoWhatsAppColleghi, CreatoIl) VALUES(" +
            "@Nome, @Cognome, @Telefono, @Email, @Nominativo, @Note, @Disponibilita, " +
            "@ConsensoWhatsAppPersonale, @ConsensoWhatsAppColleghi, @D); " +
            "SELECT last_insert_rowid();",
            new
            {
                v.Nome, v.Cognome, v.Telefono, v.Email, v.Nominativo, v.Note,
                Disponibilita = (int)v.Disponibilita,
                v.ConsensoWhatsAppPersonale,
                v.ConsensoWhatsAppColleghi,
                D = DateTime.UtcNow.ToString("O"),
            });
    }

    public void Aggiorna(Radioamatore v)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        // CreatoIl is left untouched and only ModificatoIl gets the current UTC time. The match is
        // on Id alone, so an unknown Id updates nothing and raises no error.
        conn.Execute(
            "UPDATE Radioamatori SET Nome = @Nome, Cognome = @Cognome, Telefono = @Telefono, " +
            "Email = @Email, Nominativo = @Nominativo, Note = @Note, Disponibilita = @Disponibilita, " +
            "ConsensoWhatsAppPersonale = @ConsensoWhatsAppPersonale, " +
            "ConsensoWhatsAppColleghi = @ConsensoWhatsAppColleghi, ModificatoIl = @D WHERE Id = @Id",
            new
            {
                v.Nome, v.Cognome, v.Telefono, v.Email, v.Nominativo, v.Note,
                Disponibilita = (int)v.Disponibilita,
                v.ConsensoWhatsAppPersonale,
                v.ConsensoWhatsAppColleghi,
                D = DateTime.UtcNow.ToString("O"),
                v.Id,
            });
    }

    public void Elimina(long id)
    {
        using SqliteConnection conn = DatabaseContext.ApriConnessione();
        conn.Execute("DELETE FROM Radioamatori WHERE Id = @Id", new { Id = id });
    }
}
