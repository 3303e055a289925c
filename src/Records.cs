namespace MesZarzadzanie;
/// <summary>
/// Every field except TwrId is nullable, so an instance can carry only TwrId; as a record, equality
/// compares all six values.
/// </summary>
public sealed record ZleceniePodrzedne(
    int TwrId,
    int? IdPozycji,
    string? NumerZP,
    decimal? IloscPlanowana,
    string? Jm,
    string? Status
);
/// <summary>
/// Only the two dates and NumerUDostawcy may be null; PoTerminie is stored as given and is not
/// computed from DataRealizacji here.
/// </summary>
public sealed record ZamowienieDostawcy(
    int TwrId,
    int IdZamowienia,
    int Lp,
    string NumerZZ,
    string Dostawca,
    string Miasto,
    DateTime? DataWystawienia,
    DateTime? DataRealizacji,
    bool PoTerminie,
    string Stan,
    string? NumerUDostawcy,
    decimal IloscZamowiona,
    string Jm,
    decimal IloscNiezrealizowana
);
