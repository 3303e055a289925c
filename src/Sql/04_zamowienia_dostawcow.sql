-- Otwarte zamówienia u dostawców (ZZ, ZaN_GIDTyp 1152, stan 1 lub 2) na surowce całego zlecenia pozycji.
DECLARE @PzeId int = 11;
/*@@ZAPYTANIE@@*/
SELECT ZaE_TwrNumer AS surowiecTwrId, ZaN_GIDNumer AS idZamowienia, ZaE_GIDLp AS lp, ZaN_Dokument AS numerZZ,
    Knt_Akronim AS dostawca, Knt_Miasto AS miasto, DATEADD(DAY, ZaN_DataWystawienia, '18001228') AS dataWystawienia,
    DATEADD(DAY, ZaN_DataRealizacji, '18001228') AS dataRealizacji,
    CASE WHEN ZaN_DataRealizacji < DATEDIFF(DAY, '18001228', GETDATE()) THEN 1 ELSE 0 END AS poTerminie,
    CASE ZaN_Stan WHEN 1 THEN 'Potwierdzone' ELSE 'W realizacji' END AS stan, ZaN_DokumentObcy AS numerUDostawcy,
    ZaE_Ilosc AS iloscZamowiona, Twr_Jm AS jm, ZaE_Ilosc - ZaE_IlZrealizowana AS iloscNiezrealizowana
FROM CDN.ZamElem
JOIN CDN.ZamNag ON ZaN_GIDNumer = ZaE_GIDNumer
JOIN CDN.TwrKarty ON Twr_GIDNumer = ZaE_TwrNumer
LEFT JOIN CDN.KntKarty ON Knt_GIDNumer = ZaN_KntNumer
WHERE ZaN_GIDTyp = 1152 AND ZaN_Stan IN (1, 2) AND ZaE_Ilosc > ZaE_IlZrealizowana
    AND ZaE_TwrNumer IN (SELECT PZA_TwrNumer FROM CDN.ProdZasoby
        JOIN CDN.ProdCzynnosci ON PCZ_Id = PZA_PCZId JOIN CDN.ProdZlecElem ON PZE_Id = PCZ_PZEId
        WHERE PZE_PZLId = (SELECT PZE_PZLId FROM CDN.ProdZlecElem WHERE PZE_Id = @PzeId))
ORDER BY ZaN_DataRealizacji, ZaN_GIDNumer, ZaE_GIDLp
