using System;

namespace MesZarzadzanie
{
    // Widok: podsumowanie braków per pozycja zlecenia + info o stanie ZP i jego czasie
    public sealed record BrakPozycja(
        int       IdPozycji,
        string    NumerZP,
        int       StanZP,
        string    WyrobKod,
        string    WyrobNazwa,
        string    Czynnosc,
        DateTime? Termin,
        decimal   Ilosc,
        decimal   ZeStanu,
        decimal   ZzNaCzas,
        decimal   ZzZaPozno,
        decimal   Brak,
        string    Kategoria,
        string?   NumerZS,
        string?   Klient,
        string?   KlientNazwa,
        DateTime? TerminZS
    );

    // Widok: zamówienia zewnętrzne obsługujące dany materiał
    public sealed record BrakZamowienie(
        int       IdZamowienia,
        int       Lp,
        string    NumerZZ,
        string?   Dostawca,
        string?   DostawcaNazwa,
        DateTime? DataRealizacji,
        decimal   Ilosc,
        bool      PoTerminie,
        bool      ZaPozno
    );
}
