// Stand-in for SQL Server: compiles T-SQL expressions and predicates into closures over a row frame.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn.EngineImpl;

/// <summary>A runtime row context: the current (flat) row of one query level, its outer level and, when grouping, the group's rows.</summary>
sealed class Frame(object?[] row, Frame? outer, List<object?[]>? group = null)
{
    public object?[] Row = row;
    public readonly Frame? Outer = outer;
    public readonly List<object?[]>? Group = group;
}

delegate object? Ev(Frame f);
delegate bool? Pred(Frame f);

/// <summary>A compiled scalar expression: evaluator, static type, column name, and whether it is the NULL literal.</summary>
sealed record CE(Ev Ev, DT T, string? Name = null, bool Null = false);

/// <summary>One source (table, view, derived table, function) in a FROM clause: its names, columns and slice of the flat row.</summary>
sealed class Src
{
    public string? Alias, TableName;
    public List<(string Name, DT T)> Cols = [];
    public int Off;
    public Table? Table; // base table: the stored row is kept in the hidden slot after the columns
    public int Width => Cols.Count + 1;
}

/// <summary>Compile-time name scope of one query level.</summary>
sealed class Scope(Scope? outer)
{
    public readonly Scope? Outer = outer;
    public readonly List<Src> Srcs = [];
    public int Width;
    public bool HasAgg;
}

partial class Exec
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly object?[] NoRow = [];

    static object? Conv(object? v, DT t) => Types.Convert(v, t.IsString ? t with { Len = 0 } : t);

    public CE Scalar(ScalarExpression e, Scope? sc)
    {
        switch (e)
        {
            case ParenthesisExpression p: return Scalar(p.Expression, sc);
            case NullLiteral: return new CE(_ => null, DT.Int, null, true);
            case IntegerLiteral i:
                {
                    var v = long.Parse(i.Value, Inv);
                    if (v is >= int.MinValue and <= int.MaxValue) { object o = (int)v; return new CE(_ => o, DT.Int); }
                    object d = (decimal)v; return new CE(_ => d, Types.Dec(i.Value.Length, 0));
                }
            case NumericLiteral n:
                {
                    var v = decimal.Parse(n.Value, Inv);
                    var dot = n.Value.IndexOf('.');
                    int s = dot < 0 ? 0 : n.Value.Length - dot - 1, p = n.Value.Replace(".", "").TrimStart('0').Length;
                    object o = v; return new CE(_ => o, Types.Dec(Math.Max(p, s), s));
                }
            case RealLiteral r: { object o = double.Parse(r.Value, Inv); return new CE(_ => o, DT.Float); }
            case MoneyLiteral m: { object o = decimal.Parse(m.Value.TrimStart('$'), Inv); return new CE(_ => o, new DT(SqlType.Money, 0, 19, 4)); }
            case StringLiteral s:
                {
                    // A varchar literal is text of the database's code page (1256, Arabic_CI_AS).
                    var ansi = System.Text.Encoding.GetEncoding(1256);
                    object o = s.IsNational ? s.Value : ansi.GetString(ansi.GetBytes(s.Value));
                    return new CE(_ => o, s.IsNational ? DT.NVarChar(Math.Max(1, s.Value.Length)) : DT.VarChar(Math.Max(1, s.Value.Length)));
                }
            case BinaryLiteral b:
                {
                    var h = b.Value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? b.Value[2..] : b.Value;
                    object o = Convert.FromHexString(h.Length % 2 == 1 ? "0" + h : h);
                    return new CE(_ => o, new DT(SqlType.VarBinary, Math.Max(1, h.Length / 2)));
                }
            case ColumnReferenceExpression c: return Column(c, sc);
            case VariableReference v: { var var = GetVar(v.Name); return new CE(_ => var.V, var.T); }
            case GlobalVariableExpression g: return Global(g.Name);
            case UnaryExpression u:
                {
                    var x = Scalar(u.Expression, sc);
                    if (u.UnaryExpressionType == UnaryExpressionType.Positive) return x;
                    var t = x.T.T == SqlType.Bit ? DT.Int : x.T;
                    if (u.UnaryExpressionType == UnaryExpressionType.BitwiseNot)
                        return new CE(f => x.Ev(f) is { } v ? Types.Convert(~(long)Types.Convert(v, DT.BigInt)!, t) : null, t);
                    return new CE(f => Negate(x.Ev(f), t), t);
                }
            case BinaryExpression b: return Binary(b, sc);
            case CastCall c: return Cast(Scalar(c.Parameter, sc), Types.FromRef(c.DataType, true), null);
            case ConvertCall c: return Cast(Scalar(c.Parameter, sc), Types.FromRef(c.DataType, true), c.Style == null ? null : Scalar(c.Style, sc));
            case SearchedCaseExpression sc2:
                {
                    var whens = sc2.WhenClauses.Select(w => (P: Bool(w.WhenExpression, sc), V: Scalar(w.ThenExpression, sc))).ToList();
                    var els = sc2.ElseExpression == null ? null : Scalar(sc2.ElseExpression, sc);
                    var t = Common(whens.Select(w => w.V).Append(els));
                    return new CE(f =>
                    {
                        foreach (var w in whens) if (w.P(f) == true) return Conv(w.V.Ev(f), t);
                        return els == null ? null : Conv(els.Ev(f), t);
                    }, t);
                }
            case SimpleCaseExpression cs:
                {
                    var input = Scalar(cs.InputExpression, sc);
                    var whens = cs.WhenClauses.Select(w => (W: Scalar(w.WhenExpression, sc), V: Scalar(w.ThenExpression, sc))).ToList();
                    var els = cs.ElseExpression == null ? null : Scalar(cs.ElseExpression, sc);
                    var t = Common(whens.Select(w => w.V).Append(els));
                    return new CE(f =>
                    {
                        var x = input.Ev(f);
                        if (x != null)
                            foreach (var w in whens) if (w.W.Ev(f) is { } y && Types.Compare(x, y) == 0) return Conv(w.V.Ev(f), t);
                        return els == null ? null : Conv(els.Ev(f), t);
                    }, t);
                }
            case CoalesceExpression co:
                {
                    var xs = co.Expressions.Select(x => Scalar(x, sc)).ToList();
                    var t = Common(xs);
                    return new CE(f =>
                    {
                        foreach (var x in xs) if (x.Ev(f) is { } v) return Conv(v, t);
                        return null;
                    }, t);
                }
            case NullIfExpression ni:
                {
                    var a = Scalar(ni.FirstExpression, sc); var b = Scalar(ni.SecondExpression, sc);
                    return new CE(f => a.Ev(f) is { } x && !(b.Ev(f) is { } y && Types.Compare(x, y) == 0) ? x : null, a.T);
                }
            case IIfCall ii:
                {
                    var p = Bool(ii.Predicate, sc); var a = Scalar(ii.ThenExpression, sc); var b = Scalar(ii.ElseExpression, sc);
                    var t = Common([a, b]);
                    return new CE(f => Conv(p(f) == true ? a.Ev(f) : b.Ev(f), t), t);
                }
            case ScalarSubquery sq:
                {
                    var q = Query(sq.QueryExpression, sc);
                    if (q.Cols.Count != 1) throw new SqlError(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                    return new CE(f =>
                    {
                        object? r = null; int n = 0;
                        foreach (var row in q.Run(f))
                        {
                            if (++n > 1) throw new SqlError(512, "Subquery returned more than 1 value. This is not permitted when the subquery follows =, !=, <, <= , >, >= or when the subquery is used as an expression.");
                            r = row[0];
                        }
                        return r;
                    }, q.Cols[0].T);
                }
            case LeftFunctionCall l: return Func("LEFT", l.Parameters, sc, null);
            case RightFunctionCall r: return Func("RIGHT", r.Parameters, sc, null);
            case ParameterlessCall pc:
                // CURRENT_TIMESTAMP gives the local time. Every other parameterless call, such as
                // CURRENT_USER, SESSION_USER, SYSTEM_USER or USER, gives the fixed name dbo,
                // whereas SQL Server returns the caller's actual user or login name.
                return pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? new CE(_ => Types.RoundDateTime(DateTime.Now), DT.DateTime)
                    : new CE(_ => "dbo", DT.NVarChar(128));
            case FunctionCall fc:
                if (fc.CallTarget is MultiPartIdentifierCallTarget mt)
                    return UserFunction(new SchemaObjectName().With(mt.MultiPartIdentifier.Identifiers, fc.FunctionName), fc.Parameters, sc);
                return Func(fc.FunctionName.Value.ToUpperInvariant(), fc.Parameters, sc, fc);
            default: throw new SqlError(102, $"Unsupported expression: {e.GetType().Name}.");
        }
    }

    static DT Common(IEnumerable<CE?> xs)
    {
        DT? t = null;
        foreach (var x in xs) if (x != null && !x.Null) t = t == null ? x.T : Types.Higher(t.Value, x.T);
        return t ?? DT.Int;
    }

    CE Global(string name) => name.ToUpperInvariant() switch
    {
        "@@ROWCOUNT" => new CE(_ => RowCount, DT.Int),
        "@@IDENTITY" => new CE(_ => S.Identity, Types.Dec(38, 0)),
        "@@ERROR" or "@@TRANCOUNT" or "@@NESTLEVEL" => new CE(_ => 0, DT.Int),
        "@@VERSION" => new CE(_ => "SQL Server stand-in", DT.NVarChar(300)),
        "@@SERVERNAME" or "@@SERVICENAME" => new CE(_ => "MSSQLSERVER", DT.NVarChar(128)),
        _ => throw new SqlError(137, $"Must declare the scalar variable \"{name}\".")
    };

    static object? Negate(object? v, DT t) => v switch
    {
        null => null, int i => (object)checked(-i), long l => checked(-l), short s => (short)-s, byte b => -(int)b, bool b => b ? -1 : 0,
        decimal d => -d, double d => -d, float f => -f, _ => Types.Convert(-(decimal)Types.Convert(v, Types.Dec(38, 10))!, t)
    };

    CE Cast(CE x, DT t, CE? style)
    {
        if (t.IsString && t.Len == 0) t = t with { Len = 30 };
        return new CE(f =>
        {
            var v = x.Ev(f);
            var st = style?.Ev(f) is { } s ? Convert.ToInt32(s, Inv) : -1;
            if (st >= 0 && v is string str && t.IsDate) v = ParseStyled(str, st, t);
            if (v is decimal m && t.IsString && x.T.T is SqlType.Decimal or SqlType.Money) v = m.ToString("F" + (x.T.T == SqlType.Money ? 2 : x.T.Scale), Inv);
            return Types.Convert(v, t, st);
        }, t);
    }

    /// <summary>
    /// Only styles 103 and 3 (day/month/year) are read here when a string is converted to a date.
    /// Any other style falls back to Types.ParseDate, which is not given the style, while SQL
    /// Server parses by each style's own format.
    /// </summary>
    static object ParseStyled(string s, int style, DT t) => style switch
    {
        103 or 3 when DateTime.TryParseExact(s.Trim(), ["dd/MM/yyyy", "d/M/yyyy", "dd/MM/yy"], Inv, DateTimeStyles.None, out var d) => d,
        _ => Types.ParseDate(s, t)
    };

    CE Binary(BinaryExpression b, Scope? sc)
    {
        var l = Scalar(b.FirstExpression, sc); var r = Scalar(b.SecondExpression, sc);
        var op = b.BinaryExpressionType;
        DT t;
        DT lt = l.T, rt = r.T;
        if (l.Null && !r.Null) lt = rt; else if (r.Null && !l.Null) rt = lt;
        if (op == BinaryExpressionType.Add && lt.IsString && rt.IsString)
            t = new DT(lt.IsUnicode || rt.IsUnicode ? SqlType.NVarChar : SqlType.VarChar, lt.Len < 0 || rt.Len < 0 ? -1 : Math.Min(lt.Len + rt.Len, lt.IsUnicode || rt.IsUnicode ? 4000 : 8000));
        else if (lt.IsString && !rt.IsString) t = rt;
        else if (rt.IsString && !lt.IsString) t = lt;
        else if (lt.IsDate || rt.IsDate) t = lt.IsDate ? lt : rt;
        else if (lt.T == SqlType.Decimal || rt.T == SqlType.Decimal)
        {
            if (Types.Rank(lt.T) > Types.Rank(SqlType.Decimal) || Types.Rank(rt.T) > Types.Rank(SqlType.Decimal)) t = Types.Higher(lt, rt);
            else
            {
                var (a, c) = (Types.AsDec(lt), Types.AsDec(rt));
                int p1 = a.Prec, s1 = a.Scale, p2 = c.Prec, s2 = c.Scale;
                t = op switch
                {
                    BinaryExpressionType.Multiply => Types.Dec(p1 + p2 + 1, s1 + s2),
                    BinaryExpressionType.Divide => Types.Dec(p1 - s1 + s2 + Math.Max(6, s1 + p2 + 1), Math.Max(6, s1 + p2 + 1)),
                    BinaryExpressionType.Modulo => Types.Dec(Math.Min(p1 - s1, p2 - s2) + Math.Max(s1, s2), Math.Max(s1, s2)),
                    _ => Types.Dec(Math.Max(p1 - s1, p2 - s2) + Math.Max(s1, s2) + 1, Math.Max(s1, s2))
                };
            }
        }
        else
        {
            t = Types.Higher(lt, rt);
            if (t.T == SqlType.Bit) t = DT.Int;
        }
        if (t.IsString && op != BinaryExpressionType.Add) throw new SqlError(402, $"The data types {Types.Name(lt)} and {Types.Name(rt)} are incompatible in the {op.ToString().ToLowerInvariant()} operator.");
        return new CE(f =>
        {
            var x = l.Ev(f); if (x == null) return null;
            var y = r.Ev(f); if (y == null) return null;
            return Arith(op, x, y, t);
        }, t);
    }

    static object? Arith(BinaryExpressionType op, object x, object y, DT t)
    {
        if (t.IsString) return Types.ToStr(x) + Types.ToStr(y);
        if (t.IsDate)
        {
            if (x is DateTime dx && y is DateTime dy)
                return Types.Convert(new DateTime(1900, 1, 1) + (op == BinaryExpressionType.Subtract ? dx - dy : dx - new DateTime(1900, 1, 1) + (dy - new DateTime(1900, 1, 1))), t);
            var (d, n) = x is DateTime a ? (a, (double)Types.Convert(y, DT.Float)!) : ((DateTime)Types.Convert(y, t)!, (double)Types.Convert(x, DT.Float)!);
            if (x is not DateTime && op == BinaryExpressionType.Subtract) throw new SqlError(8117, "Operand data type is invalid for subtract operator.");
            return Types.Convert(d.AddDays(op == BinaryExpressionType.Subtract ? -n : n), t);
        }
        if (t.IsInteger || t.T == SqlType.Bit)
        {
            long a = (long)Types.Convert(x, DT.BigInt)!, b = (long)Types.Convert(y, DT.BigInt)!;
            long r;
            try
            {
                r = op switch
                {
                    BinaryExpressionType.Add => checked(a + b), BinaryExpressionType.Subtract => checked(a - b), BinaryExpressionType.Multiply => checked(a * b),
                    BinaryExpressionType.Divide => b == 0 ? throw new SqlError(8134, "Divide by zero error encountered.") : a / b,
                    BinaryExpressionType.Modulo => b == 0 ? throw new SqlError(8134, "Divide by zero error encountered.") : a % b,
                    BinaryExpressionType.BitwiseAnd => a & b, BinaryExpressionType.BitwiseOr => a | b, BinaryExpressionType.BitwiseXor => a ^ b,
                    _ => throw new SqlError(102, "Unsupported operator.")
                };
            }
            catch (OverflowException) { throw new SqlError(8115, $"Arithmetic overflow error converting expression to data type {Types.Name(t)}."); }
            return Types.Convert(r, t);
        }
        if (t.T is SqlType.Float or SqlType.Real)
        {
            double a = (double)Types.Convert(x, DT.Float)!, b = (double)Types.Convert(y, DT.Float)!;
            double r = op switch
            {
                BinaryExpressionType.Add => a + b, BinaryExpressionType.Subtract => a - b, BinaryExpressionType.Multiply => a * b,
                BinaryExpressionType.Divide => b == 0 ? throw new SqlError(8134, "Divide by zero error encountered.") : a / b,
                BinaryExpressionType.Modulo => b == 0 ? throw new SqlError(8134, "Divide by zero error encountered.") : a % b,
                _ => throw new SqlError(402, "The data types float and float are incompatible in the bitwise operator.")
            };
            return Types.Convert(r, t);
        }
        {
            // The arithmetic runs on System.Decimal, which holds about 28 to 29 significant
            // digits. A result that SQL Server's 38-digit numeric could hold may overflow here and
            // raise 8115, or lose low digits on division.
            var dec = Types.Dec(38, 10) with { Prec = 0 };
            decimal a = (decimal)Types.Convert(x, dec)!, b = (decimal)Types.Convert(y, dec)!;
            decimal r;
            try
            {
                r = op switch
                {
                    BinaryExpressionType.Add => a + b, BinaryExpressionType.Subtract => a - b, BinaryExpressionType.Multiply => a * b,
                    BinaryExpressionType.Divide => b == 0 ? throw new SqlError(8134, "Divide by zero error encountered.") : a / b,
                    BinaryExpressionType.Modulo => b == 0 ? throw new SqlError(8134, "Divide by zero error encountered.") : a % b,
                    _ => throw new SqlError(402, "The data types are incompatible in the bitwise operator.")
                };
            }
            catch (OverflowException) { throw new SqlError(8115, "Arithmetic overflow error converting expression to data type numeric."); }
            return Types.Convert(r, t);
        }
    }

    CE Column(ColumnReferenceExpression c, Scope? sc)
    {
        var ids = c.MultiPartIdentifier?.Identifiers;
        if (ids == null || ids.Count == 0) throw new SqlError(102, "Unsupported column reference.");
        string col = ids[^1].Value, full = string.Join(".", ids.Select(i => i.Value));
        string? qual = ids.Count > 1 ? ids[^2].Value : null;
        int depth = 0;
        for (var s = sc; s != null; s = s.Outer, depth++)
        {
            if (qual == null)
            {
                var hits = s.Srcs.SelectMany(src => src.Cols.Select((cl, i) => (src, i, cl))).Where(h => h.cl.Name.Equals(col, StringComparison.OrdinalIgnoreCase)).ToList();
                if (hits.Count > 1) throw new SqlError(209, $"Ambiguous column name '{col}'.");
                if (hits.Count == 1) return Bind(depth, hits[0].src.Off + hits[0].i, hits[0].cl.T, col);
            }
            else
            {
                var src = s.Srcs.FirstOrDefault(x => (x.Alias ?? x.TableName)?.Equals(qual, StringComparison.OrdinalIgnoreCase) == true);
                if (src != null)
                {
                    var i = src.Cols.FindIndex(x => x.Name.Equals(col, StringComparison.OrdinalIgnoreCase));
                    if (i < 0) throw new SqlError(207, $"Invalid column name '{col}'.");
                    return Bind(depth, src.Off + i, src.Cols[i].T, col);
                }
            }
        }
        throw qual == null ? new SqlError(207, $"Invalid column name '{col}'.") : new SqlError(4104, $"The multi-part identifier \"{full}\" could not be bound.");
    }

    static CE Bind(int depth, int i, DT t, string name) => depth switch
    {
        0 => new CE(f => f.Row[i], t, name),
        1 => new CE(f => f.Outer!.Row[i], t, name),
        _ => new CE(f => { for (int k = 0; k < depth; k++) f = f.Outer!; return f.Row[i]; }, t, name)
    };

    public Pred Bool(BooleanExpression e, Scope? sc)
    {
        switch (e)
        {
            case BooleanParenthesisExpression p: return Bool(p.Expression, sc);
            case BooleanNotExpression n: { var x = Bool(n.Expression, sc); return f => !x(f); }
            case BooleanBinaryExpression b:
                {
                    var l = Bool(b.FirstExpression, sc); var r = Bool(b.SecondExpression, sc);
                    if (b.BinaryExpressionType == BooleanBinaryExpressionType.And)
                        return f => { var x = l(f); if (x == false) return false; var y = r(f); return y == false ? false : x == null || y == null ? null : true; };
                    return f => { var x = l(f); if (x == true) return true; var y = r(f); return y == true ? true : x == null || y == null ? null : false; };
                }
            case BooleanComparisonExpression c:
                {
                    var l = Scalar(c.FirstExpression, sc); var r = Scalar(c.SecondExpression, sc);
                    Func<int, bool> test = c.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => k => k == 0, BooleanComparisonType.GreaterThan => k => k > 0, BooleanComparisonType.LessThan => k => k < 0,
                        BooleanComparisonType.GreaterThanOrEqualTo => k => k >= 0, BooleanComparisonType.LessThanOrEqualTo => k => k <= 0,
                        BooleanComparisonType.NotLessThan => k => k >= 0, BooleanComparisonType.NotGreaterThan => k => k <= 0, _ => k => k != 0
                    };
                    return f => l.Ev(f) is { } x && r.Ev(f) is { } y ? test(Types.Compare(x, y)) : null;
                }
            case BooleanIsNullExpression isn:
                {
                    var x = Scalar(isn.Expression, sc); bool not = isn.IsNot;
                    return f => (x.Ev(f) == null) != not;
                }
            case BooleanTernaryExpression t:
                {
                    var a = Scalar(t.FirstExpression, sc); var lo = Scalar(t.SecondExpression, sc); var hi = Scalar(t.ThirdExpression, sc);
                    bool not = t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween;
                    return f =>
                    {
                        var v = a.Ev(f); var l = lo.Ev(f); var h = hi.Ev(f);
                        bool? ge = v == null || l == null ? null : Types.Compare(v, l) >= 0, le = v == null || h == null ? null : Types.Compare(v, h) <= 0;
                        bool? r = ge == false || le == false ? false : ge == null || le == null ? null : true;
                        return not ? !r : r;
                    };
                }
            case LikePredicate lp:
                {
                    var a = Scalar(lp.FirstExpression, sc); var p = Scalar(lp.SecondExpression, sc);
                    var esc = lp.EscapeExpression == null ? null : Scalar(lp.EscapeExpression, sc);
                    bool not = lp.NotDefined;
                    return f =>
                    {
                        if (a.Ev(f) is not { } x || p.Ev(f) is not { } y) return null;
                        var ec = esc?.Ev(f) is string es && es.Length > 0 ? es[0] : (char?)null;
                        return Types.Like(Types.ToStr(x), Types.ToStr(y), ec) != not;
                    };
                }
            case InPredicate ip:
                {
                    var x = Scalar(ip.Expression, sc); bool not = ip.NotDefined;
                    Func<Frame, IEnumerable<object?>> values;
                    if (ip.Subquery != null)
                    {
                        var q = Query(ip.Subquery.QueryExpression, sc);
                        values = f => q.Run(f).Select(r => r[0]);
                    }
                    else
                    {
                        var vs = ip.Values.Select(v => Scalar(v, sc)).ToList();
                        values = f => vs.Select(v => v.Ev(f));
                    }
                    return f =>
                    {
                        var v = x.Ev(f);
                        bool? r = false;
                        foreach (var y in values(f))
                        {
                            if (v == null || y == null) { r = null; if (v == null) break; continue; }
                            if (Types.Compare(v, y) == 0) { r = true; break; }
                        }
                        return not ? !r : r;
                    };
                }
            case ExistsPredicate ex:
                {
                    var q = Query(ex.Subquery.QueryExpression, sc);
                    return f => q.Run(f).Any();
                }
            default: throw new SqlError(102, $"Unsupported predicate: {e.GetType().Name}.");
        }
    }

    /// <summary>
    /// Only these five names are compiled as aggregates. COUNT_BIG, STDEV, VAR, STRING_AGG and the
    /// other SQL Server aggregates fall through Func to the user-function lookup at its end.
    /// </summary>
    static readonly HashSet<string> Aggs = ["COUNT", "SUM", "AVG", "MIN", "MAX"];

    CE Func(string name, IList<ScalarExpression> ps, Scope? sc, FunctionCall? fc)
    {
        if (Aggs.Contains(name) && fc != null) return Aggregate(name, fc, sc);
        // Any call with an OVER clause is rejected. SQL Server runs ranking, window and aggregate
        // functions over windows.
        if (fc?.OverClause != null) throw new SqlError(102, $"Window function {name} is not supported.");
        bool datePart = name is "DATEADD" or "DATEDIFF" or "DATEPART";
        string DatePart(int i) => (ps[i] switch
        {
            ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers[^1].Value, IdentifierLiteral il => il.Value,
            _ => Types.ToStr(Scalar(ps[i], sc).Ev(new Frame(NoRow, null)))
        }).ToLowerInvariant();
        switch (name)
        {
            case "GETDATE":
                return new CE(_ => Types.RoundDateTime(DateTime.Now), DT.DateTime);
            // NEWSEQUENTIALID here returns a random Guid like NEWID, not one that increases from
            // the last value as in SQL Server.
            case "NEWID": case "NEWSEQUENTIALID": return new CE(_ => Guid.NewGuid(), DT.Guid);
            // SCOPE_IDENTITY reads the same value as @@IDENTITY. In SQL Server it is limited to
            // the current scope, so an identity generated by a trigger changes @@IDENTITY but not
            // SCOPE_IDENTITY.
            case "SCOPE_IDENTITY": return new CE(_ => S.Identity, Types.Dec(38, 0));
            // Any database id argument is ignored and the current database name is always
            // returned. SQL Server's DB_NAME(id) names the database with that id.
            case "DB_NAME": return new CE(_ => Db, DT.NVarChar(128));
            case "OBJECT_ID":
                {
                    var a = Scalar(ps[0], sc);
                    return new CE(f =>
                    {
                        if (a.Ev(f) is not string n) return null;
                        var parts = n.Split('.').Select(p => p.Trim('[', ']')).ToArray();
                        var dbn = parts.Length >= 3 ? parts[^3] : Db;
                        // The id is the absolute value of the upper-cased name's .NET string hash,
                        // not the object's id in sys.objects. Because .NET randomizes string
                        // hashes per process, it can differ between runs. The schema part and the
                        // optional object-type argument of SQL Server's OBJECT_ID are not checked.
                        if (parts[^1].StartsWith('#')) return S.Temp.ContainsKey(parts[^1]) ? Math.Abs(parts[^1].ToUpperInvariant().GetHashCode()) : null;
                        return S.E.Dbs.TryGetValue(dbn, out var d) && d.Objects.ContainsKey(parts[^1]) ? Math.Abs(parts[^1].ToUpperInvariant().GetHashCode()) : null;
                    }, DT.Int);
                }
        }
        var args = ps.Select((p, i) => datePart && i == 0 ? new CE(_ => null, DT.Int) : Scalar(p, sc)).ToList();
        CE A(int i) => args[i];
        Ev a0 = args.Count > 0 ? args[0].Ev : _ => null;
        DT StrT(DT t) => t.IsString ? (t.IsUnicode ? DT.NVarChar(t.Len) : DT.VarChar(t.Len)) : DT.VarChar(30);
        switch (name)
        {
            case "ISNULL":
                {
                    var t = args[0].Null ? args[1].T : args[0].T; var b = args[1].Ev;
                    return new CE(f => Conv(a0(f) ?? b(f), t), t);
                }
            case "LEN": return new CE(f => a0(f) is { } v ? Types.ToStr(v).TrimEnd(' ').Length : null, DT.Int);
                        case "LEFT" or "RIGHT":
                {
                    var n = args[1].Ev; bool left = name == "LEFT";
                    return new CE(f =>
                    {
                        if (a0(f) is not { } v || n(f) is not { } k) return null;
                        var s = Types.ToStr(v); var c = Convert.ToInt32(k, Inv);
                        if (c < 0) throw new SqlError(536, $"Invalid length parameter passed to the {name.ToLowerInvariant()} function.");
                        c = Math.Min(c, s.Length);
                        return left ? s[..c] : s[^c..];
                    }, StrT(args[0].T));
                }
            case "SUBSTRING":
                {
                    var st = args[1].Ev; var ln = args[2].Ev;
                    return new CE(f =>
                    {
                        if (a0(f) is not { } v || st(f) is not { } a || ln(f) is not { } b) return null;
                        var s = Types.ToStr(v); int start = Convert.ToInt32(a, Inv), len = Convert.ToInt32(b, Inv);
                        if (len < 0) throw new SqlError(537, "Invalid length parameter passed to the substring function.");
                        int from = Math.Max(start, 1), to = Math.Min(start + len, s.Length + 1);
                        return to <= from ? "" : s.Substring(from - 1, to - from);
                    }, StrT(args[0].T));
                }
            case "CHARINDEX":
                {
                    var hay = args[1].Ev; var st = args.Count > 2 ? args[2].Ev : null;
                    return new CE(f =>
                    {
                        if (a0(f) is not { } n || hay(f) is not { } h) return null;
                        var s = Types.ToStr(h); var start = st?.Invoke(f) is { } x ? Math.Max(1, Convert.ToInt32(x, Inv)) : 1;
                        if (start > s.Length) return 0;
                        return s.IndexOf(Types.ToStr(n), start - 1, StringComparison.OrdinalIgnoreCase) + 1;
                    }, DT.Int);
                }
            case "REPLACE":
                {
                    var b = args[1].Ev; var c = args[2].Ev;
                    return new CE(f =>
                    {
                        if (a0(f) is not { } v || b(f) is not { } x || c(f) is not { } y) return null;
                        var find = Types.ToStr(x);
                        return find.Length == 0 ? Types.ToStr(v) : Types.ToStr(v).Replace(find, Types.ToStr(y), StringComparison.OrdinalIgnoreCase);
                    }, StrT(args[0].T) with { Len = args[0].T.IsUnicode ? 4000 : 8000 });
                }
            case "LTRIM": return new CE(f => a0(f) is { } v ? Types.ToStr(v).TrimStart(' ') : null, StrT(args[0].T));
            case "RTRIM": return new CE(f => a0(f) is { } v ? Types.ToStr(v).TrimEnd(' ') : null, StrT(args[0].T));
            case "TRIM": return new CE(f => a0(f) is { } v ? Types.ToStr(v).Trim(' ') : null, StrT(args[0].T));
            case "UPPER": return new CE(f => a0(f) is { } v ? Types.ToStr(v).ToUpperInvariant() : null, StrT(args[0].T));
            case "LOWER": return new CE(f => a0(f) is { } v ? Types.ToStr(v).ToLowerInvariant() : null, StrT(args[0].T));
                                                case "STR":
                {
                    var len = args.Count > 1 ? args[1].Ev : null; var dec = args.Count > 2 ? args[2].Ev : null;
                    return new CE(f =>
                    {
                        if (a0(f) is not { } v) return null;
                        int l = len?.Invoke(f) is { } x ? Convert.ToInt32(x, Inv) : 10, d = dec?.Invoke(f) is { } y ? Convert.ToInt32(y, Inv) : 0;
                        var s = Math.Round(Convert.ToDouble(v, Inv), d, MidpointRounding.AwayFromZero).ToString("F" + d, Inv);
                        return s.Length > l ? new string('*', l) : s.PadLeft(l);
                    }, DT.VarChar(10));
                }
            case "ABS":
                return new CE(f => a0(f) switch { null => null, int i => Math.Abs(i), long l => Math.Abs(l), decimal d => Math.Abs(d), double d => Math.Abs(d), var v => Conv(Math.Abs(Convert.ToDecimal(v, Inv)), A(0).T) }, A(0).T);
                        case "FLOOR" or "CEILING":
                {
                    var t = A(0).T.T == SqlType.Decimal ? Types.Dec(A(0).T.Prec, 0) : A(0).T.IsString ? DT.Float : A(0).T;
                    bool fl = name == "FLOOR";
                    return new CE(f => a0(f) switch
                    {
                        null => null, double d => fl ? Math.Floor(d) : Math.Ceiling(d), float d => (float)(fl ? Math.Floor(d) : Math.Ceiling(d)),
                        var v => Conv((decimal)Types.Convert(v, Types.Dec(38, 10) with { Prec = 0 })! is var m && fl ? Math.Floor(m) : Math.Ceiling(m), t)
                    }, t);
                }
            case "ROUND":
                {
                    var n = args[1].Ev; var trunc = args.Count > 2 ? args[2].Ev : null;
                    var t = A(0).T.IsInteger ? A(0).T : A(0).T.T == SqlType.Decimal ? Types.Dec(Math.Min(38, A(0).T.Prec + 1), A(0).T.Scale) : A(0).T.IsString ? DT.Float : A(0).T;
                    return new CE(f =>
                    {
                        if (a0(f) is not { } v || n(f) is not { } k) return null;
                        int d = Convert.ToInt32(k, Inv); bool tr = trunc?.Invoke(f) is { } tv && Convert.ToInt32(tv, Inv) != 0;
                        if (v is double or float)
                        {
                            double x = Convert.ToDouble(v, Inv), m = Math.Pow(10, d);
                            double r = tr ? Math.Truncate(x * m) / m : d >= 0 ? Math.Round(x, Math.Min(d, 15), MidpointRounding.AwayFromZero) : Math.Round(x * m, MidpointRounding.AwayFromZero) / m;
                            return Conv(r, t);
                        }
                        decimal y = Convert.ToDecimal(v is string s ? Types.Convert(s, DT.Float) : v, Inv), mm = (decimal)Math.Pow(10, d);
                        decimal rr = tr ? Math.Truncate(y * mm) / mm : d >= 0 ? Math.Round(y, Math.Min(d, 28), MidpointRounding.AwayFromZero) : Math.Round(y * mm, MidpointRounding.AwayFromZero) / mm;
                        return Conv(rr, t);
                    }, t);
                }
                                                            case "YEAR" or "MONTH" or "DAY":
                return new CE(f => a0(f) is { } v ? (Types.Convert(v, DT.DateTime) is DateTime d ? (name == "YEAR" ? d.Year : name == "MONTH" ? d.Month : d.Day) : null) : null, DT.Int);
            case "DATEPART":
                {
                    var part = DatePart(0); var d1 = args[1].Ev;
                    return new CE(f => d1(f) is { } v ? PartOf(part, (DateTime)Types.Convert(v, DT.DateTime)!) : null, DT.Int);
                }
            case "DATEADD":
                {
                    var part = DatePart(0); var n = args[1].Ev; var d1 = args[2].Ev;
                    var t = args[2].T.IsDate ? args[2].T : DT.DateTime;
                    return new CE(f =>
                    {
                        if (n(f) is not { } k || d1(f) is not { } v) return null;
                        var d = (DateTime)Types.Convert(v, t)!; var x = Convert.ToDouble(k, Inv); int i = (int)Math.Truncate(x);
                        // Any part name not listed, including a misspelled one, adds days. SQL
                        // Server rejects a datepart it does not recognize.
                        d = part switch
                        {
                            "year" or "yy" or "yyyy" => d.AddYears(i), "quarter" or "qq" or "q" => d.AddMonths(3 * i), "month" or "mm" or "m" => d.AddMonths(i),
                            "week" or "wk" or "ww" => d.AddDays(7 * i), "hour" or "hh" => d.AddHours(i), "minute" or "mi" or "n" => d.AddMinutes(i),
                            "second" or "ss" or "s" => d.AddSeconds(i), "millisecond" or "ms" => d.AddMilliseconds(i), _ => d.AddDays(i)
                        };
                        return Types.Convert(d, t);
                    }, t);
                }
            case "DATEDIFF":
                {
                    var part = DatePart(0); var a = args[1].Ev; var b = args[2].Ev;
                    return new CE(f =>
                    {
                        if (a(f) is not { } x || b(f) is not { } y) return null;
                        DateTime p = (DateTime)Types.Convert(x, DT.DateTime)!, q = (DateTime)Types.Convert(y, DT.DateTime)!;
                        // As in DATEADD, an unlisted part name counts day boundaries instead of
                        // raising the error SQL Server gives for an unknown datepart.
                        long r = part switch
                        {
                            "year" or "yy" or "yyyy" => q.Year - p.Year, "quarter" or "qq" or "q" => (q.Year - p.Year) * 4 + (q.Month - 1) / 3 - (p.Month - 1) / 3,
                            "month" or "mm" or "m" => (q.Year - p.Year) * 12 + q.Month - p.Month,
                            "week" or "wk" or "ww" => ((q.Date - p.Date).Days + (int)p.DayOfWeek - (int)q.DayOfWeek) / 7,
                            "hour" or "hh" => (long)Math.Floor((q - p.Date).TotalHours) - (long)Math.Floor((p - p.Date).TotalHours),
                            "minute" or "mi" or "n" => Trunc(q, TimeSpan.TicksPerMinute) - Trunc(p, TimeSpan.TicksPerMinute),
                            "second" or "ss" or "s" => Trunc(q, TimeSpan.TicksPerSecond) - Trunc(p, TimeSpan.TicksPerSecond),
                            "millisecond" or "ms" => Trunc(q, TimeSpan.TicksPerMillisecond) - Trunc(p, TimeSpan.TicksPerMillisecond),
                            _ => (q.Date - p.Date).Days
                        };
                        if (r is > int.MaxValue or < int.MinValue) throw new SqlError(535, "The datediff function resulted in an overflow.");
                        return (int)r;
                    }, DT.Int);
                }
                    }
        var udf = new SchemaObjectName();
        udf.Identifiers.Add(fc!.FunctionName);
        return UserFunction(udf, ps, sc);
    }

    static long Trunc(DateTime d, long unit) => d.Ticks / unit;

    /// <summary>
    /// Week and weekday are computed as if SET DATEFIRST were 7 (Sunday first), whatever the
    /// session sets. Parts SQL Server accepts, such as iso_week, microsecond and nanosecond, raise
    /// error 155 here.
    /// </summary>
    static int PartOf(string part, DateTime d) => part switch
    {
        "year" or "yy" or "yyyy" => d.Year, "quarter" or "qq" or "q" => (d.Month - 1) / 3 + 1, "month" or "mm" or "m" => d.Month,
        "dayofyear" or "dy" or "y" => d.DayOfYear, "day" or "dd" or "d" => d.Day, "week" or "wk" or "ww" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1,
        "weekday" or "dw" => (int)d.DayOfWeek + 1, "hour" or "hh" => d.Hour, "minute" or "mi" or "n" => d.Minute, "second" or "ss" or "s" => d.Second,
        "millisecond" or "ms" => d.Millisecond, _ => throw new SqlError(155, $"'{part}' is not a recognized datepart option.")
    };

    CE Aggregate(string name, FunctionCall fc, Scope? sc)
    {
        if (sc == null) throw new SqlError(147, "An aggregate may not appear outside of a query.");
        sc.HasAgg = true;
        bool distinct = fc.UniqueRowFilter == UniqueRowFilter.Distinct;
        var p0 = fc.Parameters[0];
        bool star = p0 is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard };
        var arg = star ? new CE(_ => 1, DT.Int) : Scalar(p0, sc);
        IEnumerable<object> Values(Frame f)
        {
            var inner = new Frame(NoRow, f.Outer);
            IEnumerable<object> vs = (f.Group ?? []).Select(r => { inner.Row = r; return arg.Ev(inner); }).Where(v => v != null).Select(v => v!).ToList();
            return distinct ? vs.GroupBy(Types.KeyText).Select(g => g.First()).ToList() : vs;
        }
        var at = arg.T;
        switch (name)
        {
            case "COUNT": return new CE(f => Values(f).Count(), DT.Int);
            case "MIN" or "MAX":
                {
                    bool max = name == "MAX";
                    return new CE(f =>
                    {
                        object? best = null;
                        foreach (var v in Values(f)) if (best == null || (Types.Compare(v, best) is var c && (max ? c > 0 : c < 0))) best = v;
                        return best;
                    }, at);
                }
            case "SUM" or "AVG":
                {
                    DT t = at.T switch
                    {
                        SqlType.TinyInt or SqlType.SmallInt or SqlType.Int or SqlType.Bit => DT.Int, SqlType.BigInt => DT.BigInt,
                        SqlType.Decimal => Types.Dec(38, name == "AVG" ? Math.Max(6, (int)at.Scale) : at.Scale), SqlType.Money => at,
                        _ => DT.Float
                    };
                    bool avg = name == "AVG";
                    return new CE(f =>
                    {
                        var vs = Values(f).ToList();
                        if (vs.Count == 0) return null;
                        if (t.T == SqlType.Float) { var s = vs.Sum(v => (double)Types.Convert(v, DT.Float)!); return avg ? s / vs.Count : s; }
                        if (t.IsInteger)
                        {
                            long s = 0;
                            try { foreach (var v in vs) s = checked(s + (long)Types.Convert(v, DT.BigInt)!); }
                            catch (OverflowException) { throw new SqlError(8115, "Arithmetic overflow error converting expression to data type bigint."); }
                            return Types.Convert(avg ? s / vs.Count : s, t);
                        }
                        var d = vs.Sum(v => (decimal)Types.Convert(v, Types.Dec(38, 10) with { Prec = 0 })!);
                        return Types.Convert(avg ? d / vs.Count : d, t);
                    }, t);
                }
        }
        throw new SqlError(195, $"'{name}' is not a recognized built-in function name.");
    }
}

static class NameExt
{
    public static SchemaObjectName With(this SchemaObjectName n, IList<Identifier> prefix, Identifier last)
    {
        foreach (var i in prefix) n.Identifiers.Add(i);
        n.Identifiers.Add(last);
        return n;
    }
}
