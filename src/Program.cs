/*
 * Runs a read-only HTTP service that serves an embedded web client and a JSON API under /api. Main
 * first loads settings through AppConfig.Wczytaj and exits with code 1 if they are invalid. It
 * then registers AppConfig, Repozytorium and SprawdzanieWersji as singletons and maps GET
 * endpoints that check query input before querying the repository. Unhandled errors become a 500
 * response with a JSON "blad" field. AppConfig.Wczytaj builds a ReadOnly-intent connection string,
 * checks the warehouse IDs and accepts only http/https URLs.
 */
using System.Data.Common;
using System.Net;
using System.Reflection;
using MesZarzadzanie;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.FileProviders;

internal class Program
{
    private static int Main(string[] args)
    {
        // Sets UTF-8 output so the Polish characters in the console messages below are encoded
        // correctly.
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        // Using AppContext.BaseDirectory as the content root makes appsettings.json load from
        // beside the executable, whatever the working directory is.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory,
        });
        AppConfig cfg;
        // Settings must load before Kestrel is configured, because the listening port comes from
        // them; a failure ends the process with exit code 1 before any server starts.
        try { cfg = AppConfig.Wczytaj(builder.Configuration); }
        catch (Exception e)
        {
            Console.Error.WriteLine("Błąd konfiguracji: " + e.Message);
            return 1;
        }

        // Listens on every IPv4 interface on the configured port.
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Any, cfg.Port));
        builder.Services.AddSingleton(cfg);
        builder.Services.AddSingleton<Repozytorium>();
        builder.Services.AddSingleton<SprawdzanieWersji>();
        // The hosted service is resolved from the same singleton registration, so /api/wersja
        // reads Stan from the instance that runs in the background.
        builder.Services.AddHostedService(sp => sp.GetRequiredService<SprawdzanieWersji>());

        var app = builder.Build();

        // Awaria bazy (np. przerwane łącze) nie może zabijać procesu — ładny komunikat klientowi.
        app.UseExceptionHandler(e => e.Run(async ctx =>
        {
            // The error can be null; the message then falls back to "Nieznany błąd".
            var ex = ctx.Features.Get<IExceptionHandlerFeature>()?.Error;
            app.Logger.LogError(ex, "Błąd żądania {Path}", ctx.Request.Path);
            ctx.Response.StatusCode = 500;
            // Messages from SqlException get a database prefix so the client can tell database
            // failures apart from other errors.
            var msg = ex is SqlException ? "Błąd bazy danych XL: " + ex.Message : ex?.Message ?? "Nieznany błąd";
            await ctx.Response.WriteAsJsonAsync(new { blad = msg });
        }));

        // Statyczny klient z osadzonych zasobów.
        var provider = new ManifestEmbeddedFileProvider(Assembly.GetExecutingAssembly(), "wwwroot");
        // Must come before UseStaticFiles: it rewrites a directory request such as "/" to the
        // default file, which the static file middleware then serves from the embedded provider.
        app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = provider });
        // no-cache makes browsers revalidate every time, so a new build's embedded client is
        // picked up.
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = provider,
            OnPrepareResponse = c => c.Context.Response.Headers.CacheControl = "no-cache",
        });

        var api = app.MapGroup("/api");
        // The warehouse list is fetched from the database on each call; the other values come from
        // the settings and the assembly version.
        api.MapGet("/konfiguracja", async (Repozytorium repo, CancellationToken ct) =>
        {
            var magazyny = await repo.MagazynyAsync(ct);
            return new KonfiguracjaWidoku(cfg.DomyslneDni, cfg.WyroznienieWierszy, magazyny, AppConfig.Wersja, cfg.SklepUrl);
        });

        // Every filter is optional; "do" is a C# keyword, hence @do.
        api.MapGet("/zlecenia", async (string? od, string? @do, string? numer, string? kontrahent, string? wyrob,
            Repozytorium repo, CancellationToken ct) =>
        {
            var dzis = DateOnly.FromDateTime(DateTime.Today);
            // A missing "od" defaults to today minus DomyslneDni, so with 30 the range runs from
            // 30 days ago to today. A missing "do" defaults to today. A malformed value returns
            // 400.
            if (!TryParseDateOrDefault(od, dzis.AddDays(-cfg.DomyslneDni), out var dataOd) ||
                !TryParseDateOrDefault(@do, dzis, out var dataDo))
                return Results.BadRequest(new { blad = "Nieprawidłowa data, oczekiwany format RRRR-MM-DD." });
            // Equal dates are allowed and give a single-day range.
            if (dataOd > dataDo) return Results.BadRequest(new { blad = "Data od jest późniejsza niż data do." });

            return Results.Ok(await repo.ListaAsync(dataOd, dataDo, numer, kontrahent, wyrob, ct));
        });

        // The :int constraint means a non-numeric id never reaches this handler; routing answers
        // 404 itself.
        api.MapGet("/pozycje/{id:int}", async (int id, Repozytorium repo, CancellationToken ct) =>
        {
            var pozycja = await repo.SzczegolyAsync(id, ct);
            return pozycja is null
                ? Results.NotFound(new { blad = "Nie znaleziono aktywnej pozycji zlecenia o tym ID." })
                : Results.Ok(pozycja);
        });

        api.MapGet("/towary", async (string? szukaj, Repozytorium repo, CancellationToken ct) =>
        {
            // A missing or whitespace-only phrase becomes empty and is rejected by the length
            // check.
            var fraza = szukaj?.Trim() ?? "";
            if (fraza.Length < 2)
                return Results.BadRequest(new { blad = "Wpisz co najmniej 2 znaki kodu, nazwy lub EAN." });
            if (fraza.Length > 200) fraza = fraza[..200];            // obrona przed przeciążeniem LIKE
            // Results are capped at 30 rows.
            return Results.Ok(await repo.SzukajTowaruAsync(fraza, 30, ct));
        });

        api.MapGet("/towary/{id:int}", async (int id, Repozytorium repo, CancellationToken ct) =>
        {
            var towar = await repo.TowarAsync(id, ct);
            return towar is null
                ? Results.NotFound(new { blad = "Nie znaleziono towaru o tym ID." })
                : Results.Ok(towar);
        });

        // Raport braków w magazynie poniżej zapasu. Pobieranie bazy i cały rachunek jak na serwerze.
        api.MapGet("/braki", async (string? wszystkie, Repozytorium repo, CancellationToken ct) =>
            Braki.Oblicz(await repo.BrakiAsync(ct), DateTime.Today,
                cfg.BrakiMiesiaceWstecz, wszystkie == "1", cfg.BrakiDniOstrzezenia));

        // Returns the version-check state as it stands now; this call does not trigger a check.
        api.MapGet("/wersja", (SprawdzanieWersji wersja) => wersja.Stan);

        Console.WriteLine($"MES Zarządzanie {AppConfig.Wersja} działa: http://{Dns.GetHostName()}:{cfg.Port}/  (Ctrl+C kończy)");
        // Blocks until shutdown (Ctrl+C); the process then returns 0.
        app.Run();
        return 0;
    }

    // Pusta wartość = domyślna; tekst niepoprawny = false.
    internal static bool TryParseDateOrDefault(string? tekst, DateOnly domyslna, out DateOnly wynik)
    {
        // Whitespace-only input counts as empty and yields the default.
        if (string.IsNullOrWhiteSpace(tekst)) { wynik = domyslna; return true; }
        // Only the exact yyyy-MM-dd pattern is accepted, with invariant culture; a month or day
        // without its leading zero fails.
        return DateOnly.TryParseExact(tekst, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out wynik);
    }
}

namespace MesZarzadzanie
{
/// Ustawienia serwera z konfiguracji (appsettings.json). Połączenie ApplicationIntent=ReadOnly: baza bywa
/// pod AG Listener, bez tej flagi połączenie dostaje READ_WRITE i odmowę od drugiej repliki.
public sealed class AppConfig
{
    public required int Port { get; init; }
    public string ConnectionString { get; init; } = "";
    public required int CommandTimeoutSeconds { get; init; }
    public int[] Magazyny { get; init; } = Array.Empty<int>();
    public required int DomyslneDni { get; init; }
    public string WyroznienieWierszy { get; init; } = "pasek";   // spójne z webowym klientem (jedno źródło prawdy)
    public string SklepUrl { get; init; } = "";
    public required string PlikWersjiUrl { get; init; }
    public required int BrakiMiesiaceWstecz { get; init; }
    public required int BrakiDniOstrzezenia { get; init; }
    /// <summary>
    /// Keeps only Major.Minor.Build of the assembly version, dropping Revision, and uses "0.0.0"
    /// when no version is set.
    /// </summary>
    public static string Wersja { get; } = typeof(AppConfig).Assembly.GetName().Version is { } v
        ? $"{v.Major}.{v.Minor}.{v.Build}" : "0.0.0";

    /// <summary>
    /// Server, Database and User are required and throw when missing; every other setting has a
    /// default.
    /// </summary>
    public static AppConfig Wczytaj(Microsoft.Extensions.Configuration.IConfiguration cfg)
    {
        var db = cfg.GetSection("Database");
        // TrustServerCertificate and ApplicationIntent.ReadOnly are fixed; only Encrypt and the
        // credentials come from the settings.
        var sb = new SqlConnectionStringBuilder
        {
            DataSource = Wymagane(db, "Server"),
            InitialCatalog = Wymagane(db, "Database"),
            UserID = Wymagane(db, "User"),
            Password = db["Password"] ?? "",
            Encrypt = db.GetValue("Encrypt", false),
            TrustServerCertificate = true,                 // łączymy się po adresie IP/dyżurnej repliki
            ApplicationName = "MES_Zarzadzanie",
            ApplicationIntent = ApplicationIntent.ReadOnly,
        };

        var mag = cfg.GetSection("Magazyny");
        // There are three slots. Mag1 defaults to 0 (all warehouses) and Mag2/Mag3 to -1 (skip).
        // With only Mag1=5 set, the result is [5, -1, -1].
        var magazyny = new[] { mag.GetValue("Mag1", 0), mag.GetValue("Mag2", -1), mag.GetValue("Mag3", -1) };
        // Positive IDs, 0 and -1 pass; anything below -1 throws.
        if (magazyny.Any(m => m < -1))
            throw new InvalidOperationException("Magazyny: dozwolone wartości to ID magazynu (>0), 0 = wszystkie lub -1 = pomiń.");

        var wyroznienie = cfg.GetValue("Wyglad:WyroznienieWierszy", "pasek");
        // An unsafe or missing Sklep:Url falls back to the default shop URL. For
        // Aktualizacje:UrlPliku, a key that is absent gives the default URL, but a key that is
        // present with a non-http(s) value gives an empty string. The Braki values are clamped to
        // at least 0.
        return new AppConfig
        {
            Port = cfg.GetValue("Http:Port", 5080),
            ConnectionString = sb.ConnectionString,
            CommandTimeoutSeconds = db.GetValue("CommandTimeoutSeconds", 60),
            Magazyny = magazyny,
            DomyslneDni = cfg.GetValue("Wyglad:DomyslneDni", 30),
            WyroznienieWierszy = wyroznienie == "tlo" ? "tlo" : "pasek",
            SklepUrl = BezpiecznyUrl(cfg["Sklep:Url"]) ?? "https://www.vendor.example",
            PlikWersjiUrl = cfg["Aktualizacje:UrlPliku"] is { } u
                ? BezpiecznyUrl(u) ?? "" : "https://vendor.example/meswersja/wersja.txt",
            BrakiMiesiaceWstecz = Math.Max(0, cfg.GetValue("Braki:MiesiaceWstecz", 12)),
            BrakiDniOstrzezenia = Math.Max(0, cfg.GetValue("Braki:DniOstrzezenia", 7)),
        };
    }

    /// URL z konfiguracji idzie do href na stronie — odrzuć inny schemat niż http/https
    /// (javascript: itd.), żeby zepsucie appsettings.json nie stawało się XSS.
    public static string? BezpiecznyUrl(string? s) =>
        Uri.TryCreate(s?.Trim(), UriKind.Absolute, out var u) &&
        (u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeHttp) ? u.ToString() : null;

    /// <summary>
    /// A whitespace-only value counts as missing. The error message names the full key, for example
    /// Database:Server.
    /// </summary>
    private static string Wymagane(Microsoft.Extensions.Configuration.IConfigurationSection s, string klucz) =>
        !string.IsNullOrWhiteSpace(s[klucz]) ? s[klucz]!
        : throw new InvalidOperationException($"Brak ustawienia {s.Path}:{klucz} w appsettings.json.");
}
}
