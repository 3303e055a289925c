-- Aktywne pozycje ZP wg wytwarzanego towaru.
/*@@ZAPYTANIE@@*/
SELECT PZE_TwrNumer AS twrId, PZE_Id AS idPozycji, PZL_Numer AS numerZP, PZE_Ilosc AS iloscPlanowana, PZL_Stan AS stanZP
FROM CDN.ProdZlecElem
JOIN CDN.ProdZlecenia ON PZL_Id = PZE_PZLId
WHERE PZL_Stan IN (1, 2)
