using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace MesZarzadzanie.Tests;

/// Program uruchomiony w pamięci z nadpisanymi ustawieniami (jak `--Klucz=wartość` w wierszu poleceń).
internal sealed class Aplikacja(params (string Klucz, string Wartosc)[] ustawienia) : WebApplicationFactory<Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        foreach (var (klucz, wartosc) in ustawienia) builder.UseSetting(klucz, wartosc);
    }
}
