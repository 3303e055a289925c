/*
 * Reads production-order, stock and supplier data from SQL Server for the given configuration and
 * maps each result row into immutable record-like objects. Each public method opens its own
 * connection, then runs one or more queries through CzytajAsync on that connection one after
 * another. Query text comes from embedded resources, is cut at the marker and kept in a static
 * cache shared by every instance. Most queries also receive three warehouse IDs from the
 * configuration, and text filters are passed through Filtr so that LIKE wildcards typed by the
 * user match literally.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Reflection;
using Microsoft.Data.SqlClient;

namespace MesZarzadzanie;

/// <summary>
/// Repozytorium czyta bazę zapytaniami osadzonymi w zasobach <c>Sql.*.sql</c>;
/// treść zapytania zaczyna się za znacznikiem <c>/*@@ZAPYTANIE@@*/</c>.
/// </summary>
public sealed class Repozytorium
{
    private const string Znacznik = "/*@@ZAPYTANIE@@*/";
    /// <summary>
    /// Keyed by resource file name; filled lazily by Zapytanie and never cleared, so each resource
    /// is read at most once per successful load.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> Zapytania = new();
    private readonly AppConfig cfg;

    public Repozytorium(AppConfig cfg) => this.cfg = cfg;

    public async Task<IReadOnlyList<MagazynKolumna>> MagazynyAsync(CancellationToken ct)
    {
        await using var con = await OtworzAsync(ct);
        var nazwy = await CzytajAsync(con, "05_magazyny.sql",
            p => DodajMagazyny(p),
            r => (Id: Convert.ToInt32(r.GetValue(0)), Nazwa: r.GetString(1).Trim(), Opis: r.GetString(2).Trim()),
            ct);
        // One column per configured warehouse ID, numbered from 1 by position: -1 gives a hidden
        // column with empty names, 0 gives the "all warehouses" column, and any other ID is looked
        // up in the query result. FirstOrDefault on the tuple list yields Id 0 when nothing
        // matches, which the pattern { Id: > 0 } rejects, so an unknown ID such as 42 becomes a
        // visible column named "Mag 42".
        return cfg.Magazyny.Select((id, i) => id switch
        {
            -1 => new MagazynKolumna(i + 1, id, false, "", ""),
            0 => new MagazynKolumna(i + 1, id, true, "Wszystkie", "Wszystkie magazyny"),
            _ => nazwy.FirstOrDefault(n => n.Id == id) is { Id: > 0 } d
                ? new MagazynKolumna(i + 1, id, true, d.Nazwa, d.Opis)
                : new MagazynKolumna(i + 1, id, true, $"Mag {id}", $"Magazyn o ID {id} nie istnieje w XL")
        }).ToList();
    }

    public async Task<IReadOnlyList<PozycjaZlecenia>> ListaAsync(
        DateOnly od, DateOnly doDnia,
        string? numer, string? kontrahent, string? wyrob,
        CancellationToken ct)
    {
        await using var con = await OtworzAsync(ct);
        return await CzytajAsync(con, "01_lista_zlecen.sql", p =>
        {
            // Both dates are sent as midnight of the chosen day with type Date; @PzeId is null
            // here, while SzczegolyAsync runs the same query with null dates and a set @PzeId, so
            // both calls must add the same parameter names.
            p.Add("@DataOd", System.Data.SqlDbType.Date).Value = od.ToDateTime(TimeOnly.MinValue);
            p.Add("@DataDo", System.Data.SqlDbType.Date).Value = doDnia.ToDateTime(TimeOnly.MinValue);
            p.Add("@PzeId", System.Data.SqlDbType.Int).Value = DBNull.Value;
            DodajFiltry(p, numer, kontrahent, wyrob);
            DodajMagazyny(p);
        }, MapujPozycje, ct);
    }

    /// <summary>Szczegóły jednej pozycji: jej dane, surowce JW i kontekst (podrzędne, dostawcy) całego zlecenia.</summary>
    public async Task<SzczegolyPozycji?> SzczegolyAsync(int pzeId, CancellationToken ct)
    {
        await using var con = await OtworzAsync(ct);

        var pozycje = await CzytajAsync(con, "01_lista_zlecen.sql", p =>
        {
            p.Add("@DataOd", System.Data.SqlDbType.Date).Value = DBNull.Value;
            p.Add("@DataDo", System.Data.SqlDbType.Date).Value = DBNull.Value;
            p.Add("@PzeId", System.Data.SqlDbType.Int).Value = pzeId;
            // The filters are still added, as DBNull, because the shared query text references
            // them.
            DodajFiltry(p, null, null, null);
            DodajMagazyny(p);
        }, MapujPozycje, ct);

        // When the position is not found, null is returned before the three dependent queries run.
        if (pozycje.FirstOrDefault() is not { } naglowek) return null;

        // The four queries reuse one connection in sequence; CzytajAsync disposes each reader
        // before returning, which is required because a connection without MARS allows only one
        // open reader.
        var surowce = await CzytajAsync(con, "02_surowce_pozycji.sql", p =>
        {
            p.Add("@PzeId", System.Data.SqlDbType.Int).Value = pzeId;
            DodajMagazyny(p);
        }, r => new Surowiec(
            Calk(r, "CzynnoscId"), Tekst(r, "CzynnoscNazwa"),
            Calk(r, "TwrId"), Tekst(r, "surowiecKod") ?? "", Tekst(r, "surowiecNazwa") ?? "", Tekst(r, "jm") ?? "", Calk(r, "twrTyp"),
            Liczba(r, "IlZarezerwowana") ?? 0, Liczba(r, "IlRozchodowana") ?? 0,
            Liczba(r, "IlDoPobrania") ?? 0, Liczba(r, "IlDoPobraniaPozycja") ?? 0,
            Liczba(r, "StanMag1"), Liczba(r, "StanMag2"), Liczba(r, "StanMag3"), Liczba(r, "StanRazem") ?? 0,
            Liczba(r, "IlWDrodze") ?? 0, r.GetString("statusSurowca")), ct);

        var podrzedne = await CzytajAsync(con, "03_zlecenia_podrzedne.sql", p =>
        {
            p.Add("@PzeId", System.Data.SqlDbType.Int).Value = pzeId;
            DodajMagazyny(p);
        }, r => new ZleceniePodrzedne(
            Calk(r, "surowiecTwrId"), CalkNull(r, "idPozycji"), Tekst(r, "numerZP"),
            Liczba(r, "iloscPlanowana"), Tekst(r, "jm") ?? "", r.GetString("statusMaterialowy")), ct);

        // This query gets only @PzeId and no warehouse parameters.
        var zamowienia = await CzytajAsync(con, "04_zamowienia_dostawcow.sql", p =>
        {
            p.Add("@PzeId", System.Data.SqlDbType.Int).Value = pzeId;
        }, r => new ZamowienieDostawcy(
            Calk(r, "surowiecTwrId"), Calk(r, "idZamowienia"), Calk(r, "lp"),
            Tekst(r, "numerZZ") ?? "-", Tekst(r, "dostawca") ?? "", Tekst(r, "miasto"),
            Data(r, "dataWystawienia"), Data(r, "dataRealizacji"), Calk(r, "poTerminie") == 1,
            Tekst(r, "stan"), Tekst(r, "numerUDostawcy"),
            Liczba(r, "iloscZamowiona") ?? 0, Tekst(r, "jm") ?? "", Liczba(r, "iloscNiezrealizowana") ?? 0), ct);

        return new SzczegolyPozycji(naglowek, surowce, podrzedne, zamowienia);
    }

    /// <summary>Karta towaru i jego zasoby we wszystkich magazynach.</summary>
    public async Task<SzczegolyTowaru?> TowarAsync(int twrId, CancellationToken ct)
    {
        await using var con = await OtworzAsync(ct);
        // Empty-after-trim texts such as the extra name and EAN become null, and integer flags
        // become booleans by comparing with 0.
        var karty = await CzytajAsync(con, "06_karta_towaru.sql", p =>
            p.Add("@TwrId", System.Data.SqlDbType.Int).Value = twrId,
        r => new KartaTowaru(
            Calk(r, "twrId"), Tekst(r, "kod") ?? "", Tekst(r, "nazwa") ?? "", Tekst(r, "nazwaDodatkowa") is { Length: > 0 } nd ? nd : null, Tekst(r, "jm") ?? "",
            Calk(r, "typ"), Tekst(r, "ean") is { Length: > 0 } e ? e : null, Liczba(r, "wagaNetto") ?? 0, Liczba(r, "wagaBrutto") ?? 0,
            Calk(r, "czasDostawy"), Calk(r, "rozliczMag"), Calk(r, "pobierzWgCech"),
            Calk(r, "partiaDostawa") != 0, Calk(r, "archiwalny") != 0,
            Tekst(r, "grupa"), Tekst(r, "magazynDomyslny"), Tekst(r, "magazynDomyslnyNazwa")), ct);
        if (karty.FirstOrDefault() is not { } karta) return null;

        // Zasoby are fetched only when the item card exists.
        var zasoby = await CzytajAsync(con, "07_zasoby_towaru.sql", p =>
            p.Add("@TwrId", System.Data.SqlDbType.Int).Value = twrId,
        r => new ZasobTowaru(
            Calk(r, "magId"), Tekst(r, "magKod") ?? "", Tekst(r, "magNazwa") ?? "",
            Calk(r, "dstId"), Tekst(r, "dokument"), Data(r, "dataDostawy"),
            Tekst(r, "cecha") is { Length: > 0 } c ? c : null, Tekst(r, "ean") is { Length: > 0 } ce ? ce : null,
            Tekst(r, "dostawcaAkronim"), Tekst(r, "dostawcaNazwa"),
            Liczba(r, "ilosc") ?? 0, Liczba(r, "iloscSprzedaz") ?? 0, Liczba(r, "iloscMagazyn") ?? 0), ct);
        return new SzczegolyTowaru(karta, zasoby);
    }

    public async Task<WynikWyszukiwania> SzukajTowaruAsync(string szukaj, int limit, CancellationToken ct)
    {
        await using var con = await OtworzAsync(ct);
        var trafienia = await CzytajAsync(con, "11_wyszukiwanie_towaru.sql", p =>
        {
            // The raw text goes as @Szukaj while @Wzorzec carries the LIKE-escaped form; for blank
            // input @Wzorzec is DBNull but @Szukaj still holds the original string.
            p.Add("@Szukaj", System.Data.SqlDbType.NVarChar, 200).Value = szukaj;
            p.Add("@Wzorzec", System.Data.SqlDbType.NVarChar, 600).Value = Filtr(szukaj);
            // One extra row is requested to detect overflow: with limit 50 the query may return 51
            // rows, and then only the first 50 are kept and the flag is true.
            p.Add("@Limit", System.Data.SqlDbType.Int).Value = limit + 1;
            DodajMagazyny(p);
        }, r => new ZnalezionyTowar(
            Calk(r, "twrId"), Tekst(r, "kod") ?? "", Tekst(r, "nazwa") ?? "", Tekst(r, "jm") ?? "",
            Calk(r, "typ"), Tekst(r, "ean") is { Length: > 0 } e ? e : null,
            Calk(r, "archiwalny") != 0, Calk(r, "trafienie"), Liczba(r, "stan") ?? 0), ct);
        return trafienia.Count > limit
            ? new WynikWyszukiwania(trafienia.Slice(0, limit), true)
            : new WynikWyszukiwania(trafienia, false);
    }

    public async Task<DaneBrakow> BrakiAsync(CancellationToken ct)
    {
        await using var con = await OtworzAsync(ct);
        var braki = await CzytajAsync(con, "08_braki_zapotrzebowanie.sql",
            p => DodajMagazyny(p),
            r => new BrakZapotrzebowanie(
                Calk(r, "idPozycji"), Calk(r, "idZlecenia"), Tekst(r, "numerZP") ?? "", Calk(r, "stanZP"),
                Tekst(r, "wyrobKod") ?? "", Tekst(r, "wyrobNazwa") ?? "", Calk(r, "czynnoscId"), Tekst(r, "czynnosc"),
                Data(r, "termin"), Liczba(r, "ilosc") ?? 0,
                Calk(r, "twrId"), Tekst(r, "kod") ?? "", Tekst(r, "nazwa") ?? "", Tekst(r, "jm") ?? "", Calk(r, "twrTyp"),
                Liczba(r, "stanMag1"), Liczba(r, "stanMag2"), Liczba(r, "stanMag3"), Liczba(r, "stanRazem") ?? 0,
                Tekst(r, "numerZS"), Tekst(r, "klient"), Tekst(r, "klientNazwa"), Data(r, "terminZS")), ct);
        // This query and the next take no parameters, hence the empty action.
        var zamowienia = await CzytajAsync(con, "09_braki_zamowienia.sql",
            _ => { },
            r => new BrakZamowienieWiersz(
                Calk(r, "twrId"), Calk(r, "idZamowienia"), Calk(r, "lp"),
                Tekst(r, "numerZZ") ?? "-", Tekst(r, "dostawca"), Tekst(r, "dostawcaNazwa"),
                Data(r, "dataRealizacji"), Liczba(r, "iloscNiezrealizowana") ?? 0), ct);
        var podrzedne = await CzytajAsync(con, "10_braki_zlecenia_podrzedne.sql",
            _ => { },
            r => new BrakZleceniePodrzedne(
                Calk(r, "twrId"), Calk(r, "idPozycji"), Tekst(r, "numerZP") ?? "",
                Liczba(r, "iloscPlanowana") ?? 0, Calk(r, "stanZP")), ct);
        return new DaneBrakow(braki, zamowienia, podrzedne);
    }

    /// <summary>
    /// Shared by ListaAsync and SzczegolyAsync so both yield the same shape; statusMaterialowy is
    /// read directly, so unlike Tekst it is neither trimmed nor mapped from DBNull to null.
    /// </summary>
    private static PozycjaZlecenia MapujPozycje(SqlDataReader r) => new(
            Calk(r, "idZlecenia"), Calk(r, "idPozycji"), Tekst(r, "numerZP") ?? "",
            Data(r, "dataWystawienia"), Tekst(r, "numerZS"), Tekst(r, "klientNazwa"),
            Calk(r, "wyrobTwrId"), Tekst(r, "wyrobKod") ?? "", Tekst(r, "wyrobNazwa") ?? "",
            Liczba(r, "iloscPlanowana") ?? 0, Tekst(r, "jm") ?? "",
            Calk(r, "liczbaSurowcow"), Calk(r, "liczbaBrakow"), Calk(r, "liczbaOczekujacych"),
            r.GetString("statusMaterialowy"));

    /// <summary>
    /// Needs at least three configured warehouse IDs, otherwise indexing throws; any further
    /// entries are ignored here although MagazynyAsync maps all of them. Special values such as -1
    /// and 0 are sent unchanged.
    /// </summary>
    private void DodajMagazyny(SqlParameterCollection p)
    {
        p.Add("@Mag1", System.Data.SqlDbType.Int).Value = cfg.Magazyny[0];
        p.Add("@Mag2", System.Data.SqlDbType.Int).Value = cfg.Magazyny[1];
        p.Add("@Mag3", System.Data.SqlDbType.Int).Value = cfg.Magazyny[2];
    }

    private static void DodajFiltry(SqlParameterCollection p, string? numer, string? kontrahent, string? wyrob)
    {
        // All three filter parameters are always added, so an absent filter reaches the query as
        // DBNull rather than being omitted.
        p.Add("@FiltrNumer", System.Data.SqlDbType.NVarChar, 600).Value = Filtr(numer);
        p.Add("@FiltrKontrahent", System.Data.SqlDbType.NVarChar, 600).Value = Filtr(kontrahent);
        p.Add("@FiltrWyrob", System.Data.SqlDbType.NVarChar, 600).Value = Filtr(wyrob);
    }

    /// <summary>Pusty filtr to <c>DBNull</c>; znaki specjalne LIKE są ujmowane w nawiasy kwadratowe.</summary>
    private static object Filtr(string? s)
    {
        // Whitespace-only input counts as empty as well.
        if (string.IsNullOrWhiteSpace(s)) return DBNull.Value;
        var t = s.Trim();
        if (t.Length > 200) t = t[..200];
        // "[" must be escaped first. Otherwise the brackets added for "%" and "_" would be escaped
        // again. Example: "5%_[" becomes "5[%][_][[]". Trimming and the 200-character cut happen
        // before escaping, so the escaped text can be up to 600 long, the size of the parameters.
        return t.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
    }

    /// <summary>
    /// The caller owns the opened connection and disposes it with await using.
    /// </summary>
    private async Task<SqlConnection> OtworzAsync(CancellationToken ct)
    {
        var con = new SqlConnection(cfg.ConnectionString);
        await con.OpenAsync(ct);
        return con;
    }

    /// <summary>
    /// Builds the command, lets the caller add parameters, then reads every row eagerly into a list
    /// by calling mapuj once per row while the reader sits on that row; an empty result gives an
    /// empty list.
    /// </summary>
    private async Task<List<T>> CzytajAsync<T>(
        SqlConnection con, string plik, Action<SqlParameterCollection> parametry,
        Func<SqlDataReader, T> mapuj, CancellationToken ct)
    {
        // The timeout comes from configuration for every query.
        await using var cmd = new SqlCommand(Zapytanie(plik), con) { CommandTimeout = cfg.CommandTimeoutSeconds };
        parametry(cmd.Parameters);
        await using var r = await cmd.ExecuteReaderAsync(ct);
        var wynik = new List<T>();
        while (await r.ReadAsync(ct)) wynik.Add(mapuj(r));
        return wynik;
    }

    /// <summary>Treść zapytania za znacznikiem <c>/*@@ZAPYTANIE@@*/</c>.</summary>
    private static string Zapytanie(string plik) => Zapytania.GetOrAdd(plik, p =>
    {
        // The resource name is "Sql." plus the file name, for example "Sql.05_magazyny.sql".
        using var s = typeof(Repozytorium).Assembly.GetManifestResourceStream("Sql." + p)
            ?? throw new InvalidOperationException($"Brak zasobu SQL {p}.");
        using var r = new StreamReader(s);
        var caly = r.ReadToEnd();
        // Only the first occurrence of the marker counts; everything before it is dropped and
        // everything after it, including the following line break, becomes the query.
        var i = caly.IndexOf(Znacznik, StringComparison.Ordinal);
        return i < 0
            ? throw new InvalidOperationException($"Plik {p} nie ma znacznika {Znacznik}.")
            : caly[(i + Znacznik.Length)..];
    });

    private static string? Tekst(SqlDataReader r, string kol)
    {
        // GetOrdinal throws when the query has no column of that name, so renaming a column in the
        // SQL breaks the mapping at runtime.
        var i = r.GetOrdinal(kol);
        // Trims the value, so a column of spaces yields an empty string, not null.
        return r.IsDBNull(i) ? null : r.GetString(i).Trim();
    }

    /// <summary>
    /// DBNull becomes 0, so callers cannot tell a missing value from a real zero; CalkNull keeps
    /// that distinction.
    /// </summary>
    private static int Calk(SqlDataReader r, string kol) => CalkNull(r, kol) ?? 0;

    private static int? CalkNull(SqlDataReader r, string kol)
    {
        var i = r.GetOrdinal(kol);
        // Convert.ToInt32 accepts any numeric column type, such as tinyint or bigint, as long as
        // the value fits in an int.
        return r.IsDBNull(i) ? null : Convert.ToInt32(r.GetValue(i));
    }

    private static decimal? Liczba(SqlDataReader r, string kol)
    {
        var i = r.GetOrdinal(kol);
        // Convert.ToDecimal lets the query return decimal, float or integer columns alike.
        return r.IsDBNull(i) ? null : Convert.ToDecimal(r.GetValue(i));
    }

    private static DateTime? Data(SqlDataReader r, string kol)
    {
        var i = r.GetOrdinal(kol);
        // Convert.ToDateTime accepts date and datetime columns; DBNull stays null.
        return r.IsDBNull(i) ? null : Convert.ToDateTime(r.GetValue(i));
    }
}
