namespace MesZarzadzanie;

/// <summary>
/// Wiersz pozycji zamowienia dostawcy z sumami ilosci.
/// </summary>
public sealed record BrakZamowienieWiersz(
    int TwrId,
    int IdZamowienia,
    int Lp,
    string NumerZZ,
    string Dostawca,
    string DostawcaNazwa,
    DateTime? DataRealizacji,
    decimal Ilosc
);

/// <summary>
/// Pozycja produkcyjnego zlecenia podrzednego istotna przy analizie brakow.
/// </summary>
public sealed record BrakZleceniePodrzedne(
    int TwrId,
    int IdPozycji,
    string NumerZP,
    decimal IloscPlanowana,
    int StanZP
);

/// <summary>
/// Zestaw kompletnych danych wynikowych zakladki brakow.
/// </summary>
public sealed record DaneBrakow(
    IReadOnlyList<BrakZapotrzebowanie> Zapotrzebowanie,
    IReadOnlyList<BrakZamowienieWiersz> Zamowienia,
    IReadOnlyList<BrakZleceniePodrzedne> ZleceniaPodrzedne
);
