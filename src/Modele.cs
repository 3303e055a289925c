/*
 * Two immutable records: one matched item with its stock, and a result holding a read-only list of
 * them plus a flag.
 */
namespace MesZarzadzanie;

public sealed record ZnalezionyTowar(
    int TwrId, string? Kod, string Nazwa, string? Jm, int Typ, string? Ean, bool Archiwalny, int Trafienie,
    decimal Stan);

public sealed record WynikWyszukiwania(IReadOnlyList<ZnalezionyTowar> Towary, bool Wiecej);
