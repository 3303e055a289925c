-- Towary wg kodu, nazwy lub EAN: trafienie 1 = dokładny kod lub EAN, 2 = początek kodu, 3 = gdziekolwiek;
-- stan w skonfigurowanych magazynach; najwyżej @Limit wierszy.
DECLARE @Szukaj nvarchar(200) = N'sruba', @Wzorzec nvarchar(600) = N'sruba', @Limit int = 31,
    @Mag1 int = 1, @Mag2 int = 2, @Mag3 int = 3;
/*@@ZAPYTANIE@@*/
WITH stan AS (
    SELECT TwZ_TwrNumer AS TwrId, SUM(TwZ_Ilosc) AS Razem FROM CDN.TwrZasoby
    WHERE 0 IN (@Mag1, @Mag2, @Mag3) OR TwZ_MagNumer IN (@Mag1, @Mag2, @Mag3) GROUP BY TwZ_TwrNumer),
trafienia AS (
    SELECT Twr_GIDNumer, Twr_Kod, Twr_Nazwa, Twr_Jm, Twr_Typ, Twr_Ean, Twr_Archiwalny,
        CASE WHEN Twr_Kod = @Szukaj OR Twr_Ean = @Szukaj THEN 1
            WHEN Twr_Kod LIKE CONCAT(@Wzorzec, '%') THEN 2 ELSE 3 END AS Trafienie
    FROM CDN.TwrKarty
    WHERE Twr_Kod LIKE CONCAT('%', @Wzorzec, '%') OR Twr_Nazwa LIKE CONCAT('%', @Wzorzec, '%')
        OR Twr_Ean LIKE CONCAT('%', @Wzorzec, '%')),
numerowane AS (
    SELECT t.*, ROW_NUMBER() OVER (ORDER BY Trafienie, Twr_Archiwalny, Twr_Kod) AS Nr FROM trafienia t)
SELECT Twr_GIDNumer AS twrId, Twr_Kod AS kod, Twr_Nazwa AS nazwa, Twr_Jm AS jm, Twr_Typ AS typ, Twr_Ean AS ean,
    Twr_Archiwalny AS archiwalny, Trafienie AS trafienie, COALESCE(s.Razem, 0) AS stan
FROM numerowane
LEFT JOIN stan s ON s.TwrId = Twr_GIDNumer
WHERE Nr <= @Limit
ORDER BY Nr
