-- Aktywne zlecenia podrzędne (ZP) wytwarzające surowce typu produkt (Twr_Typ 2) całego zlecenia pozycji,
-- ze statusem materiałowym jak w 01; surowiec bez zlecenia ma wiersz z polami zlecenia NULL.
DECLARE @PzeId int = 11, @Mag1 int = 1, @Mag2 int = 2, @Mag3 int = 3;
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
    SELECT z.PzeId,
        SUM(CASE WHEN z.DoPobrania > 0 AND COALESCE(s.Razem, 0) + COALESCE(w.Ilosc, 0) < p.Ilosc THEN 1 ELSE 0 END) AS Braki,
        SUM(CASE WHEN z.DoPobrania > 0 AND COALESCE(s.Razem, 0) < p.Ilosc THEN 1 ELSE 0 END) AS Oczekujace
    FROM zasoby z JOIN potrzeba p ON p.ZlcId = z.ZlcId AND p.TwrId = z.TwrId
    LEFT JOIN stan s ON s.TwrId = z.TwrId LEFT JOIN wdrodze w ON w.TwrId = z.TwrId
    GROUP BY z.PzeId),
podrzedne AS (
    SELECT PZE_Id, PZE_TwrNumer, PZE_Ilosc, PZL_Numer FROM CDN.ProdZlecElem
    JOIN CDN.ProdZlecenia ON PZL_Id = PZE_PZLId WHERE PZL_Stan IN (1, 2))
SELECT Twr_GIDNumer AS surowiecTwrId, PZE_Id AS idPozycji, PZL_Numer AS numerZP, PZE_Ilosc AS iloscPlanowana, Twr_Jm AS jm,
    CASE WHEN PZE_Id IS NULL THEN 'BRAK_ZLECENIA' WHEN l.Braki > 0 THEN 'BRAK'
        WHEN l.Oczekujace > 0 THEN 'OCZEKUJE_NA_DOSTAWE' ELSE 'OK' END AS statusMaterialowy
FROM CDN.TwrKarty
LEFT JOIN podrzedne ON PZE_TwrNumer = Twr_GIDNumer
LEFT JOIN liczby l ON l.PzeId = PZE_Id
WHERE Twr_Typ = 2 AND Twr_GIDNumer IN (SELECT TwrId FROM zasoby
    WHERE ZlcId = (SELECT PZE_PZLId FROM CDN.ProdZlecElem WHERE PZE_Id = @PzeId))
ORDER BY Twr_Kod, PZL_Numer
