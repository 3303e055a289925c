'use strict';
// Klient MES: tylko /api, bez bibliotek.
const $ = id => document.getElementById(id);
const e = v => String(v ?? '').replace(/[&<>"']/g, c => `&#${c.charCodeAt(0)};`);
const data = v => v ? v.slice(0, 10) : '';
const liczba = v => v == null ? '' : Number(v).toLocaleString('pl-PL', { maximumFractionDigits: 3 });
const iso = d => new Date(d - d.getTimezoneOffset() * 6e4).toISOString().slice(0, 10);
let kfg = { magazyny: [] };

async function api(url) {
  $('blad').hidden = true;
  const odp = await fetch('/api/' + url);
  const json = await odp.json().catch(() => ({}));
  if (!odp.ok) {
    $('blad').textContent = json.blad || `Błąd HTTP ${odp.status}`;
    $('blad').hidden = false;
    throw new Error($('blad').textContent);
  }
  return json;
}

// kolumny: [nagłówek, wiersz => html, tytuł]; klasa wiersza s-STATUS daje wyróżnienie (pasek/tło).
function tabela(kolumny, wiersze, klik, status = w => w.status) {
  if (!wiersze.length) return '<p>Brak pozycji.</p>';
  return `<table><tr>${kolumny.map(k => `<th title="${e(k[2])}">${e(k[0])}</th>`).join('')}</tr>${wiersze.map((w, i) =>
    `<tr class="s-${e(status(w))}${klik ? ' klik' : ''}" data-i="${i}">${kolumny.map(k => `<td>${k[1](w) ?? ''}</td>`).join('')}</tr>`).join('')}</table>`;
}

function pokaz(el, html, wiersze, klik) {
  el.innerHTML = html;
  if (klik) el.querySelectorAll('tr[data-i]').forEach(tr => tr.onclick = () => klik(wiersze[tr.dataset.i]));
}

const magazyny = () => kfg.magazyny.filter(m => m.widoczny).map(m => [m.kod, w => liczba(w['stanMag' + m.slot]), m.nazwa]);
const ilosc = (v, jm) => `${liczba(v)} ${e(jm)}`;

async function zlecenia() {
  const lista = await api('zlecenia?' + new URLSearchParams(new FormData($('fZlecenia'))));
  $('pozycja').innerHTML = '';
  pokaz($('listaZlecen'), tabela([
    ['Numer ZP', w => e(w.numerZP)], ['Wystawiono', w => data(w.dataWystawienia)], ['ZS', w => e(w.numerZS)],
    ['Klient', w => e(w.klientNazwa)], ['Wyrób', w => `${e(w.wyrobKod)} ${e(w.wyrobNazwa)}`],
    ['Ilość', w => ilosc(w.iloscPlanowana, w.jm)], ['Surowce', w => w.liczbaSurowcow], ['Braki', w => w.liczbaBrakow],
    ['Oczekujące', w => w.liczbaOczekujacych], ['Status', w => e(w.status)],
  ], lista, true), lista, w => pozycja(w.idPozycji));
}

async function pozycja(id) {
  const p = await api('pozycje/' + id), n = p.naglowek;
  $('pozycja').innerHTML = `<h3>${e(n.numerZP)}: ${e(n.wyrobKod)} ${e(n.wyrobNazwa)}, ${ilosc(n.iloscPlanowana, n.jm)}
    (${e(n.status)})</h3><h4>Surowce</h4>` + tabela([
    ['Czynność', s => e(s.czynnoscNazwa)], ['Kod', s => e(s.kod)], ['Nazwa', s => e(s.nazwa)],
    ['Zarezerw.', s => liczba(s.ilZarezerwowana)], ['Rozchod.', s => liczba(s.ilRozchodowana)],
    ['Do pobrania (zlecenie)', s => liczba(s.ilDoPobrania)], ['Do pobrania (pozycja)', s => ilosc(s.ilDoPobraniaPozycja, s.jm)],
    ...magazyny(), ['Stan razem', s => liczba(s.stanRazem)], ['W drodze', s => liczba(s.ilWDrodze)], ['Status', s => e(s.status)],
  ], p.surowce) + '<h4>Zlecenia podrzędne</h4>' + tabela([
    ['Surowiec', z => e(p.surowce.find(s => s.twrId === z.twrId)?.kod)], ['Numer ZP', z => e(z.numerZP ?? 'brak zlecenia')],
    ['Ilość', z => ilosc(z.iloscPlanowana, z.jm)], ['Status', z => e(z.status)],
  ], p.zleceniaPodrzedne) + '<h4>Zamówienia u dostawców (ZZ)</h4>' + tabela([
    ['Surowiec', z => e(p.surowce.find(s => s.twrId === z.twrId)?.kod)], ['Numer ZZ', z => e(z.numerZZ)],
    ['Dostawca', z => `${e(z.dostawca)} ${e(z.miasto)}`], ['Wystawiono', z => data(z.dataWystawienia)],
    ['Realizacja', z => data(z.dataRealizacji) + (z.poTerminie ? ' <b>po terminie</b>' : '')], ['Stan', z => e(z.stan)],
    ['Nr u dostawcy', z => e(z.numerUDostawcy)], ['Zamówiono', z => ilosc(z.iloscZamowiona, z.jm)],
    ['Niezrealizowane', z => ilosc(z.iloscNiezrealizowana, z.jm)],
  ], p.zamowienia, false, z => z.poTerminie ? 'PO_TERMINIE' : '');
}

async function towary() {
  const w = await api('towary?szukaj=' + encodeURIComponent($('fTowary').szukaj.value));
  $('towar').innerHTML = '';
  pokaz($('listaTowarow'), tabela([
    ['Kod', t => e(t.kod)], ['Nazwa', t => e(t.nazwa) + (t.archiwalny ? ' (archiwalny)' : '')], ['EAN', t => e(t.ean)],
    ['Typ', t => t.typ], ['Stan', t => ilosc(t.stan, t.jm)],
  ], w.towary, true, () => '') + (w.wiecej ? '<p>Pokazano tylko pierwsze wyniki — zawęź wyszukiwanie.</p>' : ''),
  w.towary, t => towar(t.twrId));
}

async function towar(id) {
  const { karta: k, zasoby } = await api('towary/' + id);
  const pola = [['Jm', k.jm], ['Typ', k.typ], ['EAN', k.ean], ['Waga netto/brutto', `${liczba(k.wagaNetto)} / ${liczba(k.wagaBrutto)}`],
    ['Grupa', k.grupa], ['Magazyn domyślny', `${k.magazynDomyslny ?? ''} ${k.magazynDomyslnyNazwa ?? ''}`],
    ['Czas dostawy (dni)', k.czasDostawy], ['Partia = dostawa', k.partiaDostawa ? 'tak' : 'nie'], ['Archiwalny', k.archiwalny ? 'tak' : 'nie']];
  $('towar').innerHTML = `<h3>${e(k.kod)} — ${e(k.nazwa)} ${e(k.nazwaDodatkowa)}</h3><table>${pola.map(p =>
    `<tr><th>${p[0]}</th><td>${e(p[1])}</td></tr>`).join('')}</table><h4>Zasoby</h4>` + tabela([
    ['Magazyn', z => `${e(z.magKod)} ${e(z.magNazwa)}`], ['Dokument', z => e(z.dokument)], ['Dostawa', z => data(z.dataDostawy)],
    ['Cecha', z => e(z.cecha)], ['EAN', z => e(z.ean)], ['Dostawca', z => e(z.dostawcaAkronim)], ['Ilość', z => ilosc(z.ilosc, k.jm)],
    ['Do sprzedaży', z => liczba(z.iloscSprzedaz)], ['W magazynie', z => liczba(z.iloscMagazyn)],
  ], zasoby, false, () => '');
}

async function braki() {
  const r = await api('braki' + ($('wszystkie').checked ? '?wszystkie=1' : ''));
  const granica = iso(new Date(Date.parse(r.dzis) + r.dniOstrzezenia * 864e5));
  $('brakSurowca').innerHTML = '';
  pokaz($('raport'), tabela([
    ['Kod', s => e(s.kod)], ['Nazwa', s => e(s.nazwa)], ...magazyny(), ['Stan', s => ilosc(s.stan, s.jm)],
    ['W drodze', s => liczba(s.wDrodze)], ['Potrzeba', s => liczba(s.potrzeba)], ['Brak', s => liczba(s.brak)],
    ['Za późno', s => liczba(s.zaPozno)],
    ['Brakuje od', s => s.brakujeOd && `<span class="${data(s.brakujeOd) <= granica ? 'pilne' : ''}">${data(s.brakujeOd)}</span>`],
    ['Zleceń', s => s.liczbaZlecen], ['Status', s => e(s.status)],
  ], r.surowce, true) + `<p>Pominięte jako starsze niż ${r.miesiaceWstecz} mies.: pozycje ${r.pominietePozycje},
    zlecenia ${r.pominieteZlecenia}.</p>`, r.surowce, brakSurowca);
}

function brakSurowca(s) {
  $('brakSurowca').innerHTML = `<h3>${e(s.kod)} ${e(s.nazwa)}</h3><h4>Pozycje</h4>` + tabela([
    ['Numer ZP', p => e(p.numerZP)], ['Wyrób', p => `${e(p.wyrobKod)} ${e(p.wyrobNazwa)}`], ['Czynność', p => e(p.czynnosc)],
    ['Termin', p => data(p.termin)], ['Ilość', p => liczba(p.ilosc)], ['Ze stanu', p => liczba(p.zeStanu)],
    ['ZZ na czas', p => liczba(p.zzNaCzas)], ['ZZ za późno', p => liczba(p.zzZaPozno)], ['Brak', p => liczba(p.brak)],
    ['ZS', p => `${e(p.numerZS)} ${e(p.klient)} ${data(p.terminZS)}`], ['Kategoria', p => e(p.kategoria)],
  ], s.pozycje, false, p => p.kategoria) + '<h4>Zamówienia u dostawców (ZZ)</h4>' + tabela([
    ['Numer ZZ', z => e(z.numerZZ)], ['Dostawca', z => e(z.dostawca)], ['Realizacja', z => data(z.dataRealizacji)],
    ['Ilość', z => liczba(z.ilosc)], ['Uwagi', z => (z.poTerminie ? 'po terminie ' : '') + (z.zaPozno ? 'za późno' : '')],
  ], s.zamowienia, false, z => z.poTerminie ? 'PO_TERMINIE' : z.zaPozno ? 'ZA_POZNO' : '') + '<h4>Zlecenia podrzędne</h4>' + tabela([
    ['Numer ZP', z => e(z.numerZP)], ['Ilość', z => liczba(z.iloscPlanowana)], ['Stan ZP', z => z.stanZP],
  ], s.zleceniaPodrzedne, false, () => '');
}

document.querySelectorAll('nav button').forEach(b => b.onclick = () =>
  document.querySelectorAll('section').forEach(s => s.hidden = s.id !== b.dataset.widok));
$('fZlecenia').onsubmit = ev => { ev.preventDefault(); zlecenia(); };
$('fTowary').onsubmit = ev => { ev.preventDefault(); towary(); };
$('pokazBraki').onclick = braki;

(async () => {
  api('wersja').then(w => {
    if (!w.dostepnaNowa) return;
    $('nowa').innerHTML = `Dostępna nowa wersja ${e(w.najnowsza)} (${e(w.data)}), używana ${e(w.obecna)}.
      ${w.pobierz ? `<a href="${e(w.pobierz)}" target="_blank">Pobierz</a>` : ''}<pre>${e(w.zmiany)}</pre>`;
    $('nowa').hidden = false;
  });
  kfg = await api('konfiguracja');
  document.body.className = kfg.wyroznienieWierszy;
  $('wersja').textContent = 'wersja ' + kfg.wersja;
  if (kfg.sklepUrl) $('sklep').href = kfg.sklepUrl;
  const dzis = new Date();
  $('fZlecenia').do.value = iso(dzis);
  $('fZlecenia').od.value = iso(new Date(dzis - kfg.domyslneDni * 864e5));
  zlecenia();
})();
