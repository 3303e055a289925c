/*
 * Immutable record for one material row tied to an activity, carrying quantities, three stock
 * readings, a total and a status string.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;
using Microsoft.Data.SqlClient;

namespace MesZarzadzanie;

/// <summary>
/// StanMag1 to StanMag3 are nullable while StanRazem is not, so the total stays set when a reading
/// is absent.
/// </summary>
public sealed record Surowiec(
    int CzynnoscId,
    string CzynnoscNazwa,
    int TwrId,
    string Kod,
    string Nazwa,
    string Jm,
    int TwrTyp,
    decimal IlZarezerwowana,
    decimal IlRozchodowana,
    decimal IlDoPobrania,
    decimal IlDoPobraniaPozycja,
    decimal? StanMag1,
    decimal? StanMag2,
    decimal? StanMag3,
    decimal StanRazem,
    decimal IlWDrodze,
    string Status
);
