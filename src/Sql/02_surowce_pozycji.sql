-- Surowce jednej pozycji ZP wg czynności: ilości, stan w kolumnach magazynów (0 = wszystkie, -1 = NULL),
-- stan razem w skonfigurowanych magazynach, ilość w drodze (otwarte ZZ) i status spójny z 01.
DECLARE @PzeId int = 11, @Mag1 int = 1, @Mag2 int = 2, @Mag3 int = 3;
/*@@ZAPYTANIE@@*/
WITH stan AS (
    SELECT TwZ_TwrNumer AS TwrId,
        SUM(CASE WHEN @Mag1 = 0 OR TwZ_MagNumer = @Mag1 THEN TwZ_Ilosc ELSE 0 END) AS Mag1,
        SUM(CASE WHEN @Mag2 = 0 OR TwZ_MagNumer = @Mag2 THEN TwZ_Ilosc ELSE 0 END) AS Mag2,
        SUM(CASE WHEN @Mag3 = 0 OR TwZ_MagNumer = @Mag3 THEN TwZ_Ilosc ELSE 0 END) AS Mag3,
        SUM(CASE WHEN 0 IN (@Mag1, @Mag2, @Mag3) OR TwZ_MagNumer IN (@Mag1, @Mag2, @Mag3) THEN TwZ_Ilosc ELSE 0 END) AS Razem
    FROM CDN.TwrZasoby GROUP BY TwZ_TwrNumer),
wdrodze AS (
    SELECT ZaE_TwrNumer AS TwrId, SUM(ZaE_Ilosc - ZaE_IlZrealizowana) AS Ilosc
    FROM CDN.ZamElem JOIN CDN.ZamNag ON ZaN_GIDNumer = ZaE_GIDNumer
    WHERE ZaN_GIDTyp = 1152 AND ZaN_Stan IN (1, 2) AND ZaE_Ilosc > ZaE_IlZrealizowana GROUP BY ZaE_TwrNumer),
potrzeba AS (
    SELECT PZA_TwrNumer AS TwrId, SUM(PZA_Ilosc - PZA_IlRozchodowana) AS Ilosc
    FROM CDN.ProdZasoby JOIN CDN.ProdCzynnosci ON PCZ_Id = PZA_PCZId JOIN CDN.ProdZlecElem ON PZE_Id = PCZ_PZEId
    WHERE PZE_PZLId = (SELECT PZE_PZLId FROM CDN.ProdZlecElem WHERE PZE_Id = @PzeId) GROUP BY PZA_TwrNumer)
SELECT PCZ_Id AS CzynnoscId, PCZ_Nazwa AS CzynnoscNazwa, Twr_GIDNumer AS TwrId, Twr_Kod AS surowiecKod,
    Twr_Nazwa AS surowiecNazwa, Twr_Jm AS jm, Twr_Typ AS twrTyp, PZA_IlZarezerwowana AS IlZarezerwowana,
    PZA_IlRozchodowana AS IlRozchodowana, p.Ilosc AS IlDoPobrania, PZA_Ilosc - PZA_IlRozchodowana AS IlDoPobraniaPozycja,
    CASE WHEN @Mag1 = -1 THEN NULL ELSE COALESCE(s.Mag1, 0) END AS StanMag1,
    CASE WHEN @Mag2 = -1 THEN NULL ELSE COALESCE(s.Mag2, 0) END AS StanMag2,
    CASE WHEN @Mag3 = -1 THEN NULL ELSE COALESCE(s.Mag3, 0) END AS StanMag3,
    COALESCE(s.Razem, 0) AS StanRazem, COALESCE(w.Ilosc, 0) AS IlWDrodze,
    CASE WHEN PZA_Ilosc <= PZA_IlRozchodowana OR COALESCE(s.Razem, 0) >= p.Ilosc THEN 'OK'
        WHEN COALESCE(s.Razem, 0) + COALESCE(w.Ilosc, 0) >= p.Ilosc THEN 'OCZEKUJE_NA_DOSTAWE' ELSE 'BRAK' END AS statusSurowca
FROM CDN.ProdZasoby
JOIN CDN.ProdCzynnosci ON PCZ_Id = PZA_PCZId
JOIN CDN.TwrKarty ON Twr_GIDNumer = PZA_TwrNumer
JOIN potrzeba p ON p.TwrId = PZA_TwrNumer
LEFT JOIN stan s ON s.TwrId = PZA_TwrNumer
LEFT JOIN wdrodze w ON w.TwrId = PZA_TwrNumer
WHERE PCZ_PZEId = @PzeId
ORDER BY PCZ_Termin, PCZ_Id, Twr_Kod
