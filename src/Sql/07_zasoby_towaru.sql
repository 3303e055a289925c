-- Zasoby towaru we wszystkich magazynach, po jednym wierszu na dostawę.
DECLARE @TwrId int = 1;
/*@@ZAPYTANIE@@*/
SELECT MAG_GIDNumer AS magId, MAG_Kod AS magKod, MAG_Nazwa AS magNazwa, Dst_GIDNumer AS dstId, Dst_Dokument AS dokument,
    DATEADD(DAY, Dst_Data, '18001228') AS dataDostawy, Dst_Cecha AS cecha, Dst_Ean AS ean, Knt_Akronim AS dostawcaAkronim,
    Knt_Nazwa1 AS dostawcaNazwa, TwZ_Ilosc AS ilosc, TwZ_IlSpr AS iloscSprzedaz, TwZ_IlMag AS iloscMagazyn
FROM CDN.TwrZasoby
JOIN CDN.Magazyny ON MAG_GIDNumer = TwZ_MagNumer
LEFT JOIN CDN.Dostawy ON Dst_GIDNumer = TwZ_DstNumer
LEFT JOIN CDN.KntKarty ON Knt_GIDNumer = Dst_KntNumer
WHERE TwZ_TwrNumer = @TwrId
ORDER BY MAG_Kod, Dst_Data
