using System;
using System.Collections.Generic;

namespace MesZarzadzanie;

/// <summary>
/// Jeden brakujący surowiec i powody niedoboru.
/// </summary>
public sealed record BrakSurowca(
    int TwrId,
    string Kod,
    string Nazwa,
    string Jm,
    int Typ,
    decimal Stan,
    decimal? StanMag1,
    decimal? StanMag2,
    decimal? StanMag3,
    decimal WDrodze,
    decimal Potrzeba,
    decimal Brak,
    decimal ZaPozno,
    string Status,
    DateTime? BrakujeOd,
    int LiczbaZlecen,
    IReadOnlyList<BrakPozycja> Pozycje,
    IReadOnlyList<BrakZamowienie> Zamowienia,
    IReadOnlyList<BrakZleceniePodrzedne> ZleceniaPodrzedne);
