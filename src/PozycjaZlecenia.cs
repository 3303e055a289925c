/*
 * Immutable record holding one order line's identifiers, product data, planned quantity and three
 * counts beside a status string, compared by value.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;
using Microsoft.Data.SqlClient;

namespace MesZarzadzanie;

/// <summary>
/// DataWystawienia is the only nullable member.
/// </summary>
public sealed record PozycjaZlecenia(
    int IdZlecenia,
    int IdPozycji,
    string NumerZP,
    DateTime? DataWystawienia,
    string NumerZS,
    string KlientNazwa,
    int WyrobTwrId,
    string WyrobKod,
    string WyrobNazwa,
    decimal IloscPlanowana,
    string Jm,
    int LiczbaSurowcow,
    int LiczbaBrakow,
    int LiczbaOczekujacych,
    string Status
);
