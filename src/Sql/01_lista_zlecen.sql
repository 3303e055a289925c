-- Aktywne pozycje ZP (PZL_Stan 1, 2) z liczbą surowców, braków i oczekujących na dostawę.
-- Status surowca jak w 02: pokryty stanem / czeka na ZZ / brak (wobec potrzeby całego zlecenia).
DECLARE @DataOd date = NULL, @DataDo date = NULL, @PzeId int = NULL, @FiltrNumer nvarchar(600) = NULL,
    @FiltrKontrahent nvarchar(600) = NULL, @FiltrWyrob nvarchar(600) = NULL, @Mag1 int = 1, @Mag2 int = 2, @Mag3 int = 3;
/*@@ZAPYTANIE@@*/
WITH stan AS (
    SELECT TwZ_TwrNumer AS TwrId, SUM(TwZ_Ilosc) AS Razem FROM CDN.TwrZasoby
    WHERE 0 IN (@Mag1, @Mag2, @Mag3) OR TwZ_MagNumer IN (@Mag1, @Mag2, @Mag3) GROUP BY TwZ_TwrNumer),
wdrodze AS (
    SELECT ZaE_TwrNumer AS TwrId, SUM(ZaE_Ilosc - ZaE_IlZrealizowana) AS Ilosc
    FROM CDN.ZamElem JOIN CDN.ZamNag ON ZaN_GIDNumer = ZaE_GIDNumer
    WHERE ZaN_GIDTyp = 1152 AND ZaN_Stan IN (1, 2) AND ZaE_Ilosc > ZaE_IlZrealizowana GROUP BY ZaE_TwrNumer),
zasoby AS (
    SELECT PZE_Id AS PzeId, PZE_PZLId AS ZlcId, PZA_TwrNumer AS TwrId, PZA_Ilosc - PZA_IlRozchodowana AS DoPobrania
    FROM CDN.ProdZasoby JOIN CDN.ProdCzynnosci ON PCZ_Id = PZA_PCZId JOIN CDN.ProdZlecElem ON PZE_Id = PCZ_PZEId),
potrzeba AS (SELECT ZlcId, TwrId, SUM(DoPobrania) AS Ilosc FROM zasoby GROUP BY ZlcId, TwrId),
liczby AS (
    SELECT z.PzeId, COUNT(*) AS Wszystkie,
        SUM(CASE WHEN z.DoPobrania > 0 AND COALESCE(s.Razem, 0) + COALESCE(w.Ilosc, 0) < p.Ilosc THEN 1 ELSE 0 END) AS Braki,
        SUM(CASE WHEN z.DoPobrania > 0 AND COALESCE(s.Razem, 0) < p.Ilosc
            AND COALESCE(s.Razem, 0) + COALESCE(w.Ilosc, 0) >= p.Ilosc THEN 1 ELSE 0 END) AS Oczekujace
    FROM zasoby z JOIN potrzeba p ON p.ZlcId = z.ZlcId AND p.TwrId = z.TwrId
    LEFT JOIN stan s ON s.TwrId = z.TwrId LEFT JOIN wdrodze w ON w.TwrId = z.TwrId
    GROUP BY z.PzeId)
SELECT PZL_Id AS idZlecenia, PZE_Id AS idPozycji, PZL_Numer AS numerZP,
    DATEADD(DAY, PZL_DataWystawienia, '18001228') AS dataWystawienia, ZaN_Dokument AS numerZS, Knt_Nazwa1 AS klientNazwa,
    Twr_GIDNumer AS wyrobTwrId, Twr_Kod AS wyrobKod, Twr_Nazwa AS wyrobNazwa, PZE_Ilosc AS iloscPlanowana, Twr_Jm AS jm,
    COALESCE(l.Wszystkie, 0) AS liczbaSurowcow, COALESCE(l.Braki, 0) AS liczbaBrakow,
    COALESCE(l.Oczekujace, 0) AS liczbaOczekujacych,
    CASE WHEN l.Braki > 0 THEN 'BRAK' WHEN l.Oczekujace > 0 THEN 'OCZEKUJE_NA_DOSTAWE' ELSE 'OK' END AS statusMaterialowy
FROM CDN.ProdZlecElem
JOIN CDN.ProdZlecenia ON PZL_Id = PZE_PZLId
JOIN CDN.TwrKarty ON Twr_GIDNumer = PZE_TwrNumer
LEFT JOIN CDN.ZamNag ON ZaN_GIDNumer = PZL_ZamNumer
LEFT JOIN CDN.KntKarty ON Knt_GIDNumer = ZaN_KntNumer
LEFT JOIN liczby l ON l.PzeId = PZE_Id
WHERE PZL_Stan IN (1, 2)
    AND (@PzeId IS NULL OR PZE_Id = @PzeId)
    AND (@DataOd IS NULL OR PZL_DataWystawienia >= DATEDIFF(DAY, '18001228', @DataOd))
    AND (@DataDo IS NULL OR PZL_DataWystawienia <= DATEDIFF(DAY, '18001228', @DataDo))
    AND (@FiltrNumer IS NULL OR PZL_Numer LIKE CONCAT('%', @FiltrNumer, '%'))
    AND (@FiltrKontrahent IS NULL OR Knt_Akronim LIKE CONCAT('%', @FiltrKontrahent, '%')
        OR Knt_Nazwa1 LIKE CONCAT('%', @FiltrKontrahent, '%'))
    AND (@FiltrWyrob IS NULL OR Twr_Kod LIKE CONCAT('%', @FiltrWyrob, '%') OR Twr_Nazwa LIKE CONCAT('%', @FiltrWyrob, '%'))
ORDER BY PZL_DataWystawienia DESC, PZL_Numer, PZE_Id
