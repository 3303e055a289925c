using System;
using System.Collections.Generic;

namespace MesZarzadzanie;

/// <summary>
/// Kompletny raport braków.
/// </summary>
public sealed record RaportBrakow(
    DateOnly Dzis,
    int MiesiaceWstecz,
    bool Wszystkie,
    int DniOstrzezenia,
    int PominietePozycje,
    int PominieteZlecenia,
    IReadOnlyList<BrakSurowca> Surowce);
