-- Przykładowe wiersze XL dla zastępstwa SerwerXL; daty względem dzisiaj (d = dzisiejszy numer dnia XL).
CREATE TEMP TABLE dzis AS SELECT CAST(julianday('now', 'localtime') - julianday('1800-12-28') AS INTEGER) AS d;
INSERT INTO CDN.Magazyny VALUES (1, 'MAG', 'Magazyn główny'), (2, 'SUR', 'Magazyn surowców'), (3, 'WYR', 'Magazyn wyrobów');
INSERT INTO CDN.KntKarty VALUES (1, 'STALEX', 'Stalex Sp. z o.o.', 'Katowice'), (2, 'MEBLOPOL', 'Meblopol S.A.', 'Poznań'),
    (3, 'FARBY-PL', 'Farby Polskie Sp. j.', 'Łódź');
INSERT INTO CDN.TwrGrupy VALUES (1, 'SUROWCE'), (2, 'WYROBY');
INSERT INTO CDN.TwrKarty VALUES
    (1, 'BLA-2MM', 'Blacha stalowa 2 mm', 'arkusz 1000x2000', 'kg', 1, '5901234000011', 1, 1, 14, 1, 0, 1, 0, 1, 2),
    (2, 'SRUBA-M6', 'Śruba M6x20', '', 'szt', 1, '5901234123457', 0.01, 0.01, 7, 1, 0, 0, 0, 1, 2),
    (3, 'FARBA-RAL9005', 'Farba proszkowa RAL 9005', '', 'kg', 1, '', 1, 1.1, 21, 1, 1, 1, 0, 1, 2),
    (4, 'WSP-10%', 'Wspornik wzmocniony 10%', '', 'szt', 2, '', 0.5, 0.5, 0, 1, 0, 0, 0, 2, 3),
    (5, 'POL-RAMA', 'Rama spawana (półprodukt)', '', 'szt', 2, '', 12, 12, 0, 1, 0, 0, 0, 2, 3),
    (6, 'WYR-REGAL', 'Regał magazynowy R1', '', 'szt', 2, '5901234999990', 40, 45, 0, 1, 0, 0, 0, 2, 3),
    (7, 'WYR-SZAFKA', 'Szafka narzędziowa', '', 'szt', 2, '', 25, 28, 0, 1, 0, 0, 1, 2, 3);
INSERT INTO CDN.Dostawy SELECT 1, 'PZ-41/25', d - 60, 'partia A', '', 1 FROM dzis UNION ALL SELECT 2, 'PZ-3/26', d - 12, 'partia B', '', 1 FROM dzis
    UNION ALL SELECT 3, 'PZ-5/26', d - 8, '', '5901234123457', 1 FROM dzis UNION ALL SELECT 4, 'PZ-6/26', d - 30, 'RAL9005/77', '', 3 FROM dzis
    UNION ALL SELECT 5, 'PW-2/26', d - 4, '', '', NULL FROM dzis UNION ALL SELECT 6, 'PW-3/26', d - 1, '', '', NULL FROM dzis;
INSERT INTO CDN.TwrZasoby VALUES (1, 1, 1, 40, 40, 40), (1, 2, 2, 20, 15, 20), (2, 1, 3, 500, 500, 500), (3, 3, 4, 2, 2, 2),
    (5, 3, 5, 4, 4, 4), (6, 3, 6, 3, 3, 3);
INSERT INTO CDN.ZamNag SELECT 1, 960, 'ZS-1/26', 2, d - 7, d + 14, 1, 'MP/88' FROM dzis
    UNION ALL SELECT 2, 1152, 'ZZ-1/26', 1, d - 10, d + 1, 1, 'ST/2026/118' FROM dzis
    UNION ALL SELECT 3, 1152, 'ZZ-2/26', 3, d - 20, d - 3, 2, NULL FROM dzis
    UNION ALL SELECT 4, 1152, 'ZZ-3/26', 3, d - 1, d + 20, 1, 'FP-221' FROM dzis
    UNION ALL SELECT 5, 1152, 'ZZ-9/25', 1, d - 90, d - 80, 3, NULL FROM dzis;
INSERT INTO CDN.ZamElem VALUES (1, 1, 6, 10, 0), (2, 1, 1, 15, 0), (3, 1, 3, 8, 3), (4, 1, 3, 10, 0), (5, 1, 1, 50, 50);
INSERT INTO CDN.ProdZlecenia SELECT 1, 'ZP-1/26', d - 5, 2, 1 FROM dzis UNION ALL SELECT 2, 'ZP-2/26', d - 3, 1, NULL FROM dzis
    UNION ALL SELECT 3, 'ZP-3/26', d - 2, 1, NULL FROM dzis UNION ALL SELECT 4, 'ZP-9/25', d - 420, 2, NULL FROM dzis
    UNION ALL SELECT 5, 'ZP-8/25', d - 100, 3, NULL FROM dzis;
INSERT INTO CDN.ProdZlecElem VALUES (11, 1, 6, 10), (21, 2, 5, 6), (31, 3, 7, 5), (41, 4, 6, 2), (51, 5, 6, 1);
INSERT INTO CDN.ProdCzynnosci SELECT 101, 11, 'Cięcie', d + 2 FROM dzis UNION ALL SELECT 102, 11, 'Montaż', d + 5 FROM dzis
    UNION ALL SELECT 103, 11, 'Malowanie', d + 4 FROM dzis UNION ALL SELECT 201, 21, 'Spawanie', d + 1 FROM dzis
    UNION ALL SELECT 301, 31, 'Montaż', d + 10 FROM dzis UNION ALL SELECT 401, 41, 'Cięcie', d - 400 FROM dzis
    UNION ALL SELECT 501, 51, 'Cięcie', d - 95 FROM dzis;
INSERT INTO CDN.ProdZasoby VALUES (1, 101, 1, 50, 20, 10), (2, 101, 2, 200, 0, 0), (3, 102, 5, 10, 4, 0), (4, 102, 4, 10, 0, 0),
    (5, 103, 3, 8, 2, 0), (6, 201, 1, 30, 0, 0), (7, 301, 2, 100, 0, 0), (8, 301, 3, 3, 0, 0), (9, 401, 1, 5, 0, 0), (10, 501, 1, 9, 0, 0);
