using System.Net;
using System.Reflection;

namespace MesZarzadzanie.Tests;

public class StartTests
{
    [Fact]
    public async Task Start_serwuje_strone_i_wersje()
    {
        using var app = new Aplikacja();
        var http = app.CreateClient();
        var strona = await http.GetStringAsync("/");
        Assert.Contains("<html", strona);
        var wersja = await http.GetFromJsonAsync<InformacjaOWersji>("/api/wersja");
        Assert.Equal(AppConfig.Wersja, wersja!.Obecna);
        Assert.Null(wersja.SprawdzonoUtc);
    }

    [Theory]
    [InlineData("--Database:Server=")]
    [InlineData("--Magazyny:Mag2=-2")]
    public void Zla_konfiguracja_konczy_z_kodem_1(string argument)
    {
        var bledy = new StringWriter();
        var stary = Console.Error;
        Console.SetError(bledy);
        try
        {
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!;
            Assert.Equal(1, main.Invoke(null, [new[] { argument }]));
        }
        finally { Console.SetError(stary); }
        Assert.Contains("Błąd konfiguracji", bledy.ToString());
    }
}
