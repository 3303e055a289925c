/*
 * Fetches a remote version file in the background and publishes the parsed result through Stan, so
 * the last good result stays in place when a fetch fails.
 */
namespace MesZarzadzanie;

/// <summary>
/// Sprawdza w tle plik wersji producenta (Aktualizacje:UrlPliku) przy starcie i potem raz na dobę.
/// Plik: 1. linia najnowsza wersja, 2. jej data, 3. link do pobrania, reszta to opis zmian.
/// </summary>
public sealed class SprawdzanieWersji(AppConfig cfg, ILogger<SprawdzanieWersji> log) : BackgroundService
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>
    /// Until the first successful fetch, Stan holds only the running version, no update flag and a
    /// null check time.
    /// </summary>
    public InformacjaOWersji Stan { get; private set; } =
        new(AppConfig.Wersja, "", false, "", "", "", null);

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        // An empty URL turns checking off for the service's lifetime.
        if (cfg.PlikWersjiUrl == "") return;
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var linie = (await Http.GetStringAsync(cfg.PlikWersjiUrl, ct)).ReplaceLineEndings("\n").Split('\n');
                var najnowsza = linie[0].Trim();
                // The update flag is set only if the first line parses as a Version greater than
                // the running one; "1.4.0" against "1.3.2" gives true, while non-version text
                // gives false.
                Stan = new InformacjaOWersji(AppConfig.Wersja, najnowsza,
                    Version.TryParse(najnowsza, out var n) && n > Version.Parse(AppConfig.Wersja),
                    linie.ElementAtOrDefault(1)?.Trim() ?? "",
                    AppConfig.BezpiecznyUrl(linie.ElementAtOrDefault(2)) ?? "",
                    string.Join("\n", linie.Skip(3)).Trim(), DateTime.UtcNow);
            }
            catch (Exception e) when (!ct.IsCancellationRequested)
            {
                log.LogWarning("Nie udało się sprawdzić wersji ({Url}): {Blad}", cfg.PlikWersjiUrl, e.Message);
            }
            // The wait follows both success and failure; cancellation throws here and ends the
            // loop.
            await Task.Delay(TimeSpan.FromDays(1), ct);
        }
    }
}
