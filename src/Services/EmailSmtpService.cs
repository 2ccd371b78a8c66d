/*
 * Builds a plain-text message from the club address to the given recipients and delivers it over
 * SMTP, using the host, port, encryption mode and password read from settings at send time.
 * Configurato tests the same three settings, so callers can tell beforehand whether sending is
 * possible. InviaAsync repeats that test and throws when any setting is missing. The SMTP password
 * comes from SmtpPasswordService and not from the settings table.
 */
using System.IO;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace ZalbeZo.Services;

/// <summary>
/// Invio email tramite un server SMTP configurato nelle Impostazioni.
/// La password SMTP resta cifrata a parte (SmtpPasswordService).
/// </summary>
public static class EmailSmtpService
{
    /// <summary>Vero quando email del Circolo, server SMTP e password sono tutte impostate.</summary>
    public static bool Configurato =>
        !string.IsNullOrWhiteSpace(ImpostazioniService.LeggiEmailCircolo()) &&
        !string.IsNullOrWhiteSpace(ImpostazioniService.LeggiSmtpHost()) &&
        SmtpPasswordService.Leggi() != null;

    /// <summary>
    /// Invia la stessa email a uno o piu' destinatari (se piu' di uno, in Ccn),
    /// con eventuale allegato opzionale.
    /// </summary>
    public static async Task InviaAsync(
        IReadOnlyList<string> destinatari, string oggetto, string corpo, string? percorsoAllegato = null)
    {
        string? mittente = ImpostazioniService.LeggiEmailCircolo();
        string? host = ImpostazioniService.LeggiSmtpHost();
        string? cifratura = ImpostazioniService.LeggiSmtpCifratura();
        string? password = SmtpPasswordService.Leggi();

        // Same test as Configurato, repeated because settings may change after the caller checked;
        // an empty password passes here, since only null is rejected.
        if (string.IsNullOrWhiteSpace(mittente) || string.IsNullOrWhiteSpace(host) || password == null)
        {
            throw new InvalidOperationException(
                "Invio email non configurato: vai in Impostazioni > \"Invio Email (SMTP)\" e completa email, server e password.");
        }

        // A missing or non-numeric port falls back to 587: a stored "465" is used as is, while
        // null or "abc" gives 587.
        int porta = int.TryParse(ImpostazioniService.LeggiSmtpPorta(), out var p) ? p : 587;

        var messaggio = new MimeMessage();
        messaggio.From.Add(MailboxAddress.Parse(mittente));
        // A single recipient goes in To; with two or more, each goes in Bcc so recipients do not
        // see one another's addresses. An empty list also takes the Bcc branch and adds nobody.
        if (destinatari.Count == 1)
        {
            messaggio.To.Add(MailboxAddress.Parse(destinatari[0]));
        }
        else
        {
            foreach (var dest in destinatari)
            {
                messaggio.Bcc.Add(MailboxAddress.Parse(dest));
            }
        }
        messaggio.Subject = oggetto;

        var corpoBuilder = new BodyBuilder { TextBody = corpo };
        // A path to a file that does not exist is skipped silently, and the mail is still sent
        // without the attachment.
        if (percorsoAllegato != null && File.Exists(percorsoAllegato))
        {
            corpoBuilder.Attachments.Add(percorsoAllegato);
        }
        messaggio.Body = corpoBuilder.ToMessageBody();

        using var client = new SmtpClient();
        await client.ConnectAsync(host, porta, MappaCifratura(cifratura));
        // The club address doubles as the SMTP login name.
        await client.AuthenticateAsync(mittente, password);
        await client.SendAsync(messaggio);
        await client.DisconnectAsync(true);
    }

    /// <summary>
    /// Only the exact strings "SSL" and "STARTTLS" select a mode. Anything else, including null or
    /// different casing, lets MailKit choose from the port.
    /// </summary>
    private static SecureSocketOptions MappaCifratura(string? cifratura) => cifratura switch
    {
        "SSL" => SecureSocketOptions.SslOnConnect,
        "STARTTLS" => SecureSocketOptions.StartTls,
        _ => SecureSocketOptions.Auto,
    };
}
