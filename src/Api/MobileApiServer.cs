/*
 * The local HTTP API for the phone (API v1), on ASP.NET Core's Kestrel, listening on every
 * interface at one fixed port. POST /api/v1/login checks the user as the desktop login does, but
 * without touching the desktop session or its log, and answers a token from ApiTokenService;
 * GET /api/v1/eventi answers the club's events to a valid bearer token. IndirizzoCompleto is the
 * LAN address the settings screen shows as text and QR code.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using ZalbeZo.Data;
using ZalbeZo.Services;

namespace ZalbeZo.Api;

/// <summary>Server HTTP locale per l'app mobile (API v1).</summary>
public static class MobileApiServer
{
    private const int Porta = 5757;
    private static WebApplication? _app;

    public record RichiestaLogin(string? Username, string? Password);

    /// <summary>Indirizzo da aprire dal telefono sulla stessa rete (mai null).</summary>
    public static string IndirizzoCompleto => $"http://{IndirizzoLan()}:{Porta}/";

    public static void Avvia()
    {
        if (_app is not null) return;
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseKestrel(o => o.ListenAnyIP(Porta));
        var app = builder.Build();

        app.MapPost("/api/v1/login", (RichiestaLogin richiesta) =>
        {
            string username = richiesta.Username ?? string.Empty;
            if (ApiTokenService.TroppiTentativi(username))
                return Results.StatusCode(StatusCodes.Status429TooManyRequests);
            var u = new UtenteRepository().PerUsername(username);
            if (u is null || !u.Attivo || !PasswordService.Verifica(richiesta.Password, u.PasswordHash))
            {
                ApiTokenService.RegistraTentativoFallito(username);
                return Results.Unauthorized();
            }
            ApiTokenService.ResettaTentativi(username);
            return Results.Ok(new { token = ApiTokenService.Genera(u), username = u.Username, ruolo = u.Ruolo.ToString() });
        });

        app.MapGet("/api/v1/eventi", (HttpRequest richiesta) =>
        {
            string intestazione = richiesta.Headers.Authorization.ToString();
            string token = intestazione.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? intestazione[7..].Trim()
                : string.Empty;
            return ApiTokenService.Valida(token) is null
                ? Results.Unauthorized()
                : Results.Ok(new EventoRepository().Elenca());
        });

        app.Start();
        _app = app;
    }

    /// <summary>Ferma il server; non riprende sul dispatcher, quindi si puo' attendere dal thread UI.</summary>
    public static async Task FermaAsync()
    {
        if (_app is null) return;
        var app = _app;
        _app = null;
        await app.StopAsync().ConfigureAwait(false);
        await app.DisposeAsync().ConfigureAwait(false);
    }

    private static string IndirizzoLan()
    {
        var ip = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up
                     && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Select(a => a.Address)
            .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        return ip?.ToString() ?? "localhost";
    }
}
