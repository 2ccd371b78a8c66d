/*
 * Reads and writes single text values in the Impostazioni key/value table, with one getter and one
 * setter per key. When the database file is absent, getters return a default without opening a
 * connection: the light theme, otherwise null. They also return null when the key has no row.
 * Setters upsert with ON CONFLICT(Chiave), which in SQLite needs a unique constraint on Chiave, so
 * repeated saves overwrite the row instead of adding new ones. The two folder setters delete the
 * row when given blank input, so their getters then return null.
 */
using System.IO;
using Dapper;
using Microsoft.Data.Sqlite;

namespace ZalbeZo.Services;

/// <summary>Accesso alla tabella Impostazioni (chiave/valore).</summary>
public static class ImpostazioniService
{
    /// <summary>
    /// Themes are stored as these literal strings, and LeggiTema returns TemaChiaro when nothing is
    /// saved.
    /// </summary>
    public const string TemaChiaro = "Chiaro";
    public const string TemaScuro = "Scuro";

    public static string LeggiTema()
    {
        // Il database potrebbe non esistere ancora.
        if (!File.Exists(App.PercorsoDatabase))
        {
            // The check comes before opening a connection, so a missing file yields the light
            // theme without touching the database.
            return TemaChiaro;
        }
        using var conn = DatabaseContext.ApriConnessione();
        // ExecuteScalar yields null when there is no Tema row, which also falls back to the light
        // theme; any other stored string is returned unchecked.
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'Tema'") ?? TemaChiaro;
    }

    /// <summary>
    /// Accepts any string, not only the two constants, and unlike the getters it does not check
    /// that the database file exists.
    /// </summary>
    public static void ImpostaTema(string tema)
    {
        using var conn = DatabaseContext.ApriConnessione();
        // Inserts the Tema row the first time; later calls overwrite its value.
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('Tema', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = tema });
    }

    /// <summary>
    /// Null means either no database file yet or no Circolo row, and callers cannot tell the two
    /// apart.
    /// </summary>
    public static string? LeggiCircolo()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'Circolo'");
    }

    /// <summary>
    /// Same upsert pattern as ImpostaTema, keyed on Circolo.
    /// </summary>
    public static void ImpostaCircolo(string nome)
    {
        using var conn = DatabaseContext.ApriConnessione();
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('Circolo', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = nome });
    }

    /// <summary>
    /// EmailSmtpService uses this value both as the sender address and as the SMTP login name.
    /// </summary>
    public static string? LeggiEmailCircolo()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'EmailCircolo'");
    }

    /// <summary>
    /// Stored as given; the address is only parsed when a mail is sent, and an invalid one makes
    /// MailboxAddress.Parse throw there.
    /// </summary>
    public static void ImpostaEmailCircolo(string email)
    {
        using var conn = DatabaseContext.ApriConnessione();
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('EmailCircolo', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = email });
    }

    /// <summary>
    /// The stored key is IspettoratoTerritoriale, not the method's shorter name, so direct queries
    /// on the table must use that key.
    /// </summary>
    public static string? LeggiIspettorato()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'IspettoratoTerritoriale'");
    }

    public static void ImpostaIspettorato(string ispettorato)
    {
        using var conn = DatabaseContext.ApriConnessione();
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('IspettoratoTerritoriale', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = ispettorato });
    }

    public static string? LeggiFirmatarioMimit()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'FirmatarioMimit'");
    }

    public static void ImpostaFirmatarioMimit(string firmatario)
    {
        using var conn = DatabaseContext.ApriConnessione();
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('FirmatarioMimit', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = firmatario });
    }

    /// <summary>
    /// The text is kept as one value and returned unchanged, line breaks included.
    /// </summary>
    public static string? LeggiCartaIntestataMimit()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'CartaIntestataMimit'");
    }

    public static void ImpostaCartaIntestataMimit(string testo)
    {
        using var conn = DatabaseContext.ApriConnessione();
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('CartaIntestataMimit', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = testo });
    }

    /// <summary>
    /// One of the three values EmailSmtpService.Configurato requires; a blank value counts as
    /// missing there.
    /// </summary>
    public static string? LeggiSmtpHost()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'SmtpHost'");
    }

    public static void ImpostaSmtpHost(string host)
    {
        using var conn = DatabaseContext.ApriConnessione();
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('SmtpHost', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = host });
    }

    /// <summary>
    /// The port is kept as text; EmailSmtpService parses it and uses 587 when this returns null or
    /// a non-number.
    /// </summary>
    public static string? LeggiSmtpPorta()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'SmtpPorta'");
    }

    /// <summary>
    /// There is no numeric check, so a value such as "abc" is saved and then replaced by 587 when
    /// sending.
    /// </summary>
    public static void ImpostaSmtpPorta(string porta)
    {
        using var conn = DatabaseContext.ApriConnessione();
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('SmtpPorta', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = porta });
    }

    /// <summary>
    /// EmailSmtpService recognises only "SSL" and "STARTTLS"; any other stored text means automatic
    /// choice.
    /// </summary>
    public static string? LeggiSmtpCifratura()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'SmtpCifratura'");
    }

    /// <summary>
    /// The value is saved unchanged, so its casing must match those two strings to take effect.
    /// </summary>
    public static void ImpostaSmtpCifratura(string cifratura)
    {
        using var conn = DatabaseContext.ApriConnessione();
        conn.Execute(
            "INSERT INTO Impostazioni(Chiave, Valore) VALUES('SmtpCifratura', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
            new { T = cifratura });
    }

    /// <summary>
    /// Null when no secondary backup folder is set, including after ImpostaCartellaBackupSecondaria
    /// was given blank input.
    /// </summary>
    public static string? LeggiCartellaBackupSecondaria()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'CartellaBackupSecondaria'");
    }

    /// <summary>Stringa vuota o whitespace = nessuna cartella di backup secondaria.</summary>
    public static void ImpostaCartellaBackupSecondaria(string cartella)
    {
        using var conn = DatabaseContext.ApriConnessione();
        if (string.IsNullOrWhiteSpace(cartella))
        {
            // Removing the row rather than storing blank text makes the getter report an unset
            // folder as null, not as an empty string.
            conn.Execute("DELETE FROM Impostazioni WHERE Chiave = 'CartellaBackupSecondaria'");
        }
        else
        {
            conn.Execute(
                "INSERT INTO Impostazioni(Chiave, Valore) VALUES('CartellaBackupSecondaria', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
                new { T = cartella });
        }
    }

    /// <summary>
    /// Null means no portal repository folder is configured, as with the secondary backup folder.
    /// </summary>
    public static string? LeggiCartellaRepoPortale()
    {
        if (!File.Exists(App.PercorsoDatabase))
        {
            return null;
        }
        using var conn = DatabaseContext.ApriConnessione();
        return conn.ExecuteScalar<string>(
            "SELECT Valore FROM Impostazioni WHERE Chiave = 'CartellaRepoPortale'");
    }

    /// <summary>
    /// Stringa vuota o whitespace = nessuna cartella del repository del portale.
    /// </summary>
    public static void ImpostaCartellaRepoPortale(string cartella)
    {
        using var conn = DatabaseContext.ApriConnessione();
        if (string.IsNullOrWhiteSpace(cartella))
        {
            // Same delete-on-blank rule as the backup folder: "   " removes the row instead of
            // saving spaces.
            conn.Execute("DELETE FROM Impostazioni WHERE Chiave = 'CartellaRepoPortale'");
        }
        else
        {
            conn.Execute(
                "INSERT INTO Impostazioni(Chiave, Valore) VALUES('CartellaRepoPortale', @T) ON CONFLICT(Chiave) DO UPDATE SET Valore = @T",
                new { T = cartella });
        }
    }
}
