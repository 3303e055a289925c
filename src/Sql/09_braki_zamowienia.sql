-- Wszystkie otwarte linie zamówień u dostawców (ZZ) z ilością niezrealizowaną.
/*@@ZAPYTANIE@@*/
SELECT ZaE_TwrNumer AS twrId, ZaN_GIDNumer AS idZamowienia, ZaE_GIDLp AS lp, ZaN_Dokument AS numerZZ,
    Knt_Akronim AS dostawca, Knt_Nazwa1 AS dostawcaNazwa, DATEADD(DAY, ZaN_DataRealizacji, '18001228') AS dataRealizacji,
    ZaE_Ilosc - ZaE_IlZrealizowana AS iloscNiezrealizowana
FROM CDN.ZamElem
JOIN CDN.ZamNag ON ZaN_GIDNumer = ZaE_GIDNumer
LEFT JOIN CDN.KntKarty ON Knt_GIDNumer = ZaN_KntNumer
WHERE ZaN_GIDTyp = 1152 AND ZaN_Stan IN (1, 2) AND ZaE_Ilosc > ZaE_IlZrealizowana
