// Stand-in for SQL Server: the T-SQL engine's data types, conversions, comparison and arithmetic.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn.EngineImpl;

/// <summary>A static SQL type: type, length (-1 = max), precision, scale.</summary>
readonly record struct DT(SqlType T, int Len = 0, byte Prec = 0, byte Scale = 0)
{
    public static readonly DT Int = new(SqlType.Int), BigInt = new(SqlType.BigInt), Bit = new(SqlType.Bit), Float = new(SqlType.Float),
        DateTime = new(SqlType.DateTime), Guid = new(SqlType.UniqueIdentifier);
    public static DT VarChar(int n) => new(SqlType.VarChar, n);
    public static DT NVarChar(int n) => new(SqlType.NVarChar, n);
    public bool IsString => T is SqlType.Char or SqlType.VarChar or SqlType.Text or SqlType.NChar or SqlType.NVarChar or SqlType.NText;
    public bool IsUnicode => T is SqlType.NChar or SqlType.NVarChar or SqlType.NText;
    public bool IsInteger => T is SqlType.TinyInt or SqlType.SmallInt or SqlType.Int or SqlType.BigInt;
    public bool IsNumeric => IsInteger || T is SqlType.Decimal or SqlType.Money or SqlType.Float or SqlType.Real or SqlType.Bit;
    public bool IsDate => T is SqlType.DateTime or SqlType.SmallDateTime or SqlType.Date or SqlType.DateTime2;
}

sealed class SqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

static class Types
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static int Rank(SqlType t) => t switch
    {
        SqlType.DateTime2 => 30, SqlType.DateTime => 29, SqlType.SmallDateTime => 28, SqlType.Date => 27, SqlType.Time => 26,
        SqlType.Float => 25, SqlType.Real => 24, SqlType.Decimal => 23, SqlType.Money => 22, SqlType.BigInt => 20, SqlType.Int => 19,
        SqlType.SmallInt => 18, SqlType.TinyInt => 17, SqlType.Bit => 16, SqlType.NText => 15, SqlType.Text => 14, SqlType.Image => 13,
        SqlType.UniqueIdentifier => 12, SqlType.NVarChar => 11, SqlType.NChar => 10, SqlType.VarChar => 9, SqlType.Char => 8,
        SqlType.VarBinary => 7, _ => 6
    };

    public static DT OfValue(object v) => v switch
    {
        string s => DT.NVarChar(Math.Max(1, s.Length)), int => DT.Int, long => DT.BigInt, short => new(SqlType.SmallInt), byte => new(SqlType.TinyInt),
        bool => DT.Bit, decimal => new(SqlType.Decimal, 0, 38, 10), double => DT.Float, float => new(SqlType.Real), DateTime => DT.DateTime,
        TimeSpan => new(SqlType.Time), Guid => DT.Guid, _ => new(SqlType.VarBinary, -1)
    };

    public static string Name(DT t) => t.T switch
    {
        SqlType.Decimal => "numeric", SqlType.UniqueIdentifier => "uniqueidentifier", _ => t.T.ToString().ToLowerInvariant()
    };

    /// <summary>Type of the result of combining two types (CASE, UNION, COALESCE, arithmetic).</summary>
    public static DT Higher(DT a, DT b)
    {
        if (a.IsString && b.IsString)
        {
            var t = a.IsUnicode || b.IsUnicode ? SqlType.NVarChar : (a.T == SqlType.Char && b.T == SqlType.Char ? SqlType.Char : SqlType.VarChar);
            return new DT(t, a.Len < 0 || b.Len < 0 ? -1 : Math.Max(a.Len, b.Len));
        }
        if (a.T == SqlType.Decimal && b.T == SqlType.Decimal) return Dec(Math.Max(a.Prec - a.Scale, b.Prec - b.Scale) + Math.Max(a.Scale, b.Scale), Math.Max(a.Scale, b.Scale));
        if (a.T == SqlType.Decimal && b.IsInteger) return Higher(a, AsDec(b));
        if (b.T == SqlType.Decimal && a.IsInteger) return Higher(AsDec(a), b);
        return Rank(a.T) >= Rank(b.T) ? a : b;
    }

    public static DT Dec(int p, int s)
    {
        if (p > 38) { s = Math.Max(38 - (p - s), Math.Min(s, 6)); p = 38; }
        return new DT(SqlType.Decimal, 0, (byte)Math.Max(1, p), (byte)Math.Max(0, s));
    }

    public static DT AsDec(DT t) => t.T switch
    {
        SqlType.Decimal => t, SqlType.TinyInt => Dec(3, 0), SqlType.SmallInt => Dec(5, 0), SqlType.BigInt => Dec(19, 0), SqlType.Bit => Dec(1, 0),
        SqlType.Money => Dec(19, 4), _ => Dec(10, 0)
    };

    /// <summary>The DataTypeReference of a DECLARE/CAST/column.</summary>
    public static DT FromRef(DataTypeReference r, bool inCast = false)
    {
        var name = r.Name.BaseIdentifier.Value.ToLowerInvariant();
        var ps = (r as ParameterizedDataTypeReference)?.Parameters ?? [];
        int P(int i, int d) => ps.Count > i ? (ps[i] is MaxLiteral ? -1 : int.Parse(ps[i].Value, Inv)) : d;
        int defLen = inCast ? 30 : 1;
        // Types other than those listed here, such as xml, datetimeoffset or sql_variant, throw
        // error 2715 in this stub, unlike SQL Server, which accepts them; smallmoney also becomes
        // money here, so its narrower range is never checked.
        return name switch
        {
            "int" => DT.Int, "bigint" => DT.BigInt, "smallint" => new(SqlType.SmallInt), "tinyint" => new(SqlType.TinyInt), "bit" => DT.Bit,
            "decimal" or "numeric" => Dec(P(0, 18), P(1, 0)), "money" or "smallmoney" => new(SqlType.Money, 0, 19, 4),
            "float" => P(0, 53) <= 24 ? new(SqlType.Real) : DT.Float, "real" => new(SqlType.Real),
            "datetime" => DT.DateTime, "smalldatetime" => new(SqlType.SmallDateTime), "date" => new(SqlType.Date), "time" => new(SqlType.Time, 0, 16, 7),
            "datetime2" => new(SqlType.DateTime2, 0, 27, 7),
            "char" => new(SqlType.Char, P(0, defLen)), "varchar" => new(SqlType.VarChar, P(0, defLen)), "text" => new(SqlType.Text, -1),
            "nchar" => new(SqlType.NChar, P(0, defLen)), "nvarchar" => new(SqlType.NVarChar, P(0, defLen)), "ntext" => new(SqlType.NText, -1),
            "sysname" => DT.NVarChar(128),
            "uniqueidentifier" => DT.Guid, "binary" => new(SqlType.Binary, P(0, defLen)), "varbinary" => new(SqlType.VarBinary, P(0, defLen)),
            "image" => new(SqlType.Image, -1),
            _ => throw new SqlError(2715, $"Column, parameter, or variable #1: Cannot find data type {r.Name.BaseIdentifier.Value}.")
        };
    }

    static SqlError ConvErr(object v, DT to)
    {
        if (to.IsDate || to.T == SqlType.Time) return new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        if (to.T == SqlType.UniqueIdentifier) return new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
        if (to.T is SqlType.Decimal or SqlType.Float or SqlType.Real or SqlType.Money) return new SqlError(8114, $"Error converting data type {(v is string ? "varchar" : Name(OfValue(v)))} to {(to.T == SqlType.Decimal ? "numeric" : Name(to))}.");
        return new SqlError(245, $"Conversion failed when converting the {(v is string ? "varchar" : Name(OfValue(v)))} value '{ToStr(v)}' to data type {Name(to)}.");
    }

    static readonly string[] DateFormats = ["yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
        "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.FFF", "MM/dd/yyyy", "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "MM/dd/yyyy HH:mm:ss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss",
        "HH:mm:ss", "HH:mm", "H:mm", "HH:mm:ss.FFF", "HH:mm:ss:FFF", "yyyy-MM-dd HH:mm", "MMM d yyyy h:mmtt", "MMM d yyyy  h:mmtt"];

    public static DateTime ParseDate(string s, DT to)
    {
        s = s.Trim();
        if (s.Length == 0) return new DateTime(1900, 1, 1);
        // Strings are read with the invariant culture and a fixed format list in this stub, unlike
        // SQL Server, whose reading of ambiguous dates follows SET DATEFORMAT and SET LANGUAGE.
        if (System.DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out var d)
            || System.DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out d))
        {
            // Any parsed value on the first day of year 1 becomes 1900-01-01 here, even for date
            // and datetime2, unlike SQL Server, which keeps year 1 for those types.
            if (d.Year == 1 && d.Month == 1 && d.Day == 1) d = new DateTime(1900, 1, 1) + d.TimeOfDay;
            if (d.Year < 1753 && to.T is SqlType.DateTime) throw new SqlError(242, "The conversion of a varchar data type to a datetime data type resulted in an out-of-range value.");
            // Only the lower bound is checked for smalldatetime in this stub, unlike SQL Server,
            // which also raises error 242 for values past the type's upper limit.
            if (d.Year < 1900 && to.T is SqlType.SmallDateTime) throw new SqlError(242, "The conversion of a varchar data type to a smalldatetime data type resulted in an out-of-range value.");
            return d;
        }
        throw ConvErr(s, to);
    }

    /// <summary>Converts a value to the CLR representation of a SQL type (implicit or explicit conversion).</summary>
    public static object? Convert(object? v, DT to, int style = -1)
    {
        if (v == null) return null;
        try
        {
            switch (to.T)
            {
                case SqlType.Int: return (int)ToInt(v, to, int.MinValue, int.MaxValue);
                case SqlType.BigInt: return ToInt(v, to, long.MinValue, long.MaxValue);
                case SqlType.SmallInt: return (short)ToInt(v, to, short.MinValue, short.MaxValue);
                case SqlType.TinyInt: return (byte)ToInt(v, to, 0, 255);
                case SqlType.Bit:
                    if (v is bool) return v;
                    if (v is string bs)
                    {
                        bs = bs.Trim();
                        if (bs.Length == 0) return false;
                        if (bs.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                        if (bs.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
                        if (decimal.TryParse(bs, NumberStyles.Float, Inv, out var bd)) return bd != 0;
                        throw ConvErr(v, to);
                    }
                    return ToDec(v, to) != 0;
                case SqlType.Decimal: case SqlType.Money:
                    {
                        var d = ToDec(v, to);
                        var sc = to.T == SqlType.Money ? 4 : to.Scale;
                        if (to.Prec == 0 && to.T == SqlType.Decimal) return d;
                        d = Math.Round(d, sc, MidpointRounding.AwayFromZero);
                        if (to.T == SqlType.Decimal && Math.Abs(d) >= Pow10(to.Prec - to.Scale))
                            throw new SqlError(8115, "Arithmetic overflow error converting expression to data type numeric.");
                        return d;
                    }
                case SqlType.Float: return ToDouble(v, to);
                case SqlType.Real: return (float)ToDouble(v, to);
                case SqlType.DateTime: case SqlType.SmallDateTime: case SqlType.DateTime2: case SqlType.Date:
                    {
                        DateTime d = v switch
                        {
                            DateTime x => x, string s => ParseDate(s, to), TimeSpan ts => new DateTime(1900, 1, 1) + ts,
                            double or float or decimal or int or long or short or byte => new DateTime(1900, 1, 1).AddDays(System.Convert.ToDouble(v, Inv)),
                            _ => throw ConvErr(v, to)
                        };
                        if (to.T == SqlType.Date) return d.Date;
                        if (to.T == SqlType.SmallDateTime) return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0).AddMinutes(d.Second >= 30 ? 1 : 0);
                        if (to.T == SqlType.DateTime) return RoundDateTime(d);
                        return d;
                    }
                case SqlType.Time:
                    return v switch { TimeSpan => v, DateTime d => d.TimeOfDay, string s => ParseDate(s, to).TimeOfDay, _ => throw ConvErr(v, to) };
                case SqlType.UniqueIdentifier:
                    return v switch { Guid => v, string s => System.Guid.TryParse(s.Trim(), out var g) ? g : throw ConvErr(v, to), byte[] b when b.Length == 16 => new Guid(b), _ => throw ConvErr(v, to) };
                case SqlType.Binary: case SqlType.VarBinary: case SqlType.Image:
                    // Strings become one Latin-1 byte per character here whatever their type,
                    // unlike SQL Server, which gives two bytes per character when an nvarchar
                    // value is converted to binary.
                    return v switch { byte[] => v, string s => Encoding.Latin1.GetBytes(s), Guid g => g.ToByteArray(), _ => throw ConvErr(v, to) };
                default:
                    {
                        var s = v is string str ? str : ToStr(v, style);
                        // Every value is cut to the target length in this stub, unlike SQL Server,
                        // which gives '*' when an int does not fit a char or varchar length.
                        if (to.Len > 0 && s.Length > to.Len) s = s[..to.Len];
                        if (to.T is SqlType.Char or SqlType.NChar && to.Len > 0 && s.Length < to.Len) s = s.PadRight(to.Len);
                        return s;
                    }
            }
        }
        catch (OverflowException)
        {
            throw new SqlError(8115, $"Arithmetic overflow error converting expression to data type {Name(to)}.");
        }
    }

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n && i < 28; i++) r *= 10; return n >= 29 ? decimal.MaxValue : r; }

    public static DateTime RoundDateTime(DateTime d)
    {
        // datetime keeps 1/300 second
        var ticksInSec = d.Ticks % TimeSpan.TicksPerSecond;
        var n = Math.Round(ticksInSec / (TimeSpan.TicksPerSecond / 300.0));
        return new DateTime(d.Ticks - ticksInSec + (long)Math.Round(n * TimeSpan.TicksPerSecond / 300.0 / TimeSpan.TicksPerMillisecond) * TimeSpan.TicksPerMillisecond, d.Kind);
    }

    static long ToInt(object v, DT to, long min, long max)
    {
        long r;
        switch (v)
        {
            case string s:
                s = s.Trim();
                if (s.Length == 0) return 0;
                if (!long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out r)) throw ConvErr(v, to);
                break;
            case bool b: r = b ? 1 : 0; break;
            case double d: r = checked((long)Math.Truncate(d)); break;
            case float f: r = checked((long)Math.Truncate(f)); break;
            case decimal m: r = (long)decimal.Truncate(m); break;
            case DateTime dt: r = (long)(dt - new DateTime(1900, 1, 1)).TotalDays; break;
            case Guid or byte[] or TimeSpan: throw ConvErr(v, to);
            default: r = System.Convert.ToInt64(v, Inv); break;
        }
        if (r < min || r > max) throw new SqlError(8115, $"Arithmetic overflow error converting expression to data type {Name(to)}.");
        return r;
    }

    static decimal ToDec(object v, DT to) => v switch
    {
        string s => s.Trim().Length == 0 && to.T != SqlType.Decimal ? 0 : decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d : throw ConvErr(v, to),
        bool b => b ? 1 : 0,
        DateTime dt => (decimal)(dt - new DateTime(1900, 1, 1)).TotalDays,
        Guid or byte[] or TimeSpan => throw ConvErr(v, to),
        _ => System.Convert.ToDecimal(v, Inv)
    };

    static double ToDouble(object v, DT to) => v switch
    {
        string s => s.Trim().Length == 0 ? 0 : double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d) ? d : throw ConvErr(v, to),
        bool b => b ? 1 : 0,
        DateTime dt => (dt - new DateTime(1900, 1, 1)).TotalDays,
        Guid or byte[] or TimeSpan => throw ConvErr(v, to),
        _ => System.Convert.ToDouble(v, Inv)
    };

    /// <summary>Text of a value as CAST/CONVERT to varchar gives it.</summary>
    public static string ToStr(object? v, int style = -1)
    {
        switch (v)
        {
            case null: return "";
            case string s: return s;
            case bool b: return b ? "1" : "0";
            case double d: return FloatStr(d);
            case float f: return FloatStr(f);
            case decimal m: return m.ToString(Inv);
            // A DateTime is formatted without knowing its SQL type, so a date value gets the
            // datetime style 0 text here, unlike SQL Server, which gives yyyy-mm-dd for date.
            case DateTime d: return DateStr(d, style);
            case TimeSpan t: return t.ToString(@"hh\:mm\:ss\.fffffff", Inv);
            case Guid g: return g.ToString().ToUpperInvariant();
            case byte[] b: return Encoding.Latin1.GetString(b);
            case IFormattable f: return f.ToString(null, Inv);
            default: return v.ToString() ?? "";
        }
    }

    static string FloatStr(double d)
    {
        if (d == Math.Floor(d) && Math.Abs(d) < 1e15) return d.ToString("0", Inv);
        var s = d.ToString("G6", Inv);
        return s.Contains('E') ? d.ToString("0.#####e+000", Inv) : s;
    }

    public static string DateStr(DateTime d, int style) => style switch
    {
        1 => d.ToString("MM/dd/yy", Inv), 101 => d.ToString("MM/dd/yyyy", Inv), 3 => d.ToString("dd/MM/yy", Inv), 103 => d.ToString("dd/MM/yyyy", Inv),
        8 or 108 or 24 => d.ToString("HH:mm:ss", Inv), 14 or 114 => d.ToString("HH:mm:ss:fff", Inv), 11 => d.ToString("yy/MM/dd", Inv), 111 => d.ToString("yyyy/MM/dd", Inv),
        12 => d.ToString("yyMMdd", Inv), 112 => d.ToString("yyyyMMdd", Inv), 20 or 120 => d.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        21 or 121 or 25 => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv), 23 => d.ToString("yyyy-MM-dd", Inv), 126 or 127 => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv),
        _ => d.ToString("MMM", Inv) + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.ToString("yyyy", Inv) + " " + d.ToString("%h", Inv).PadLeft(2) + d.ToString(":mmtt", Inv)
    };

    /// <summary>CLR type rank for runtime conversion between two values.</summary>
    static int ClrRank(object v) => v switch
    {
        DateTime => 29, TimeSpan => 26, double => 25, float => 24, decimal => 23, long => 20, int => 19, short => 18, byte => 17, bool => 16,
        Guid => 12, string => 9, _ => 6
    };

    public static bool IsNumber(object v) => v is int or long or short or byte or decimal or double or float or bool;

    /// <summary>Compares two non-NULL values after implicit conversion to the higher-precedence type.</summary>
    public static int Compare(object a, object b)
    {
        if (a.GetType() != b.GetType())
        {
            int ra = ClrRank(a), rb = ClrRank(b);
            if (IsNumber(a) && IsNumber(b)) return a is double or float || b is double or float
                ? System.Convert.ToDouble(a, Inv).CompareTo(System.Convert.ToDouble(b, Inv))
                : System.Convert.ToDecimal(a, Inv).CompareTo(System.Convert.ToDecimal(b, Inv));
            if (ra >= rb) b = Convert(b, OfValue(a))!; else a = Convert(a, OfValue(b))!;
        }
        return a switch
        {
            string s => CompareStr(s, (string)b),
            Guid g => g.CompareTo((Guid)b),
            byte[] x => CompareBytes(x, (byte[])b),
            IComparable c => c.CompareTo(b),
            _ => 0
        };
    }

    static int CompareBytes(byte[] a, byte[] b)
    {
        for (int i = 0; i < Math.Min(a.Length, b.Length); i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
        return a.Length.CompareTo(b.Length);
    }

    /// <summary>
    /// Comparison always ignores case, kana type and width under the invariant culture in this
    /// stub, unlike SQL Server, which compares by the collation in effect and can be
    /// case-sensitive.
    /// </summary>
    public static int CompareStr(string a, string b) =>
        string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth);

    /// <summary>Equality for DISTINCT / GROUP BY / UNION: NULLs are equal.</summary>
    public static bool SameKey(object? a, object? b) => a == null || b == null ? a == null && b == null : Compare(a, b) == 0;

    public static string KeyText(object? v) => v switch
    {
        null => "\0N", string s => "s" + s.TrimEnd(' ').ToUpperInvariant(), bool b => "n" + (b ? 1 : 0),
        int or long or short or byte or decimal => "n" + System.Convert.ToDecimal(v, Inv).ToString(Inv),
        double d => "n" + ((d == Math.Floor(d) && Math.Abs(d) < 1e15) ? ((decimal)d).ToString(Inv) : d.ToString("R", Inv)),
        DateTime d => "d" + d.Ticks, _ => "o" + ToStr(v)
    };

    /// <summary>
    /// Matching is always case-insensitive in this stub, unlike SQL Server, where LIKE follows the
    /// collation of its operands.
    /// </summary>
    public static bool Like(string s, string p, char? esc)
    {
        // translate LIKE pattern to a simple matcher (case-insensitive)
        s = s.TrimEnd(' ');
        return LikeAt(s.ToUpperInvariant(), 0, p.ToUpperInvariant(), 0, esc);
    }

    static bool LikeAt(string s, int i, string p, int j, char? esc)
    {
        while (j < p.Length)
        {
            char c = p[j];
            if (esc != null && c == esc && j + 1 < p.Length)
            {
                if (i >= s.Length || s[i] != p[j + 1]) return false;
                i++; j += 2; continue;
            }
            if (c == '%')
            {
                while (j < p.Length && p[j] == '%') j++;
                if (j == p.Length) return true;
                for (int k = i; k <= s.Length; k++) if (LikeAt(s, k, p, j, esc)) return true;
                return false;
            }
            if (i >= s.Length) return false;
            if (c == '_') { i++; j++; continue; }
            if (c == '[')
            {
                int end = p.IndexOf(']', j + 1);
                if (end > j)
                {
                    var set = p.Substring(j + 1, end - j - 1);
                    bool neg = set.StartsWith('^');
                    if (neg) set = set[1..];
                    bool hit = false;
                    for (int k = 0; k < set.Length; k++)
                    {
                        if (k + 2 < set.Length && set[k + 1] == '-') { if (s[i] >= set[k] && s[i] <= set[k + 2]) hit = true; k += 2; }
                        else if (s[i] == set[k]) hit = true;
                    }
                    if (hit == neg) return false;
                    i++; j = end + 1; continue;
                }
            }
            if (s[i] != c) return false;
            i++; j++;
        }
        return i == s.Length;
    }
}
