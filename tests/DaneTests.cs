using System.Net;
using SerwerXL;

namespace MesZarzadzanie.Tests;

/// Zastępstwo SQL Server z przykładowymi danymi XL, uruchomione raz dla wszystkich testów tej klasy.
public sealed class BazaXL : IDisposable
{
    public Serwer Serwer { get; } = Serwer.Uruchom();
    public HttpClient Klient(params (string, string)[] ustawienia) =>
        new Aplikacja([("Database:Server", $"localhost,{Serwer.Port}"), .. ustawienia]).CreateClient();
    public void Dispose() => Serwer.Dispose();
}

public class DaneTests(BazaXL baza) : IClassFixture<BazaXL>
{
    readonly HttpClient http = baza.Klient();

    [Fact]
    public async Task Konfiguracja_z_nazwami_magazynow()
    {
        var k = await baza.Klient(("Magazyny:Mag2", "99"), ("Magazyny:Mag3", "-1"))
            .GetFromJsonAsync<KonfiguracjaWidoku>("/api/konfiguracja");
        Assert.Equal([("MAG", true), ("Mag 99", true), ("", false)], k!.Magazyny.Select(m => (m.Kod, m.Widoczny)));
        Assert.Equal("Magazyn główny", k.Magazyny[0].Nazwa);
    }

    [Fact]
    public async Task Lista_zlecen_filtry_i_bledna_data()
    {
        var wszystkie = (await http.GetFromJsonAsync<List<PozycjaZlecenia>>("/api/zlecenia"))!;
        Assert.Equal(["ZP-3/26", "ZP-2/26", "ZP-1/26"], wszystkie.Select(p => p.NumerZP));
        var zp1 = wszystkie[2];
        Assert.Equal((5, 2, 1, "BRAK", "Meblopol S.A."), (zp1.LiczbaSurowcow, zp1.LiczbaBrakow, zp1.LiczbaOczekujacych, zp1.Status, zp1.KlientNazwa));
        var filtr = await http.GetFromJsonAsync<List<PozycjaZlecenia>>("/api/zlecenia?kontrahent=meblo&wyrob=REGAŁ");
        Assert.Equal("ZP-1/26", Assert.Single(filtr!).NumerZP);
        Assert.Equal(4, (await http.GetFromJsonAsync<List<PozycjaZlecenia>>("/api/zlecenia?od=2000-01-01"))!.Count);
        Assert.Equal(HttpStatusCode.BadRequest, (await http.GetAsync("/api/zlecenia?od=2026-02-30")).StatusCode);
    }

    [Fact]
    public async Task Szczegoly_pozycji()
    {
        var p = (await http.GetFromJsonAsync<SzczegolyPozycji>("/api/pozycje/11"))!;
        Assert.Equal("ZP-1/26", p.Naglowek.NumerZP);
        Assert.Equal(["OK", "OK", "OCZEKUJE_NA_DOSTAWE", "BRAK", "BRAK"], p.Surowce.Select(s => s.Status));
        Assert.Equal((40m, 20m, 60m, 0m), (p.Surowce[0].StanMag1, p.Surowce[0].StanMag2, p.Surowce[0].StanRazem, p.Surowce[3].IlWDrodze));
        Assert.Equal([("ZP-2/26", "OK"), (null, "BRAK_ZLECENIA")], p.ZleceniaPodrzedne.Select(z => (z.NumerZP, z.Status)));
        Assert.Equal([("ZZ-2/26", true), ("ZZ-1/26", false), ("ZZ-3/26", false)], p.Zamowienia.Select(z => (z.NumerZZ, z.PoTerminie)));
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/api/pozycje/51")).StatusCode);
    }

    [Fact]
    public async Task Wyszukiwanie_towaru()
    {
        var procent = await http.GetFromJsonAsync<WynikWyszukiwania>("/api/towary?szukaj=0%25");
        Assert.Equal("WSP-10%", Assert.Single(procent!.Towary).Kod);
        var ranking = await http.GetFromJsonAsync<WynikWyszukiwania>("/api/towary?szukaj=5901234123457");
        Assert.Equal([("SRUBA-M6", 1)], ranking!.Towary.Select(t => (t.Kod, t.Trafienie)));
        Assert.Equal(HttpStatusCode.BadRequest, (await http.GetAsync("/api/towary?szukaj=a")).StatusCode);
    }

    [Fact]
    public async Task Karta_towaru()
    {
        var t = (await http.GetFromJsonAsync<SzczegolyTowaru>("/api/towary/1"))!;
        Assert.Equal(("BLA-2MM", "SUROWCE", "SUR"), (t.Karta.Kod, t.Karta.Grupa, t.Karta.MagazynDomyslny));
        Assert.Equal([("MAG", 40m, "STALEX"), ("SUR", 20m, "STALEX")], t.Zasoby.Select(z => (z.MagKod, z.Ilosc, z.DostawcaAkronim)));
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/api/towary/999")).StatusCode);
    }

    [Fact]
    public async Task Raport_brakow_i_granica()
    {
        var r = (await http.GetFromJsonAsync<RaportBrakow>("/api/braki"))!;
        Assert.Equal(
            [("BLA-2MM", "OCZEKUJE_NA_DOSTAWE"), ("SRUBA-M6", "OK"), ("POL-RAMA", "BRAK"), ("WSP-10%", "BRAK"), ("FARBA-RAL9005", "ZA_POZNO")],
            r.Surowce.Select(s => (s.Kod, s.Status)));
        Assert.Equal((1, 1), (r.PominietePozycje, r.PominieteZlecenia));
        Assert.Equal("ZP-2/26", Assert.Single(r.Surowce[2].ZleceniaPodrzedne).NumerZP);
        var w = (await http.GetFromJsonAsync<RaportBrakow>("/api/braki?wszystkie=1"))!;
        Assert.Equal((0, 3), (w.PominietePozycje, w.Surowce[0].Pozycje.Count));
    }

    [Fact]
    public async Task Awaria_bazy_daje_500_z_bledem()
    {
        var chwilowy = Serwer.Uruchom();     // wolny port, na którym potem nikt nie słucha
        var nieczynny = chwilowy.Port;
        chwilowy.Dispose();
        var odp = await new Aplikacja(("Database:Server", $"localhost,{nieczynny}")).CreateClient().GetAsync("/api/braki");
        Assert.Equal(HttpStatusCode.InternalServerError, odp.StatusCode);
        Assert.StartsWith("Błąd bazy danych XL: ", (await odp.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["blad"]);
    }
}
