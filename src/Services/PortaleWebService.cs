/*
 * Publishes the members' portal, a static site in the local clone of its git repository, protected
 * by a passphrase. Every internal communication is listed; one published 30 days ago or less whose
 * encrypted file exists also gets its file. The list and the files are written encrypted with the
 * passphrase (PBKDF2-SHA256 and AES-GCM, as the new-PC export), and index.html decrypts them in the
 * browser with Web Crypto. Then the folder is committed and pushed with git.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ZalbeZo.Services;

/// <summary>Portale web soci: pubblica le comunicazioni interne, cifrate con la passphrase.</summary>
public static class PortaleWebService
{
    // Ogni file cifrato: sale (16 byte), nonce (12), testo cifrato seguito dal tag GCM (16), come
    // lo vuole Web Crypto. Stesse iterazioni dell'esportazione per nuovo PC.
    private const int IterazioniPbkdf2 = 600_000;
    private const int GiorniScaricabili = 30;

    /// <summary>
    /// Scrive il portale nella cartella del repo, lo pubblica con git e restituisce quante
    /// comunicazioni restano in elenco senza file scaricabile.
    /// </summary>
    public static int Pubblica(string cartellaRepo, string passphrase)
    {
        // Una sola chiave per pubblicazione: la pagina la deriva una volta sola.
        byte[] sale = RandomNumberGenerator.GetBytes(16);
        byte[] chiave = Rfc2898DeriveBytes.Pbkdf2(passphrase, sale, IterazioniPbkdf2, HashAlgorithmName.SHA256, 32);

        // Prima di cancellare o scrivere, git conferma che la cartella è la radice di un repo.
        Git(cartellaRepo, "rev-parse");
        string cartellaFile = Path.Combine(cartellaRepo, "file");
        if (Directory.Exists(cartellaFile)) Directory.Delete(cartellaFile, true);
        Directory.CreateDirectory(cartellaFile);
        string cartellaTemp = Path.Combine(Path.GetTempPath(), "ZalbeZo_Portale");

        int senzaFile = 0;
        var elenco = new List<object>();
        try
        {
            foreach (var d in DocumentiInterniService.Elenca())
            {
                DateTime pubblicato = d.DataPubblicazione ?? d.CreatoIl;
                string? file = null;
                if (pubblicato.Date >= DateTime.Today.AddDays(-GiorniScaricabili)
                    && File.Exists(Path.Combine(DocumentiInterniService.CartellaDocumenti, d.NomeFileSalvato)))
                {
                    string chiaro = DocumentiInterniService.DecifraInCartella(d, cartellaTemp);
                    file = $"file/{Path.GetFileNameWithoutExtension(d.NomeFileSalvato)}.bin";
                    File.WriteAllBytes(Path.Combine(cartellaRepo, file), Cifra(File.ReadAllBytes(chiaro), sale, chiave));
                    File.Delete(chiaro);
                }
                else senzaFile++;
                elenco.Add(new
                {
                    nome = d.NomeVisualizzato,
                    categoria = d.Categoria,
                    note = d.Note,
                    data = pubblicato.ToString("dd/MM/yyyy"),
                    file,
                    nomeFile = d.NomeVisualizzato + d.Estensione
                });
            }
        }
        finally
        {
            try { Directory.Delete(cartellaTemp, true); } catch { }
        }

        File.WriteAllBytes(Path.Combine(cartellaRepo, "elenco.bin"),
            Cifra(JsonSerializer.SerializeToUtf8Bytes(elenco), sale, chiave));
        File.WriteAllText(Path.Combine(cartellaRepo, "index.html"), Pagina, Encoding.UTF8);

        Git(cartellaRepo, "add", "-A");
        Git(cartellaRepo, "commit", "-m", $"Portale soci aggiornato il {DateTime.Now:dd/MM/yyyy HH:mm}");
        Git(cartellaRepo, "push");
        return senzaFile;
    }

    private static byte[] Cifra(byte[] chiaro, byte[] sale, byte[] chiave)
    {
        byte[] nonce = RandomNumberGenerator.GetBytes(12);
        byte[] risultato = new byte[16 + 12 + chiaro.Length + 16];
        sale.CopyTo(risultato, 0);
        nonce.CopyTo(risultato, 16);
        using var aes = new AesGcm(chiave, 16);
        aes.Encrypt(nonce, chiaro, risultato.AsSpan(28, chiaro.Length), risultato.AsSpan(28 + chiaro.Length));
        return risultato;
    }

    private static void Git(string cartella, params string[] argomenti)
    {
        var psi = new ProcessStartInfo("git")
        {
            WorkingDirectory = cartella,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // Git non risale oltre la cartella: una sottocartella di un altro repo non vale.
        psi.Environment["GIT_CEILING_DIRECTORIES"] = Path.GetDirectoryName(Path.GetFullPath(cartella));
        foreach (string a in argomenti) psi.ArgumentList.Add(a);
        using Process p = Process.Start(psi)!;
        Task<string> output = p.StandardOutput.ReadToEndAsync();
        string errori = p.StandardError.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0)
            throw new InvalidOperationException($"git {argomenti[0]}: {(errori + output.Result).Trim()}");
    }

    // La pagina chiede la passphrase e decifra elenco e file nel browser (Web Crypto).
    private const string Pagina = """
<!DOCTYPE html>
<html lang="it">
<head>
<meta charset="utf-8">
<meta name="viewport" content="width=device-width, initial-scale=1">
<title>Comunicazioni ai soci</title>
</head>
<body>
<h1>Comunicazioni ai soci</h1>
<form id="accesso">
  <label>Passphrase: <input type="password" id="passphrase" autofocus></label>
  <button type="submit">Entra</button>
  <p id="errore"></p>
</form>
<ul id="elenco"></ul>
<script>
let chiave = null;
async function decifra(dati) {
  return new Uint8Array(await crypto.subtle.decrypt({ name: "AES-GCM", iv: dati.slice(16, 28) }, chiave, dati.slice(28)));
}
async function scarica(url) {
  return decifra(new Uint8Array(await (await fetch(url, { cache: "no-store" })).arrayBuffer()));
}
document.getElementById("accesso").addEventListener("submit", async ev => {
  ev.preventDefault();
  const errore = document.getElementById("errore");
  errore.textContent = "Verifica in corso...";
  try {
    const dati = new Uint8Array(await (await fetch("elenco.bin", { cache: "no-store" })).arrayBuffer());
    const base = await crypto.subtle.importKey("raw",
      new TextEncoder().encode(document.getElementById("passphrase").value), "PBKDF2", false, ["deriveKey"]);
    chiave = await crypto.subtle.deriveKey(
      { name: "PBKDF2", salt: dati.slice(0, 16), iterations: 600000, hash: "SHA-256" },
      base, { name: "AES-GCM", length: 256 }, false, ["decrypt"]);
    const voci = JSON.parse(new TextDecoder().decode(await decifra(dati)));
    document.getElementById("accesso").hidden = true;
    const ul = document.getElementById("elenco");
    for (const v of voci) {
      const li = document.createElement("li");
      li.textContent = `${v.data} - ${v.nome} (${v.categoria})` + (v.note ? ` - ${v.note}` : "");
      if (v.file) {
        const a = document.createElement("a");
        a.href = "#";
        a.textContent = " Scarica";
        a.addEventListener("click", async e => {
          e.preventDefault();
          const url = URL.createObjectURL(new Blob([await scarica(v.file)]));
          const link = document.createElement("a");
          link.href = url;
          link.download = v.nomeFile;
          link.click();
          URL.revokeObjectURL(url);
        });
        li.appendChild(a);
      } else {
        li.appendChild(document.createTextNode(" (archivio)"));
      }
      ul.appendChild(li);
    }
  } catch {
    errore.textContent = "Passphrase errata o portale non raggiungibile.";
  }
});
</script>
</body>
</html>
""";
}
