/*
 * Creates and upgrades the SQLite schema for the club's data. CreaSchema runs the base script,
 * which only adds missing tables and indexes, records SchemaVersione as '1' if no value is stored
 * yet, and then passes the same connection to Migra. VerificaMigrazioni skips the base script and
 * runs only Migra on a new connection. Migra reads the stored version and applies each upgrade
 * step in turn, and every step falls through to the next, so a database at any earlier version
 * reaches the latest one in a single call. The SchemaVersione row in Impostazioni is the only
 * state the steps share.
 */
using ZalbeZo.Models;
using Dapper;

namespace ZalbeZo.Services;

public static class DatabaseInitializer
{
    /// <summary>
    /// Base v1 schema. Every statement uses IF NOT EXISTS, so running it on an existing database
    /// changes nothing. Columns and tables added later are not listed here, so a new database
    /// starts at v1 and passes through every migration in Migra. Usernames are unique regardless of
    /// letter case, Ruolo accepts only 0 or 1, and each member can hold at most one availability
    /// row per slot start.
    /// </summary>
    private const string SchemaSql = @"
        CREATE TABLE IF NOT EXISTS Utenti (
            Id             INTEGER PRIMARY KEY AUTOINCREMENT,
            Username       TEXT NOT NULL UNIQUE COLLATE NOCASE,
            PasswordHash   TEXT NOT NULL,
            Ruolo          INTEGER NOT NULL CHECK(Ruolo IN (0,1)),
            UltimoAccesso  TEXT,
            Attivo         INTEGER NOT NULL DEFAULT 1,
            CreatoIl       TEXT NOT NULL
        );

        CREATE TABLE IF NOT EXISTS Radioamatori (
            Id             INTEGER PRIMARY KEY AUTOINCREMENT,
            Nome           TEXT NOT NULL,
            Cognome        TEXT NOT NULL,
            Telefono       TEXT NOT NULL,
            Note           TEXT,
            CreatoIl       TEXT NOT NULL,
            ModificatoIl   TEXT
        );
        CREATE INDEX IF NOT EXISTS IX_Vol_Cognome ON Radioamatori(Cognome, Nome);

        CREATE TABLE IF NOT EXISTS Ricorrenze (
            Id             INTEGER PRIMARY KEY AUTOINCREMENT,
            RadioamatoreId   INTEGER NOT NULL REFERENCES Radioamatori(Id) ON DELETE CASCADE,
            RRule          TEXT NOT NULL,
            DataInizio     TEXT NOT NULL,
            DataFine       TEXT,
            Descrizione    TEXT
        );

        CREATE TABLE IF NOT EXISTS Disponibilita (
            Id             INTEGER PRIMARY KEY AUTOINCREMENT,
            RadioamatoreId   INTEGER NOT NULL REFERENCES Radioamatori(Id) ON DELETE CASCADE,
            InizioSlot     TEXT NOT NULL,
            RicorrenzaId   INTEGER REFERENCES Ricorrenze(Id) ON DELETE SET NULL,
            UNIQUE (InizioSlot, RadioamatoreId)
        );
        CREATE INDEX IF NOT EXISTS IX_Disp_Inizio ON Disponibilita(InizioSlot);

        CREATE TABLE IF NOT EXISTS LogAccessi (
            Id             INTEGER PRIMARY KEY AUTOINCREMENT,
            UtenteId       INTEGER,
            Username       TEXT NOT NULL,
            Azione         INTEGER NOT NULL,
            Dettaglio      TEXT,
            Timestamp      TEXT NOT NULL
        );
        CREATE INDEX IF NOT EXISTS IX_Log_Timestamp ON LogAccessi(Timestamp);

        CREATE TABLE IF NOT EXISTS Impostazioni (
            Chiave         TEXT PRIMARY KEY,
            Valore         TEXT NOT NULL
        );
    ";

    public static void CreaSchema()
    {
        using var conn = DatabaseContext.ApriConnessione();
        // Dapper sends the whole multi-statement script in one Execute call.
        conn.Execute(SchemaSql);
        // INSERT OR IGNORE writes '1' only on a new database. On an existing one it keeps the
        // stored version, so Migra resumes from that point instead of replaying every step.
        conn.Execute("INSERT OR IGNORE INTO Impostazioni(Chiave, Valore) VALUES('SchemaVersione', '1')");
        // Runs after the base script so the v1 tables already exist when the ALTER TABLE
        // statements reach them.
        Migra(conn);
    }

    /// <summary>
    /// Esegue eventuali migrazioni senza riapplicare lo schema base: da chiamare
    /// dopo Restore, dove il database potrebbe venire da una versione precedente
    /// dell'app e CreaSchema non verrebbe rieseguito.
    /// </summary>
    public static void VerificaMigrazioni()
    {
        using var conn = DatabaseContext.ApriConnessione();
        // Opens its own connection and leaves the base tables untouched, relying on the restored
        // file to contain them already.
        Migra(conn);
    }

    /// <summary>
    /// Per ogni migrazione futura aggiungere un blocco "if (versioneCorrente == N)".
    /// </summary>
    private static void Migra(System.Data.Common.DbConnection conn)
    {
        // Every step runs in one transaction, committed at the end: a failure rolls back the
        // schema changes together with the version, so the next start retries from the same point.
        using var tx = conn.BeginTransaction();
        // A missing version row is treated as '1'. Versions are compared as strings with exact
        // equality, so '10' matches only the block that checks for "10".
        var versione = conn.ExecuteScalar<string>("SELECT Valore FROM Impostazioni WHERE Chiave = 'SchemaVersione'") ?? "1";

        // v1 -> v2: finestra giornaliera di disponibilità (fasce orarie).
        if (versione == "1")
        {
            // Existing recurrences receive the defaults 6 and 22 through the DEFAULT clauses,
            // which lets the NOT NULL columns be added to a table that already has rows.
            conn.Execute("ALTER TABLE Ricorrenze ADD COLUMN OraInizio INTEGER NOT NULL DEFAULT 6");
            conn.Execute("ALTER TABLE Ricorrenze ADD COLUMN OraFine INTEGER NOT NULL DEFAULT 22");
            // Each step stores the new version and also updates the local variable, so the next if
            // matches within the same call. For example, a stored '3' skips the first two blocks
            // and then runs every step from v3 to v4 onward.
            conn.Execute("UPDATE Impostazioni SET Valore = '2' WHERE Chiave = 'SchemaVersione'");
            versione = "2";
        }

        // v2 -> v3: disponibilità annua complessiva.
        if (versione == "2")
        {
            // Existing members get 0.
            conn.Execute("ALTER TABLE Radioamatori ADD COLUMN Disponibilita INTEGER NOT NULL DEFAULT 0");
            conn.Execute("UPDATE Impostazioni SET Valore = '3' WHERE Chiave = 'SchemaVersione'");
            versione = "3";
        }

        // v3 -> v4: due consensi WhatsApp distinti (personale e verso i colleghi).
        if (versione == "3")
        {
            // Both consents default to 0 for existing members.
            conn.Execute("ALTER TABLE Radioamatori ADD COLUMN ConsensoWhatsAppPersonale INTEGER NOT NULL DEFAULT 0");
            conn.Execute("ALTER TABLE Radioamatori ADD COLUMN ConsensoWhatsAppColleghi INTEGER NOT NULL DEFAULT 0");
            conn.Execute("UPDATE Impostazioni SET Valore = '4' WHERE Chiave = 'SchemaVersione'");
            versione = "4";
        }

        // v4 -> v5: nominativo opzionale del radioamatore.
        if (versione == "4")
        {
            // Nullable, so existing rows keep NULL.
            conn.Execute("ALTER TABLE Radioamatori ADD COLUMN Nominativo TEXT");
            conn.Execute("UPDATE Impostazioni SET Valore = '5' WHERE Chiave = 'SchemaVersione'");
            versione = "5";
        }

        // v5 -> v6: nuova tabella Circoli, con nominativo dedicato, seminata con i valori iniziali.
        if (versione == "5")
        {
            // Id is INTEGER PRIMARY KEY without AUTOINCREMENT, so the explicit Ids in the seed are
            // stored exactly as given.
            conn.Execute(@"
                CREATE TABLE IF NOT EXISTS Circoli (
                    Id          INTEGER PRIMARY KEY,
                    Nome        TEXT NOT NULL,
                    Nominativo  TEXT
                );
            ");

            // Dapper binds @Id, @Nome and @Nominativo to the matching properties of each seed
            // object. INSERT OR IGNORE skips any Id that is already present, so a repeated run
            // does not fail.
            foreach (var c in Circolo.SeedIniziale)
                conn.Execute(
                    "INSERT OR IGNORE INTO Circoli(Id, Nome, Nominativo) VALUES(@Id, @Nome, @Nominativo)",
                    c);

            conn.Execute("UPDATE Impostazioni SET Valore = '6' WHERE Chiave = 'SchemaVersione'");
            versione = "6";
        }

        // v6 -> v7: Calendario delle attività DORTADOR, con una tabella di eventi reali.
        if (versione == "6")
        {
            // The integer Tipo column created here is replaced by TipoEventoId in the next step.
            conn.Execute(@"
                CREATE TABLE IF NOT EXISTS Eventi (
                    Id          INTEGER PRIMARY KEY AUTOINCREMENT,
                    Tipo        INTEGER NOT NULL,
                    Titolo      TEXT NOT NULL,
                    DataInizio  TEXT NOT NULL,
                    DataFine    TEXT NOT NULL
                );
            ");

            conn.Execute("UPDATE Impostazioni SET Valore = '7' WHERE Chiave = 'SchemaVersione'");
            versione = "7";
        }

        if (versione == "7")
        {
            // Seeds the five event types, adds the new Eventi columns, and fills TipoEventoId by
            // mapping old Tipo values 0 to 3 onto the seeded names. The backfill must run before
            // DROP COLUMN because it reads Tipo. Rows with any other Tipo value keep a NULL
            // TipoEventoId, and 'Altro' is never assigned by the backfill. Old rows get CreatoIl
            // as the current UTC time in ISO format with milliseconds. EventoPartecipanti allows
            // each member at most once per event.
            conn.Execute(@"
                CREATE TABLE IF NOT EXISTS TipiEvento (
                    Id    INTEGER PRIMARY KEY AUTOINCREMENT,
                    Nome  TEXT NOT NULL UNIQUE COLLATE NOCASE
                );
                INSERT OR IGNORE INTO TipiEvento(Nome) VALUES
                    ('Assistenza'), ('Field Day'), ('Incontro in Sede'), ('Riunione'), ('Altro');

                CREATE TABLE IF NOT EXISTS RicorrenzeEvento (
                    Id               INTEGER PRIMARY KEY AUTOINCREMENT,
                    RRule            TEXT NOT NULL,
                    TestoRicorrenza  TEXT NOT NULL,
                    DataInizio       TEXT NOT NULL,
                    DataFine         TEXT,
                    DurataGiorni     INTEGER NOT NULL DEFAULT 1,
                    TipoEventoId     INTEGER NOT NULL REFERENCES TipiEvento(Id),
                    Titolo           TEXT NOT NULL,
                    Descrizione      TEXT,
                    MinPartecipanti  INTEGER NOT NULL DEFAULT 0
                );

                ALTER TABLE Eventi ADD COLUMN TipoEventoId INTEGER REFERENCES TipiEvento(Id);
                ALTER TABLE Eventi ADD COLUMN Descrizione TEXT;
                ALTER TABLE Eventi ADD COLUMN MinPartecipanti INTEGER NOT NULL DEFAULT 0;
                ALTER TABLE Eventi ADD COLUMN CreatoIl TEXT;
                ALTER TABLE Eventi ADD COLUMN RicorrenzaEventoId INTEGER REFERENCES RicorrenzeEvento(Id);
                CREATE INDEX IF NOT EXISTS IX_Eventi_RicorrenzaEventoId ON Eventi(RicorrenzaEventoId);

                -- Backfill: mappa il vecchio Tipo (int, 0-3) sul TipoEvento seminato con lo stesso nome
                -- usato finora dall'enum C# (vedi Models/TipoEvento.cs, versione precedente).
                UPDATE Eventi SET TipoEventoId = (SELECT Id FROM TipiEvento WHERE Nome = 'Assistenza') WHERE Tipo = 0;
                UPDATE Eventi SET TipoEventoId = (SELECT Id FROM TipiEvento WHERE Nome = 'Field Day') WHERE Tipo = 1;
                UPDATE Eventi SET TipoEventoId = (SELECT Id FROM TipiEvento WHERE Nome = 'Incontro in Sede') WHERE Tipo = 2;
                UPDATE Eventi SET TipoEventoId = (SELECT Id FROM TipiEvento WHERE Nome = 'Riunione') WHERE Tipo = 3;
                UPDATE Eventi SET CreatoIl = strftime('%Y-%m-%dT%H:%M:%fZ', 'now') WHERE CreatoIl IS NULL;

                -- Colonna Tipo non piu' usata (sostituita da TipoEventoId): rimossa invece di lasciarla
                -- morta, altrimenti il NOT NULL originale romperebbe ogni nuovo INSERT che non la valorizza.
                ALTER TABLE Eventi DROP COLUMN Tipo;

                CREATE TABLE IF NOT EXISTS EventoPartecipanti (
                    Id              INTEGER PRIMARY KEY AUTOINCREMENT,
                    EventoId        INTEGER NOT NULL REFERENCES Eventi(Id) ON DELETE CASCADE,
                    RadioamatoreId  INTEGER NOT NULL REFERENCES Radioamatori(Id) ON DELETE CASCADE,
                    UNIQUE (EventoId, RadioamatoreId)
                );
            ");

            // Bumps to '8' only after the whole script above has run.
            conn.Execute("UPDATE Impostazioni SET Valore = '8' WHERE Chiave = 'SchemaVersione'");
            versione = "8";
        }

        // v8 -> v9: codice di recupero password, salvato solo in forma hash.
        if (versione == "8")
        {
            // Nullable, so existing users have no recovery code until one is set.
            conn.Execute("ALTER TABLE Utenti ADD COLUMN CodiceRecuperoHash TEXT");

            conn.Execute("UPDATE Impostazioni SET Valore = '9' WHERE Chiave = 'SchemaVersione'");
            versione = "9";
        }

        // v9 -> v10: contabilità di cassa, separata dal Calendario delle attività.
        if (versione == "9")
        {
            // AnniContabili holds one opening balance per year, keyed by the year itself.
            // MovimentiContabili stores the entries, with an index on Data for date queries. At
            // this version Importo is NUMERIC; it is rebuilt as REAL in v17.
            conn.Execute(@"
                CREATE TABLE IF NOT EXISTS AnniContabili (
                    Anno           INTEGER PRIMARY KEY,
                    SaldoIniziale  NUMERIC NOT NULL DEFAULT 0
                );

                CREATE TABLE IF NOT EXISTS MovimentiContabili (
                    Id           INTEGER PRIMARY KEY AUTOINCREMENT,
                    Data         TEXT NOT NULL,
                    Tipo         INTEGER NOT NULL,
                    Importo      NUMERIC NOT NULL,
                    Categoria    TEXT NOT NULL,
                    Descrizione  TEXT,
                    CreatoIl     TEXT NOT NULL
                );
                CREATE INDEX IF NOT EXISTS IX_MovimentiContabili_Data ON MovimentiContabili(Data);
            ");

            conn.Execute("UPDATE Impostazioni SET Valore = '10' WHERE Chiave = 'SchemaVersione'");
            versione = "10";
        }

        // v10 -> v11: luogo dell'evento calendario, opzionale e a testo libero.
        if (versione == "10")
        {
            // Optional free text, so existing events keep NULL.
            conn.Execute("ALTER TABLE Eventi ADD COLUMN Luogo TEXT");

            conn.Execute("UPDATE Impostazioni SET Valore = '11' WHERE Chiave = 'SchemaVersione'");
            versione = "11";
        }

        // v11 -> v12: Protocollo della corrispondenza in entrata e uscita.
        if (versione == "11")
        {
            // UNIQUE (Anno, Numero) lets a number repeat across years but not within the same
            // year. The extra index covers the same column pair.
            conn.Execute(@"
                CREATE TABLE IF NOT EXISTS Protocollo (
                    Id                    INTEGER PRIMARY KEY AUTOINCREMENT,
                    Numero                INTEGER NOT NULL,
                    Anno                  INTEGER NOT NULL,
                    Data                  TEXT NOT NULL,
                    Tipo                  INTEGER NOT NULL,
                    Oggetto               TEXT NOT NULL,
                    MittenteDestinatario  TEXT NOT NULL,
                    Riferimento           TEXT,
                    CreatoIl              TEXT NOT NULL,
                    UNIQUE (Anno, Numero)
                );
                CREATE INDEX IF NOT EXISTS IX_Protocollo_Anno ON Protocollo(Anno, Numero);
            ");

            conn.Execute("UPDATE Impostazioni SET Valore = '12' WHERE Chiave = 'SchemaVersione'");
            versione = "12";
        }

        // v12 -> v13: documenti interni, salvati cifrati su disco.
        if (versione == "12")
        {
            // NomeFileSalvato is unique and holds the name of the encrypted file on disk, while
            // NomeVisualizzato and Estensione rebuild the user-facing file name.
            conn.Execute(@"
                CREATE TABLE IF NOT EXISTS DocumentiInterni (
                    Id                INTEGER PRIMARY KEY AUTOINCREMENT,
                    NomeVisualizzato  TEXT NOT NULL,
                    NomeFileSalvato   TEXT NOT NULL UNIQUE,
                    Estensione        TEXT NOT NULL,
                    Categoria         TEXT NOT NULL,
                    Note              TEXT,
                    CreatoDa          TEXT NOT NULL,
                    CreatoIl          TEXT NOT NULL
                );
            ");

            conn.Execute("UPDATE Impostazioni SET Valore = '13' WHERE Chiave = 'SchemaVersione'");
            versione = "13";
        }

        // v13 -> v14: e-mail opzionale del radioamatore.
        if (versione == "13")
        {
            conn.Execute("ALTER TABLE Radioamatori ADD COLUMN Email TEXT");

            conn.Execute("UPDATE Impostazioni SET Valore = '14' WHERE Chiave = 'SchemaVersione'");
            versione = "14";
        }

        // v14 -> v15: colore del chip calendario per tipo di evento, configurabile dalla griglia Tipi evento.
        if (versione == "14")
        {
            // Nullable column, so rows inserted later without a colour stay NULL.
            conn.Execute("ALTER TABLE TipiEvento ADD COLUMN Colore TEXT");
            // Gives every existing type the same starting colour so the calendar has a value to
            // draw.
            conn.Execute("UPDATE TipiEvento SET Colore = '#DAECF8' WHERE Colore IS NULL");

            conn.Execute("UPDATE Impostazioni SET Valore = '15' WHERE Chiave = 'SchemaVersione'");
            versione = "15";
        }

        // v15 -> v16: allegato collegato a ciascuna registrazione del Protocollo.
        if (versione == "15")
        {
            // Stored file name and original file name of the attachment; both stay NULL for
            // existing records.
            conn.Execute("ALTER TABLE Protocollo ADD COLUMN NomeFileAllegato TEXT");
            conn.Execute("ALTER TABLE Protocollo ADD COLUMN NomeOriginaleAllegato TEXT");

            conn.Execute("UPDATE Impostazioni SET Valore = '16' WHERE Chiave = 'SchemaVersione'");
            versione = "16";
        }

        // v16 -> v17: Importo dei movimenti di cassa passa a REAL. SQLite non permette
        // di cambiare il tipo di una colonna esistente: serve ricostruire la tabella.
        if (versione == "16")
        {
            // SQLite cannot change a column type in place, so the table is rebuilt: create the
            // REAL version, copy every row with its Id, drop the old table and rename the new one.
            // The index is created again because dropping the old table removed it.
            conn.Execute(@"
                CREATE TABLE MovimentiContabili_new (
                    Id           INTEGER PRIMARY KEY AUTOINCREMENT,
                    Data         TEXT NOT NULL,
                    Tipo         INTEGER NOT NULL,
                    Importo      REAL NOT NULL,
                    Categoria    TEXT NOT NULL,
                    Descrizione  TEXT,
                    CreatoIl     TEXT NOT NULL
                );
                INSERT INTO MovimentiContabili_new SELECT Id, Data, Tipo, Importo, Categoria, Descrizione, CreatoIl FROM MovimentiContabili;
                DROP TABLE MovimentiContabili;
                ALTER TABLE MovimentiContabili_new RENAME TO MovimentiContabili;
                CREATE INDEX IF NOT EXISTS IX_MovimentiContabili_Data ON MovimentiContabili(Data);
            ");

            // Bumps to '17' only after the rebuild script has finished.
            conn.Execute("UPDATE Impostazioni SET Valore = '17' WHERE Chiave = 'SchemaVersione'");
            versione = "17";
        }

        // v17 -> v18: DataPubblicazione opzionale sui Documenti interni, distinta da CreatoIl.
        if (versione == "17")
        {
            // Nullable and separate from CreatoIl, so existing documents have no publication date.
            conn.Execute("ALTER TABLE DocumentiInterni ADD COLUMN DataPubblicazione TEXT");

            // Records '18' as the stored version.
            conn.Execute("UPDATE Impostazioni SET Valore = '18' WHERE Chiave = 'SchemaVersione'");
        }
        tx.Commit();
    }
}
