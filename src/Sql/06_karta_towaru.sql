-- Karta jednego towaru z grupą i magazynem domyślnym.
DECLARE @TwrId int = 1;
/*@@ZAPYTANIE@@*/
SELECT Twr_GIDNumer AS twrId, Twr_Kod AS kod, Twr_Nazwa AS nazwa, Twr_Nazwa1 AS nazwaDodatkowa, Twr_Jm AS jm, Twr_Typ AS typ,
    Twr_Ean AS ean, Twr_WagaNetto AS wagaNetto, Twr_WagaBrutto AS wagaBrutto, Twr_CzasDostawy AS czasDostawy,
    Twr_RozliczMag AS rozliczMag, Twr_PobierzWgCech AS pobierzWgCech, Twr_PartiaDostawa AS partiaDostawa,
    Twr_Archiwalny AS archiwalny, TwG_Kod AS grupa, MAG_Kod AS magazynDomyslny, MAG_Nazwa AS magazynDomyslnyNazwa
FROM CDN.TwrKarty
LEFT JOIN CDN.TwrGrupy ON TwG_GIDNumer = Twr_TwGNumer
LEFT JOIN CDN.Magazyny ON MAG_GIDNumer = Twr_MagNumer
WHERE Twr_GIDNumer = @TwrId
