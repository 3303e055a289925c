/*
 * Immutable records hold one item's data: a card of descriptive fields, rows each tied to a
 * warehouse and a delivery, and a record joining the card to those rows.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace MesZarzadzanie;

public sealed record KartaTowaru
(
    int TwrId,
    string Kod,
    string Nazwa,
    string NazwaDodatkowa,
    string Jm,
    int Typ,
    string Ean,
    decimal WagaNetto,
    decimal WagaBrutto,
    int CzasDostawy,
    int RozliczMag,
    int PobierzWgCech,
    bool PartiaDostawa,
    bool Archiwalny,
    string Grupa,
    string MagazynDomyslny,
    string MagazynDomyslnyNazwa);

/// <summary>
/// DataDostawy is nullable, so a row may have no delivery date.
/// </summary>
public sealed record ZasobTowaru
(
    int MagId,
    string MagKod,
    string MagNazwa,
    int DstId,
    string Dokument,
    DateTime? DataDostawy,
    string Cecha,
    string Ean,
    string DostawcaAkronim,
    string DostawcaNazwa,
    decimal Ilosc,
    decimal IloscSprzedaz,
    decimal IloscMagazyn);

/// <summary>
/// Record equality compares Zasoby by reference, not element by element.
/// </summary>
public sealed record SzczegolyTowaru
(
    KartaTowaru Karta,
    IReadOnlyList<ZasobTowaru> Zasoby);
