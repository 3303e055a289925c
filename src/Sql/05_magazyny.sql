-- Skonfigurowane magazyny: ID, kod, nazwa (czytane po kolejności kolumn).
DECLARE @Mag1 int = 1, @Mag2 int = 2, @Mag3 int = 3;
/*@@ZAPYTANIE@@*/
SELECT MAG_GIDNumer, MAG_Kod, MAG_Nazwa FROM CDN.Magazyny WHERE MAG_GIDNumer IN (@Mag1, @Mag2, @Mag3)
