/*
 * Immutable records that carry values only, with no behaviour; as records they compare by value,
 * field by field.
 */
namespace MesZarzadzanie;

/// <summary>
/// SprawdzonoUtc may be null, and nothing here derives DostepnaNowa from Obecna and Najnowsza, so
/// whoever builds it must set the flag.
/// </summary>
public sealed record InformacjaOWersji(
    string Obecna,
    string Najnowsza,
    bool DostepnaNowa,
    string Data,
    string Pobierz,
    string Zmiany,
    DateTime? SprawdzonoUtc);

/// <summary>
/// Equality compares the three lists through their own Equals, not item by item.
/// </summary>
public sealed record SzczegolyPozycji(
    PozycjaZlecenia Naglowek,
    IReadOnlyList<Surowiec> Surowce,
    IReadOnlyList<ZleceniePodrzedne> ZleceniaPodrzedne,
    IReadOnlyList<ZamowienieDostawcy> Zamowienia);

/// <summary>
/// StanRazem is not computed from the three nullable StanMag values; the creator supplies it.
/// </summary>
public sealed record BrakZapotrzebowanie(
    int IdPozycji,
    int IdZlecenia,
    string NumerZP,
    int StanZP,
    string WyrobKod,
    string WyrobNazwa,
    int CzynnoscId,
    string Czynnosc,
    DateTime? Termin,
    decimal Ilosc,
    int TwrId,
    string Kod,
    string Nazwa,
    string Jm,
    int TwrTyp,
    decimal? StanMag1,
    decimal? StanMag2,
    decimal? StanMag3,
    decimal StanRazem,
    string NumerZS,
    string Klient,
    string KlientNazwa,
    DateTime? TerminZS);
