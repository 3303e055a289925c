-- Pozostałe do pobrania zapotrzebowanie aktywnych pozycji ZP wg czynności i surowca, ze stanem i ZS.
DECLARE @Mag1 int = 1, @Mag2 int = 2, @Mag3 int = 3;
/*@@ZAPYTANIE@@*/
WITH stan AS (
    SELECT TwZ_TwrNumer AS TwrId,
        SUM(CASE WHEN @Mag1 = 0 OR TwZ_MagNumer = @Mag1 THEN TwZ_Ilosc ELSE 0 END) AS Mag1,
        SUM(CASE WHEN @Mag2 = 0 OR TwZ_MagNumer = @Mag2 THEN TwZ_Ilosc ELSE 0 END) AS Mag2,
        SUM(CASE WHEN @Mag3 = 0 OR TwZ_MagNumer = @Mag3 THEN TwZ_Ilosc ELSE 0 END) AS Mag3,
        SUM(CASE WHEN 0 IN (@Mag1, @Mag2, @Mag3) OR TwZ_MagNumer IN (@Mag1, @Mag2, @Mag3) THEN TwZ_Ilosc ELSE 0 END) AS Razem
    FROM CDN.TwrZasoby GROUP BY TwZ_TwrNumer)
SELECT PZE_Id AS idPozycji, PZL_Id AS idZlecenia, PZL_Numer AS numerZP, PZL_Stan AS stanZP, w.Twr_Kod AS wyrobKod,
    w.Twr_Nazwa AS wyrobNazwa, PCZ_Id AS czynnoscId, PCZ_Nazwa AS czynnosc, DATEADD(DAY, PCZ_Termin, '18001228') AS termin,
    PZA_Ilosc - PZA_IlRozchodowana AS ilosc, t.Twr_GIDNumer AS twrId, t.Twr_Kod AS kod, t.Twr_Nazwa AS nazwa, t.Twr_Jm AS jm,
    t.Twr_Typ AS twrTyp,
    CASE WHEN @Mag1 = -1 THEN NULL ELSE COALESCE(s.Mag1, 0) END AS stanMag1,
    CASE WHEN @Mag2 = -1 THEN NULL ELSE COALESCE(s.Mag2, 0) END AS stanMag2,
    CASE WHEN @Mag3 = -1 THEN NULL ELSE COALESCE(s.Mag3, 0) END AS stanMag3,
    COALESCE(s.Razem, 0) AS stanRazem, ZaN_Dokument AS numerZS, Knt_Akronim AS klient, Knt_Nazwa1 AS klientNazwa,
    DATEADD(DAY, ZaN_DataRealizacji, '18001228') AS terminZS
FROM CDN.ProdZasoby
JOIN CDN.ProdCzynnosci ON PCZ_Id = PZA_PCZId
JOIN CDN.ProdZlecElem ON PZE_Id = PCZ_PZEId
JOIN CDN.ProdZlecenia ON PZL_Id = PZE_PZLId
JOIN CDN.TwrKarty w ON w.Twr_GIDNumer = PZE_TwrNumer
JOIN CDN.TwrKarty t ON t.Twr_GIDNumer = PZA_TwrNumer
LEFT JOIN stan s ON s.TwrId = PZA_TwrNumer
LEFT JOIN CDN.ZamNag ON ZaN_GIDNumer = PZL_ZamNumer
LEFT JOIN CDN.KntKarty ON Knt_GIDNumer = ZaN_KntNumer
WHERE PZL_Stan IN (1, 2) AND PZA_Ilosc > PZA_IlRozchodowana
