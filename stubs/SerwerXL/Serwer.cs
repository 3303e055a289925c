// Zastępstwo serwera Microsoft SQL Server na maszynach bez niego — nie część produktu. Odpowiada
// Microsoft.Data.SqlClient tylko tą częścią protokołu TDS 7.4 (specyfikacja MS-TDS), której używa program,
// a SQL wykonuje SQLite w pamięci z bazą CDN zbudowaną z schemat.sql i dane.sql.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SerwerXL;

public sealed class Serwer : IDisposable
{
    const string FormatDaty = "yyyy-MM-dd HH:mm:ss";
    const int RozmiarPakietu = 4096;
    static readonly byte[] Kolacja = [0x09, 0x04, 0xD0, 0x00, 0x34]; // Latin1_General_CI_AS
    static readonly ConcurrentDictionary<string, Regex> Wzorce = new();

    readonly TcpListener nasluch;
    readonly SqliteConnection baza = new("Data Source=:memory:");   // jedno połączenie = jedna baza, pod blokadą
    readonly ConcurrentDictionary<TcpClient, byte> klienci = new();
    public int Port => ((IPEndPoint)nasluch.LocalEndpoint).Port;

    public static void Main(string[] args)
    {
        using var s = Uruchom(args.Length > 0 ? int.Parse(args[0]) : 1433);
        Console.WriteLine($"SerwerXL (zastępstwo SQL Server) słucha na 127.0.0.1:{s.Port}  (Ctrl+C kończy)");
        Thread.Sleep(Timeout.Infinite);
    }

    /// Startuje serwer w tym procesie; port 0 = wolny port.
    public static Serwer Uruchom(int port = 0) => new(port);

    Serwer(int port)
    {
        baza.Open();
        baza.CreateFunction("getdate", () => DateTime.Now.ToString(FormatDaty), isDeterministic: false);
        baza.CreateFunction("dateadd", (string czesc, long? n, string? data) =>
            n is null || data is null ? null : Dodaj(czesc, (int)n, Data(data)).ToString(FormatDaty));
        baza.CreateFunction("datediff", (string czesc, string? od, string? @do) =>
            od is null || @do is null ? (long?)null : Roznica(czesc, Data(od), Data(@do)));
        baza.CreateFunction("like", (string? wzorzec, string? tekst) =>
            wzorzec is null || tekst is null ? (bool?)null : Wzorzec(wzorzec).IsMatch(tekst));
        var folder = AppContext.BaseDirectory;
        using (var cmd = baza.CreateCommand())
        {
            cmd.CommandText = "ATTACH ':memory:' AS CDN;\n" + File.ReadAllText(Path.Combine(folder, "schemat.sql")) +
                "\n" + File.ReadAllText(Path.Combine(folder, "dane.sql"));
            cmd.ExecuteNonQuery();
        }
        nasluch = new TcpListener(IPAddress.Loopback, port);
        nasluch.Start();
        new Thread(Akceptuj) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        nasluch.Stop();
        foreach (var k in klienci.Keys) k.Close();
        lock (baza) baza.Dispose();
    }

    // Każde połączenie na własnym wątku: blokujące odczyty na puli wątków ją głodzą.
    void Akceptuj()
    {
        while (true)
        {
            TcpClient k;
            try { k = nasluch.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
            klienci[k] = 0;
            new Thread(() => Obsluz(k)) { IsBackground = true }.Start();
        }
    }

    void Obsluz(TcpClient k)
    {
        var s = k.GetStream();
        try
        {
            while (CzytajWiadomosc(s) is var (typ, d))
                Wyslij(s, typ switch
                {
                    0x12 => Prelogin(),
                    0x10 => Logowanie(),
                    0x01 => Wykonaj(Encoding.Unicode.GetString(d.AsSpan(BitConverter.ToInt32(d, 0))), [], false),
                    0x03 => Rpc(d),
                    0x06 => Tokeny(w => Done(w, 0xFD, 0x20, 0)),     // attention: potwierdzenie
                    _ => throw new IOException($"Nieobsługiwany pakiet TDS {typ:X2}"),
                });
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException) { }
        finally { klienci.TryRemove(k, out _); k.Close(); }
    }

    // Wiadomość może zajmować kilka pakietów; liczy się tylko bit końca wiadomości (0x01).
    static (byte Typ, byte[] Dane)? CzytajWiadomosc(Stream s)
    {
        var dane = new MemoryStream();
        var nag = new byte[8];
        while (true)
        {
            if (s.ReadAtLeast(nag, 8, throwOnEndOfStream: false) < 8) return null;
            var tresc = new byte[(nag[2] << 8 | nag[3]) - 8];
            s.ReadExactly(tresc);
            dane.Write(tresc);
            if ((nag[1] & 0x01) != 0) return (nag[0], dane.ToArray());
        }
    }

    static void Wyslij(Stream s, byte[] dane)
    {
        byte nr = 1;
        for (var i = 0; ; i += RozmiarPakietu - 8)
        {
            var n = Math.Min(RozmiarPakietu - 8, dane.Length - i);
            var ostatni = i + n >= dane.Length;
            var p = new byte[n + 8];
            p[0] = 0x04; p[1] = (byte)(ostatni ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = nr++;
            Array.Copy(dane, i, p, 8, n);
            s.Write(p);
            if (ostatni) return;
        }
    }

    static byte[] Tokeny(Action<BinaryWriter> pisz)
    {
        var ms = new MemoryStream();
        using (var w = new BinaryWriter(ms, Encoding.Unicode)) pisz(w);
        return ms.ToArray();
    }

    // Opcje: VERSION, ENCRYPTION = 2 (szyfrowanie nieobsługiwane), INSTOPT, THREADID (pusty), MARS = 0.
    static byte[] Prelogin()
    {
        byte[][] wartosci = [[16, 0, 0, 0, 0, 0], [2], [0], [], [0]];
        var naglowek = new List<byte>();
        var tresc = new List<byte>();
        for (byte i = 0; i < wartosci.Length; i++)
        {
            var przesuniecie = wartosci.Length * 5 + 1 + tresc.Count;
            naglowek.AddRange([i, (byte)(przesuniecie >> 8), (byte)przesuniecie, 0, (byte)wartosci[i].Length]);
            tresc.AddRange(wartosci[i]);
        }
        return [.. naglowek, 0xFF, .. tresc];
    }

    static byte[] Logowanie() => Tokeny(w =>
    {
        EnvChange(w, 1, "XL", "master");
        w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Kolacja); w.Write((byte)0);
        const string nazwa = "SerwerXL";
        w.Write((byte)0xAD); w.Write((ushort)(10 + nazwa.Length * 2)); w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarchar(w, nazwa); w.Write(new byte[] { 16, 0, 0, 0 });
        EnvChange(w, 4, $"{RozmiarPakietu}", $"{RozmiarPakietu}");
        Done(w, 0xFD, 0, 0);
    });

    static void EnvChange(BinaryWriter w, byte typ, string nowa, string stara)
    {
        w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (nowa.Length + stara.Length))); w.Write(typ);
        BVarchar(w, nowa); BVarchar(w, stara);
    }

    static void BVarchar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    static void Done(BinaryWriter w, byte token, ushort status, long wiersze)
    {
        w.Write(token); w.Write(status); w.Write((ushort)0xC1); w.Write(wiersze);
    }

    // RPC sp_executesql: instrukcja, deklaracje, potem parametry nazwane.
    byte[] Rpc(byte[] d)
    {
        var p = BitConverter.ToInt32(d, 0);
        var dlugoscNazwy = BitConverter.ToUInt16(d, p);
        p += 2 + (dlugoscNazwy == 0xFFFF ? 2 : dlugoscNazwy * 2) + 2;
        var parametry = new List<(string Nazwa, object? Wartosc)>();
        while (p < d.Length)
        {
            var nazwa = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
            p += 1 + d[p] * 2 + 1;
            parametry.Add((nazwa, Wartosc(d, ref p)));
        }
        return Wykonaj((string)parametry[0].Wartosc!, parametry.Skip(2), true);
    }

    static object? Wartosc(byte[] d, ref int p)
    {
        var typ = d[p++];
        switch (typ)
        {
            case 0x26: // INTN
            {
                var n = d[p + 1]; p += 2 + n;
                return n switch { 0 => null, 4 => (long)BitConverter.ToInt32(d, p - 4), _ => BitConverter.ToInt64(d, p - 8) };
            }
            case 0x28: // DATEN: dni od 0001-01-01
            {
                var n = d[p++]; p += n;
                return n == 0 ? null : DateTime.MinValue.AddDays(d[p - 3] | d[p - 2] << 8 | d[p - 1] << 16).ToString(FormatDaty);
            }
            case 0x63: // NTEXT (instrukcje dłuższe niż 4000 znaków)
            {
                var n = BitConverter.ToInt32(d, p + 9); p += 13 + n;
                return Encoding.Unicode.GetString(d, p - n, n);
            }
            case 0xE7 when BitConverter.ToUInt16(d, p) == 0xFFFF: // nvarchar(max): PLP w kawałkach
            {
                p += 7;
                var calosc = BitConverter.ToUInt64(d, p); p += 8;
                if (calosc == ulong.MaxValue) return null;
                var tekst = new MemoryStream();
                for (int n; (n = BitConverter.ToInt32(d, p)) > 0; p += n) { p += 4; tekst.Write(d, p, n); }
                p += 4;
                return Encoding.Unicode.GetString(tekst.ToArray());
            }
            case 0xE7: // NVARCHAR(n)
            {
                var n = BitConverter.ToUInt16(d, p + 7); p += 9;
                if (n == 0xFFFF) return null;
                p += n;
                return Encoding.Unicode.GetString(d, p - n, n);
            }
            default: throw new IOException($"Nieobsługiwany typ parametru {typ:X2}");
        }
    }

    byte[] Wykonaj(string sql, IEnumerable<(string Nazwa, object? Wartosc)> parametry, bool rpc)
    {
        try
        {
            return Tokeny(w =>
            {
                lock (baza)
                {
                    using var cmd = baza.CreateCommand();
                    cmd.CommandText = Przetlumacz(sql);
                    foreach (var (nazwa, wartosc) in parametry) cmd.Parameters.AddWithValue(nazwa, wartosc ?? DBNull.Value);
                    using var r = cmd.ExecuteReader();
                    do
                    {
                        if (r.FieldCount == 0) continue;
                        var wiersze = new List<object[]>();
                        while (r.Read()) { var a = new object[r.FieldCount]; r.GetValues(a); wiersze.Add(a); }
                        Wynik(w, Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray(), wiersze);
                        Done(w, rpc ? (byte)0xFF : (byte)0xFD, 0x11, wiersze.Count);
                    } while (r.NextResult());
                }
                Koniec(w, rpc, 0);
            });
        }
        catch (Exception e)   // błąd SQL lub brak parametru: token ERROR, połączenie zostaje
        {
            return Tokeny(w =>
            {
                var tekst = e.Message;
                w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + tekst.Length * 2 + 1 + 2 * "SerwerXL".Length + 1 + 4));
                w.Write(50000); w.Write((byte)1); w.Write((byte)16);
                w.Write((ushort)tekst.Length); w.Write(Encoding.Unicode.GetBytes(tekst));
                BVarchar(w, "SerwerXL"); BVarchar(w, ""); w.Write(1);
                Koniec(w, rpc, 0x02);
            });
        }
    }

    static void Koniec(BinaryWriter w, bool rpc, ushort status)
    {
        if (!rpc) { Done(w, 0xFD, status, 0); return; }
        w.Write((byte)0x79); w.Write(0);
        Done(w, 0xFE, status, 0);
    }

    // Typ kolumny z wartości: liczby całkowite → INTN 8, rzeczywiste → FLTN 8, reszta → NVARCHAR.
    static void Wynik(BinaryWriter w, string[] nazwy, List<object[]> wiersze)
    {
        var typy = nazwy.Select((_, i) =>
        {
            var wartosci = wiersze.Select(r => r[i]).Where(v => v is not DBNull).ToList();
            return wartosci.Count == 0 || wartosci.Any(v => v is string or byte[]) ? (byte)0xE7
                : wartosci.Any(v => v is double) ? (byte)0x6D : (byte)0x26;
        }).ToArray();
        w.Write((byte)0x81); w.Write((ushort)nazwy.Length);
        for (var i = 0; i < nazwy.Length; i++)
        {
            w.Write(0); w.Write((ushort)0x0001); w.Write(typy[i]);
            if (typy[i] == 0xE7) { w.Write((ushort)8000); w.Write(Kolacja); } else w.Write((byte)8);
            BVarchar(w, nazwy[i]);
        }
        foreach (var wiersz in wiersze)
        {
            w.Write((byte)0xD1);
            for (var i = 0; i < nazwy.Length; i++)
            {
                var v = wiersz[i];
                if (typy[i] == 0xE7)
                {
                    if (v is DBNull) { w.Write((ushort)0xFFFF); continue; }
                    var b = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)!);
                    w.Write((ushort)b.Length); w.Write(b);
                }
                else if (v is DBNull) w.Write((byte)0);
                else if (typy[i] == 0x6D) { w.Write((byte)8); w.Write(Convert.ToDouble(v)); }
                else { w.Write((byte)8); w.Write(Convert.ToInt64(v)); }
            }
        }
    }

    // Nakładki T-SQL: N'…' → '…'; słowo części daty w DATEADD/DATEDIFF ujęte w cudzysłów.
    static string Przetlumacz(string sql) => Regex.Replace(
        Regex.Replace(sql, @"(?<![\w'])N'", "'"),
        @"\b(DATEADD|DATEDIFF)\s*\(\s*(\w+)\s*,", "$1('$2',", RegexOptions.IgnoreCase);

    static DateTime Data(string s) => DateTime.ParseExact(s, [FormatDaty, "yyyy-MM-dd", "yyyyMMdd"], CultureInfo.InvariantCulture);

    static DateTime Dodaj(string czesc, int n, DateTime d) => czesc.ToUpperInvariant() switch
    {
        "DAY" => d.AddDays(n), "MONTH" => d.AddMonths(n), "YEAR" => d.AddYears(n),
        _ => throw new SqliteException($"DATEADD: nieobsługiwana część daty {czesc}", 1),
    };

    static long Roznica(string czesc, DateTime od, DateTime @do) => czesc.ToUpperInvariant() switch
    {
        "DAY" => (@do.Date - od.Date).Days,
        "MONTH" => (@do.Year - od.Year) * 12 + @do.Month - od.Month,
        "YEAR" => @do.Year - od.Year,
        _ => throw new SqliteException($"DATEDIFF: nieobsługiwana część daty {czesc}", 1),
    };

    // LIKE T-SQL: % _ i […] (np. [%] = dosłowny %), bez rozróżniania wielkości liter.
    static Regex Wzorzec(string wzorzec) => Wzorce.GetOrAdd(wzorzec, w =>
    {
        var sb = new StringBuilder("^");
        for (var i = 0; i < w.Length; i++)
        {
            var koniec = w[i] == '[' ? w.IndexOf(']', i + 2) : -1;
            if (w[i] == '%') sb.Append(".*");
            else if (w[i] == '_') sb.Append('.');
            else if (koniec > 0) { sb.Append('[').Append(w[(i + 1)..koniec].Replace("\\", "\\\\").Replace("[", "\\[")).Append(']'); i = koniec; }
            else sb.Append(Regex.Escape(w[i].ToString()));
        }
        return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    });
}
