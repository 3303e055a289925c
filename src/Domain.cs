/*
 * Builds a shortage report for materials from the raw requirement, purchase order and sub-order
 * data. Requirements due before an optional cutoff are only counted and left out. The rest are
 * grouped by material, and each group is handled by Surowiec. Surowiec gives each requirement
 * line, earliest due date first, warehouse stock first, then deliveries that arrive in time, then
 * any delivery quantity still left, marked late. Whatever is still uncovered is the shortage,
 * which decides each line's category and the material's status.
 */
namespace MesZarzadzanie;

public static class Braki
{
    // Typ towaru (Twr_Typ), dla którego uwzględniane są dostawy (ZZ).
    const int TypTowar = 1;

    // Rdzeń: z surowego odczytu buduje raport.
    // "Wszystkie" = bez filtra dat; inaczej miesiące wstecz.
    public static RaportBrakow Oblicz(
        DaneBrakow dane, DateTime dzis, int miesiaceWstecz, bool wszystkie, int dniOstrzezenia)
    {
        // Drops the time of day so that every later date comparison works on whole days.
        dzis = dzis.Date;
        // With no filter or a non-positive month count there is no cutoff. For example, 3 months
        // back puts the cutoff three months before today.
        DateTime? granica = wszystkie || miesiaceWstecz <= 0
            ? null
            : dzis.AddMonths(-miesiaceWstecz);
        // A requirement with no due date counts as due today, so it always stays above a cutoff in
        // the past.
        bool IsBeforeCutoff(BrakZapotrzebowanie z) =>
            granica is { } g && z.Termin.GetValueOrDefault(dzis) < g;

        // Skipped lines only feed the two counts in the report and take no part in allocation.
        var pominiete = dane.Zapotrzebowanie.Where(IsBeforeCutoff).ToList();
        // A lookup returns an empty sequence for a missing key, so a material with no orders or
        // sub-orders gets empty lists.
        var zamowieniaPoSurowcu = dane.Zamowienia.ToLookup(z => z.TwrId);
        var zzPoWyrobie = dane.ZleceniaPodrzedne.ToLookup(z => z.TwrId);

        // Every group has at least one line, which Surowiec needs when it reads wiersze[0].
        var surowce = dane.Zapotrzebowanie
            .Where(z => !IsBeforeCutoff(z))
            .GroupBy(z => z.TwrId)
            .Select(g => Surowiec(
                g.ToList(),
                zamowieniaPoSurowcu[g.Key].ToList(),
                zzPoWyrobie[g.Key].ToList(),
                dzis))
            .ToList();

        return new RaportBrakow(
            DateOnly.FromDateTime(dzis),
            miesiaceWstecz,
            wszystkie,
            dniOstrzezenia,
            PominietePozycje: pominiete.Count,
            PominieteZlecenia: pominiete
                .Select(z => z.IdZlecenia)
                .Distinct()
                .Count(),
            Surowce: surowce);
    }

    // Pozycja zapotrzebowania + ilości przydzielone ze stanu i dostaw.
    sealed class Pozycja
    {
        /// <summary>
        /// Reszta starts at the full quantity and shrinks with each allocation, so what is left at
        /// the end is the shortage.
        /// </summary>
        public Pozycja(BrakZapotrzebowanie w, DateTime termin)
        {
            Requirement = w;
            Termin = termin;
            Reszta = w.Ilosc;
        }

        public BrakZapotrzebowanie Requirement { get; }
        public DateTime Termin { get; }
        public decimal ZeStanu, ZzNaCzas, ZzZaPozno;
        public decimal Reszta;
    }

    // Wiersz zamówienia (ZZ) z ilością pozostałą do rozdziału.
    sealed class Dostawa
    {
        /// <summary>
        /// An undated or overdue delivery counts as available today. PoTerminie is true only for a
        /// date before today, so an undated line is never marked overdue.
        /// </summary>
        public Dostawa(BrakZamowienieWiersz w, DateTime dzis)
        {
            OrderLine = w;
            Efektywna = w.DataRealizacji is { } d && d.Date > dzis
                ? d.Date : dzis;
            PoTerminie = w.DataRealizacji is { } r && r.Date < dzis;
            Zostalo = w.Ilosc;
        }

        public BrakZamowienieWiersz OrderLine { get; }
        public DateTime Efektywna { get; }
        public bool PoTerminie { get; }
        public decimal Zostalo;
        public bool ZaPozno;
    }

    // Rozdział jednego surowca: pozycje w kolejności terminu dostają
    // najpierw stan magazynu, potem dostawy (ZZ) na czas, a na końcu
    // dostawy spóźnione. Co zostanie, to brak.
    static BrakSurowca Surowiec(
        List<BrakZapotrzebowanie> wiersze,
        List<BrakZamowienieWiersz> zz,
        List<BrakZleceniePodrzedne> podrzedne,
        DateTime dzis)
    {
        // Stock, type and the material's own fields are read from the first line of the group.
        var w0 = wiersze[0];
        // The id tie-breakers make the allocation order fixed when lines share a due date.
        var pozycje = wiersze
            .Select(w => new Pozycja(w, w.Termin ?? dzis))
            .OrderBy(p => p.Termin)
            .ThenBy(p => p.Requirement.IdPozycji)
            .ThenBy(p => p.Requirement.CzynnoscId)
            .ToList();
        // Only the goods type gets deliveries. Any other type is covered by stock alone and
        // reports zero in transit.
        var dostawy = w0.TwrTyp == TypTowar
            ? zz.Select(z => new Dostawa(z, dzis))
                .OrderBy(d => d.Efektywna)
                .ThenBy(d => d.OrderLine.IdZamowienia)
                .ThenBy(d => d.OrderLine.Lp)
                .ToList()
            : [];

        // Negative stock is treated as none rather than as extra demand.
        decimal stan = Math.Max(0m, w0.StanRazem);
        foreach (var p in pozycje)
        {
            // Stock goes greedily to the earliest lines. For example, with stock 10 and needs 6
            // and 8, the second line gets only 4 from stock.
            decimal pStan = Math.Min(stan, p.Reszta);
            p.ZeStanu = pStan;
            p.Reszta -= pStan;
            stan -= pStan;

            foreach (var d in dostawy)
            {
                if (p.Reszta <= 0) break;
                // A delivery counts as on time for a line only if its effective date is not after
                // the line's due date.
                if (d.Zostalo <= 0 || d.Efektywna > p.Termin) continue;
                decimal przydzial = Math.Min(d.Zostalo, p.Reszta);
                p.ZzNaCzas += przydzial;
                p.Reszta -= przydzial;
                d.Zostalo -= przydzial;
            }
        }

        // This pass runs after every on-time allocation is done, so late coverage never takes
        // quantity from an on-time match. Any delivery quantity left over fills the remaining need
        // regardless of date.
        foreach (var p in pozycje)
            foreach (var d in dostawy)
            {
                if (p.Reszta <= 0) break;
                if (d.Zostalo <= 0) continue;
                decimal przydzial = Math.Min(d.Zostalo, p.Reszta);
                p.ZzZaPozno += przydzial;
                p.Reszta -= przydzial;
                d.Zostalo -= przydzial;
                d.ZaPozno = true;
            }

        // Category order is shortage, then late, then delivery, then stock. A line with zero
        // quantity ends up as STAN.
        var wyniki = pozycje.Select(p => new BrakPozycja(
            IdPozycji: p.Requirement.IdPozycji,
            NumerZP: p.Requirement.NumerZP,
            StanZP: p.Requirement.StanZP,
            WyrobKod: p.Requirement.WyrobKod,
            WyrobNazwa: p.Requirement.WyrobNazwa,
            p.Requirement.Czynnosc,
            Termin: p.Requirement.Termin,
            Ilosc: p.Requirement.Ilosc,
            ZeStanu: p.ZeStanu,
            ZzNaCzas: p.ZzNaCzas,
            ZzZaPozno: p.ZzZaPozno,
            Brak: p.Reszta,
            Kategoria: p.Reszta > 0 ? "BRAK"
                : p.ZzZaPozno > 0 ? "ZA_POZNO"
                : p.ZzNaCzas > 0 ? "ZZ" : "STAN",
            NumerZS: p.Requirement.NumerZS,
            Klient: p.Requirement.Klient,
            KlientNazwa: p.Requirement.KlientNazwa,
            TerminZS: p.Requirement.TerminZS))
            .ToList();

        decimal brak = wyniki.Sum(p => p.Brak);
        decimal poTerminie = wyniki.Sum(p => p.ZzZaPozno);
        string status = brak > 0 ? "BRAK"
            : poTerminie > 0 ? "ZA_POZNO"
            : wyniki.Any(p => p.ZzNaCzas > 0) ? "OCZEKUJE_NA_DOSTAWE" : "OK";
        // Shortage starts from the first line in due-date order that is short or covered late. An
        // undated line shows today here.
        var pierwsza = pozycje.FirstOrDefault(
            p => p.Reszta > 0 || p.ZzZaPozno > 0);

        // The in-transit figure is the full ordered quantity of the deliveries considered, not
        // what stayed unallocated.
        return new BrakSurowca(
            TwrId: w0.TwrId,
            Kod: w0.Kod,
            Nazwa: w0.Nazwa,
            Jm: w0.Jm,
            Typ: w0.TwrTyp,
            Stan: w0.StanRazem,
            StanMag1: w0.StanMag1,
            StanMag2: w0.StanMag2,
            StanMag3: w0.StanMag3,
            WDrodze: dostawy.Sum(d => d.OrderLine.Ilosc),
            Potrzeba: wyniki.Sum(p => p.Ilosc),
            Brak: brak,
            ZaPozno: poTerminie,
            Status: status,
            BrakujeOd: pierwsza?.Termin,
            wyniki.Select(p => p.IdPozycji).Distinct().Count(),
            Pozycje: wyniki,
            Zamowienia: dostawy.Select(d => new BrakZamowienie(
                IdZamowienia: d.OrderLine.IdZamowienia,
                Lp: d.OrderLine.Lp,
                NumerZZ: d.OrderLine.NumerZZ,
                Dostawca: d.OrderLine.Dostawca,
                DostawcaNazwa: d.OrderLine.DostawcaNazwa,
                DataRealizacji: d.OrderLine.DataRealizacji,
                Ilosc: d.OrderLine.Ilosc,
                PoTerminie: d.PoTerminie,
                ZaPozno: d.ZaPozno))
                .ToList(),
            ZleceniaPodrzedne: podrzedne);
    }

}
/// <summary>
/// One warehouse column of the view, with its position, id, visibility flag and optional code and
/// name.
/// </summary>
public sealed record MagazynKolumna(
    int Slot,
    int Id,
    bool Widoczny,
    string? Kod,
    string? Nazwa);

/// <summary>
/// View settings: default day count, row highlighting setting, warehouse columns, a version string
/// and an optional shop URL.
/// </summary>
public sealed record KonfiguracjaWidoku(
    int DomyslneDni,
    string WyroznienieWierszy,
    IReadOnlyList<MagazynKolumna> Magazyny,
    string Wersja,
    string? SklepUrl);
