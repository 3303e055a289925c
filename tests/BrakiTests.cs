namespace MesZarzadzanie.Tests;

public class BrakiTests
{
    static readonly DateTime Dzis = new(2026, 6, 15);

    static BrakZapotrzebowanie Potrzeba(int twrId, int typ, decimal stan, int idPozycji, int dni, decimal ilosc, int idZlecenia = 0) =>
        new(idPozycji, idZlecenia == 0 ? idPozycji : idZlecenia, $"ZP-{idPozycji}", 0, "W", "Wyrób", 1, "Cięcie",
            Dzis.AddDays(dni), ilosc, twrId, $"S{twrId}", "Surowiec", "kg", typ, stan, null, null, stan, "", "", "", null);

    static BrakZamowienieWiersz Zz(int twrId, int id, int dni, decimal ilosc) =>
        new(twrId, id, 1, $"ZZ-{id}", "DOST", "Dostawca", Dzis.AddDays(dni), ilosc);

    static RaportBrakow Oblicz(BrakZapotrzebowanie[] potrzeby, BrakZamowienieWiersz[] zz, bool wszystkie = false) =>
        Braki.Oblicz(new DaneBrakow(potrzeby, zz, []), Dzis, 12, wszystkie, 7);

    [Fact]
    public void Stan_potem_dostawy_na_czas_potem_spoznione_reszta_to_brak()
    {
        var raport = Oblicz(
            [Potrzeba(1, 1, 5, 1, 10, 4), Potrzeba(1, 1, 5, 2, 20, 6), Potrzeba(1, 1, 5, 3, 30, 5)],
            [Zz(1, 10, 15, 3), Zz(1, 11, 40, 2)]);
        var s = Assert.Single(raport.Surowce);
        Assert.Equal(["STAN", "ZA_POZNO", "BRAK"], s.Pozycje.Select(p => p.Kategoria));
        Assert.Equal((1m, 3m, 2m), (s.Pozycje[1].ZeStanu, s.Pozycje[1].ZzNaCzas, s.Pozycje[1].ZzZaPozno));
        Assert.Equal(5m, s.Pozycje[2].Brak);
        Assert.Equal("BRAK", s.Status);
        Assert.Equal(Dzis.AddDays(20), s.BrakujeOd);
        Assert.Equal([false, true], s.Zamowienia.Select(z => z.ZaPozno));
        Assert.Equal((15m, 5m, 2m, 5m), (s.Potrzeba, s.WDrodze, s.ZaPozno, s.Brak));
    }

    [Fact]
    public void Status_surowca_wedlug_pierwszenstwa()
    {
        var raport = Oblicz(
            [Potrzeba(1, 1, 0, 1, 10, 2), Potrzeba(2, 1, 0, 2, 10, 2), Potrzeba(3, 1, 9, 3, 10, 2)],
            [Zz(1, 10, 5, 5), Zz(2, 11, 20, 5)]);
        Assert.Equal(["OCZEKUJE_NA_DOSTAWE", "ZA_POZNO", "OK"], raport.Surowce.Select(s => s.Status));
        Assert.Equal("ZZ", raport.Surowce[0].Pozycje[0].Kategoria);
        Assert.Null(raport.Surowce[2].BrakujeOd);
    }

    [Fact]
    public void Dostawy_tylko_dla_typu_1()
    {
        var s = Assert.Single(Oblicz([Potrzeba(2, 2, 0, 1, 10, 2)], [Zz(2, 10, 5, 5)]).Surowce);
        Assert.Equal("BRAK", s.Status);
        Assert.Empty(s.Zamowienia);
    }

    [Fact]
    public void Pozycje_przed_granica_sa_liczone_i_pomijane()
    {
        BrakZapotrzebowanie[] potrzeby =
            [Potrzeba(1, 1, 3, 1, -400, 3, 7), Potrzeba(1, 1, 3, 2, -390, 1, 7), Potrzeba(1, 1, 3, 3, 10, 3)];
        var raport = Oblicz(potrzeby, []);
        Assert.Equal((2, 1), (raport.PominietePozycje, raport.PominieteZlecenia));
        Assert.Equal("OK", Assert.Single(raport.Surowce).Status);

        var wszystkie = Oblicz(potrzeby, [], wszystkie: true);
        Assert.Equal((0, 0), (wszystkie.PominietePozycje, wszystkie.PominieteZlecenia));
        Assert.Equal("BRAK", wszystkie.Surowce[0].Status);
    }
}
