-- Przykładowe tabele XL (tylko kolumny, których używają zapytania programu) dla zastępstwa SerwerXL.
-- Daty jak w XL: INT, liczba dni od 1800-12-28. Tekst porównywany bez rozróżniania wielkości liter.
CREATE TABLE CDN.Magazyny (MAG_GIDNumer INTEGER PRIMARY KEY, MAG_Kod TEXT COLLATE NOCASE, MAG_Nazwa TEXT COLLATE NOCASE);
CREATE TABLE CDN.KntKarty (Knt_GIDNumer INTEGER PRIMARY KEY, Knt_Akronim TEXT COLLATE NOCASE, Knt_Nazwa1 TEXT COLLATE NOCASE,
    Knt_Miasto TEXT COLLATE NOCASE);
CREATE TABLE CDN.TwrGrupy (TwG_GIDNumer INTEGER PRIMARY KEY, TwG_Kod TEXT COLLATE NOCASE);
-- Twr_Typ: 1 towar (kupowany, dostawy ZZ), 2 produkt (wytwarzany)
CREATE TABLE CDN.TwrKarty (Twr_GIDNumer INTEGER PRIMARY KEY, Twr_Kod TEXT COLLATE NOCASE, Twr_Nazwa TEXT COLLATE NOCASE,
    Twr_Nazwa1 TEXT COLLATE NOCASE, Twr_Jm TEXT COLLATE NOCASE, Twr_Typ INTEGER, Twr_Ean TEXT COLLATE NOCASE,
    Twr_WagaNetto REAL, Twr_WagaBrutto REAL, Twr_CzasDostawy INTEGER, Twr_RozliczMag INTEGER, Twr_PobierzWgCech INTEGER,
    Twr_PartiaDostawa INTEGER, Twr_Archiwalny INTEGER, Twr_TwGNumer INTEGER, Twr_MagNumer INTEGER);
CREATE TABLE CDN.Dostawy (Dst_GIDNumer INTEGER PRIMARY KEY, Dst_Dokument TEXT COLLATE NOCASE, Dst_Data INTEGER,
    Dst_Cecha TEXT COLLATE NOCASE, Dst_Ean TEXT COLLATE NOCASE, Dst_KntNumer INTEGER);
CREATE TABLE CDN.TwrZasoby (TwZ_TwrNumer INTEGER, TwZ_MagNumer INTEGER, TwZ_DstNumer INTEGER, TwZ_Ilosc REAL, TwZ_IlSpr REAL,
    TwZ_IlMag REAL);
-- ZaN_GIDTyp: 960 ZS (zamówienie klienta), 1152 ZZ (zamówienie u dostawcy); ZaN_Stan: 1 potwierdzone, 2 w realizacji, 3 zrealizowane
CREATE TABLE CDN.ZamNag (ZaN_GIDNumer INTEGER PRIMARY KEY, ZaN_GIDTyp INTEGER, ZaN_Dokument TEXT COLLATE NOCASE, ZaN_KntNumer INTEGER,
    ZaN_DataWystawienia INTEGER, ZaN_DataRealizacji INTEGER, ZaN_Stan INTEGER, ZaN_DokumentObcy TEXT COLLATE NOCASE);
CREATE TABLE CDN.ZamElem (ZaE_GIDNumer INTEGER, ZaE_GIDLp INTEGER, ZaE_TwrNumer INTEGER, ZaE_Ilosc REAL, ZaE_IlZrealizowana REAL);
-- PZL_Stan: 1 potwierdzone, 2 w realizacji (aktywne), 3 zamknięte
CREATE TABLE CDN.ProdZlecenia (PZL_Id INTEGER PRIMARY KEY, PZL_Numer TEXT COLLATE NOCASE, PZL_DataWystawienia INTEGER,
    PZL_Stan INTEGER, PZL_ZamNumer INTEGER);
CREATE TABLE CDN.ProdZlecElem (PZE_Id INTEGER PRIMARY KEY, PZE_PZLId INTEGER, PZE_TwrNumer INTEGER, PZE_Ilosc REAL);
CREATE TABLE CDN.ProdCzynnosci (PCZ_Id INTEGER PRIMARY KEY, PCZ_PZEId INTEGER, PCZ_Nazwa TEXT COLLATE NOCASE, PCZ_Termin INTEGER);
CREATE TABLE CDN.ProdZasoby (PZA_Id INTEGER PRIMARY KEY, PZA_PCZId INTEGER, PZA_TwrNumer INTEGER, PZA_Ilosc REAL,
    PZA_IlZarezerwowana REAL, PZA_IlRozchodowana REAL);
