// Stand-in for SQL Server: compiles and runs queries (SELECT, UNION, joins, derived tables, views, table-valued functions).
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn.EngineImpl;

/// <summary>A compiled query: its result columns and a producer of rows given the outer frame.</summary>
sealed class CQ(List<(string Name, DT T)> cols, Func<Frame?, IEnumerable<object?[]>> run)
{
    public readonly List<(string Name, DT T)> Cols = cols;
    public readonly Func<Frame?, IEnumerable<object?[]>> Run = run;
}

delegate IEnumerable<object?[]> Producer(Frame ctx);

partial class Exec
{
    public CQ Query(QueryExpression q, Scope? outer, List<SelectSetVariable>? assign = null)
    {
        switch (q)
        {
            case QuerySpecification qs: return Spec(qs, outer, assign);
            case QueryParenthesisExpression p:
                {
                    var inner = Query(p.QueryExpression, outer);
                    return Ordered(inner, p.OrderByClause, p.OffsetClause, outer);
                }
            case BinaryQueryExpression b:
                {
                    var l = Query(b.FirstQueryExpression, outer); var r = Query(b.SecondQueryExpression, outer);
                    if (l.Cols.Count != r.Cols.Count)
                        throw new SqlError(205, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.");
                    var cols = l.Cols.Select((c, i) => (c.Name, Types.Higher(c.T, r.Cols[i].T))).ToList();
                    var kind = b.BinaryQueryExpressionType; bool all = b.All;
                    IEnumerable<object?[]> Run(Frame? f)
                    {
                        var a = l.Run(f).Select(x => Cast(x, cols)).ToList(); var c = r.Run(f).Select(x => Cast(x, cols)).ToList();
                        // SQL Server runs INTERSECT and EXCEPT, but this stub rejects them. The
                        // error is raised only when the combined query is run, not when it is
                        // compiled.
                        if (kind != BinaryQueryExpressionType.Union) throw new SqlError(102, "INTERSECT and EXCEPT are not supported by the stand-in.");
                        return all ? a.Concat(c) : Distinct(a.Concat(c));
                    }
                    return Ordered(new CQ(cols, Run), b.OrderByClause, b.OffsetClause, outer);
                }
            default: throw new SqlError(102, $"Unsupported query: {q.GetType().Name}.");
        }
    }

    static object?[] Cast(object?[] row, List<(string Name, DT T)> cols)
    {
        var r = new object?[row.Length];
        for (int i = 0; i < row.Length; i++) r[i] = Conv(row[i], cols[i].T);
        return r;
    }

    static string RowKey(object?[] r) => string.Join("\u0001", r.Select(Types.KeyText));
    static IEnumerable<object?[]> Distinct(IEnumerable<object?[]> rows) => rows.GroupBy(RowKey).Select(g => g.First());

    /// <summary>ORDER BY / OFFSET over a UNION or parenthesized query: by output column names or ordinals.</summary>
    CQ Ordered(CQ q, OrderByClause? ob, OffsetClause? off, Scope? outer)
    {
        if (ob == null && off == null) return q;
        var keys = (ob?.OrderByElements ?? []).Select(o =>
        {
            int idx = OutputIndex(o.Expression, q.Cols);
            if (idx < 0) throw new SqlError(104, "ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.");
            return (idx, desc: o.SortOrder == SortOrder.Descending);
        }).ToList();
        var (skip, take) = (off?.OffsetExpression == null ? null : Scalar(off.OffsetExpression, outer), off?.FetchExpression == null ? null : Scalar(off.FetchExpression, outer));
        return new CQ(q.Cols, f =>
        {
            var rows = q.Run(f).ToList();
            rows.Sort((a, b) => CompareKeys(keys.Select(k => (a[k.idx], b[k.idx], k.desc))));
            return Page(rows, skip, take, f);
        });
    }

    static int OutputIndex(ScalarExpression e, List<(string Name, DT T)> cols)
    {
        if (e is IntegerLiteral il) return int.Parse(il.Value) - 1;
        if (e is ColumnReferenceExpression c && c.MultiPartIdentifier?.Identifiers.Count == 1)
            return cols.FindIndex(x => x.Name.Equals(c.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase));
        return -1;
    }

    static int CompareKeys(IEnumerable<(object? a, object? b, bool desc)> keys)
    {
        foreach (var (a, b, desc) in keys)
        {
            int c = a == null ? (b == null ? 0 : -1) : b == null ? 1 : Types.Compare(a, b);
            if (c != 0) return desc ? -c : c;
        }
        return 0;
    }

    IEnumerable<object?[]> Page(List<object?[]> rows, CE? skip, CE? take, Frame? f)
    {
        var fr = f ?? new Frame(NoRow, null);
        IEnumerable<object?[]> r = rows;
        if (skip != null)
        {
            var n = Convert.ToInt64(skip.Ev(fr) ?? 0L);
            if (n < 0) throw new SqlError(10742, "The offset specified in a OFFSET clause may not be negative.");
            r = r.Skip((int)Math.Min(n, int.MaxValue));
        }
        if (take != null)
        {
            var n = Convert.ToInt64(take.Ev(fr) ?? 0L);
            if (n <= 0) throw new SqlError(10744, "The number of rows provided for a FETCH clause must be greater then zero.");
            r = r.Take((int)Math.Min(n, int.MaxValue));
        }
        return r;
    }

    CQ Spec(QuerySpecification qs, Scope? outer, List<SelectSetVariable>? assign)
    {
        var sc = new Scope(outer);
        Producer? from = null;
        foreach (var tr in qs.FromClause?.TableReferences ?? [])
        {
            var p = From(tr, sc);
            if (from == null) from = p;
            else
            {
                from = Join(from, p, null, QualifiedJoinType.Inner, false);
            }
        }
        var where = qs.WhereClause?.SearchCondition is { } wc ? Bool(wc, sc) : null;
        // select list
        var cols = new List<(string Name, DT T)>();
        var evs = new List<Ev>();
        var sets = new List<(Var V, CE E, AssignmentKind K)>();
        foreach (var el in qs.SelectElements)
        {
            switch (el)
            {
                case SelectStarExpression star:
                    {
                        var q = star.Qualifier?.Identifiers;
                        var srcs = q == null ? sc.Srcs : sc.Srcs.Where(s => (s.Alias ?? s.TableName)?.Equals(q[^1].Value, StringComparison.OrdinalIgnoreCase) == true).ToList();
                        if (q != null && srcs.Count == 0) throw new SqlError(4104, $"The multi-part identifier \"{string.Join(".", q.Select(i => i.Value))}\" could not be bound.");
                        if (sc.Srcs.Count == 0) throw new SqlError(263, "Must specify table to select from.");
                        foreach (var s in srcs)
                            for (int i = 0; i < s.Cols.Count; i++) { int k = s.Off + i; cols.Add(s.Cols[i]); evs.Add(f => f.Row[k]); }
                        break;
                    }
                case SelectScalarExpression se:
                    {
                        var ce = Scalar(se.Expression, sc);
                        cols.Add((se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression ? ce.Name ?? "" : ""), ce.T));
                        evs.Add(ce.Ev);
                        break;
                    }
                case SelectSetVariable sv:
                    {
                        var v = GetVar(sv.Variable.Name);
                        sets.Add((v, Scalar(sv.Expression, sc), sv.AssignmentKind));
                        break;
                    }
            }
        }
        if (sets.Count > 0 && evs.Count > 0) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
        var groups = qs.GroupByClause?.GroupingSpecifications.Select(g => g is ExpressionGroupingSpecification eg ? Scalar(eg.Expression, sc)
            : throw new SqlError(102, "Unsupported GROUP BY.")).ToList();
        var having = qs.HavingClause?.SearchCondition is { } hc ? Bool(hc, sc) : null;
        var order = (qs.OrderByClause?.OrderByElements ?? []).Select(o =>
        {
            int idx = OutputIndex(o.Expression, cols);
            if (o.Expression is IntegerLiteral && (idx < 0 || idx >= cols.Count)) throw new SqlError(108, $"The ORDER BY position number {idx + 1} is out of range of the number of items in the select list.");
            return (idx, ev: idx >= 0 ? null : Scalar(o.Expression, sc).Ev, desc: o.SortOrder == SortOrder.Descending);
        }).ToList();
        bool grouped = sc.HasAgg || groups != null;
        bool distinct = qs.UniqueRowFilter == UniqueRowFilter.Distinct;
        var top = qs.TopRowFilter?.Expression is { } te ? Scalar(te, outer) : null;
        bool percent = qs.TopRowFilter?.Percent == true;
        var (skip, take) = (qs.OffsetClause?.OffsetExpression is { } oe ? Scalar(oe, outer) : null, qs.OffsetClause?.FetchExpression is { } fe ? Scalar(fe, outer) : null);
        int width = sc.Width;

        IEnumerable<object?[]> Run(Frame? outerF)
        {
            var ctx = new Frame(new object?[width], outerF);
            IEnumerable<object?[]> rows = from == null ? [new object?[width]] : from(ctx);
            if (where != null) rows = rows.Where(r => where(new Frame(r, outerF)) == true);
            List<Frame> frames;
            if (grouped)
            {
                var list = rows.ToList();
                frames = [];
                if (groups == null) frames.Add(new Frame(list.Count > 0 ? list[0] : new object?[width], outerF, list));
                else
                {
                    var probe = new Frame(NoRow, outerF);
                    foreach (var g in list.GroupBy(r => { probe.Row = r; return string.Join("\u0001", groups.Select(x => Types.KeyText(x.Ev(probe)))); }))
                        frames.Add(new Frame(g.First(), outerF, g.ToList()));
                }
                if (having != null) frames = frames.Where(f => having(f) == true).ToList();
            }
            else frames = rows.Select(r => new Frame(r, outerF)).ToList();

            if (sets.Count > 0)
            {
                foreach (var f in frames)
                    foreach (var (v, e, k) in sets)
                    {
                        var val = e.Ev(f);
                        if (k != AssignmentKind.Equals && v.V != null && val != null)
                            val = Arith(k switch { AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
                                AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, _ => BinaryExpressionType.Divide }, v.V, val, v.T);
                        v.V = Types.Convert(val, v.T);
                    }
                RowCount = frames.Count;
                return [];
            }
            var outRows = new List<(object?[] Vals, object?[] Keys)>();
            foreach (var f in frames)
            {
                var vals = new object?[evs.Count];
                for (int i = 0; i < evs.Count; i++) vals[i] = evs[i](f);
                var keys = new object?[order.Count];
                for (int i = 0; i < order.Count; i++) keys[i] = order[i].idx >= 0 ? vals[order[i].idx] : order[i].ev!(f);
                outRows.Add((vals, keys));
            }
            if (distinct) outRows = outRows.GroupBy(r => RowKey(r.Vals)).Select(g => g.First()).ToList();
            if (order.Count > 0)
            {
                var sorted = outRows.Select((r, i) => (r, i)).ToList();
                // SQL Server promises no order among rows whose sort keys are equal. Here the
                // original index breaks ties, so equal rows keep the order they had after FROM,
                // WHERE, grouping and DISTINCT.
                sorted.Sort((a, b) => CompareKeys(order.Select((o, k) => (a.r.Keys[k], b.r.Keys[k], o.desc))) is var c && c != 0 ? c : a.i.CompareTo(b.i));
                outRows = sorted.Select(x => x.r).ToList();
            }
            var result = outRows.Select(r => r.Vals).ToList();
            if (top != null)
            {
                var n = Convert.ToDouble(top.Ev(outerF ?? new Frame(NoRow, null)) ?? 0);
                if (percent) n = Math.Ceiling(result.Count * n / 100);
                // SQL Server raises an error for a negative TOP count, but this stub clamps it to
                // zero and returns no rows. Counts above int.MaxValue are capped.
                return result.Take((int)Math.Max(0, Math.Min(n, int.MaxValue)));
            }
            return Page(result, skip, take, outerF);
        }
        return new CQ(cols, Run);
    }

    /// <summary>Adds a FROM item's sources to the scope and returns its producer.</summary>
    Producer From(TableReference tr, Scope sc)
    {
        switch (tr)
        {
            case QualifiedJoin j:
                {
                    var l = From(j.FirstTableReference, sc); var r = From(j.SecondTableReference, sc);
                    return Join(l, r, Bool(j.SearchCondition, sc), j.QualifiedJoinType, false);
                }
            case UnqualifiedJoin u:
                {
                    var l = From(u.FirstTableReference, sc); var r = From(u.SecondTableReference, sc);
                    return Join(l, r, null, u.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply ? QualifiedJoinType.LeftOuter : QualifiedJoinType.Inner,
                        u.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin);
                }
            case JoinParenthesisTableReference jp: return From(jp.Join, sc);
            case NamedTableReference nt:
                {
                    var obj = Resolve(nt.SchemaObject, out var tdb);
                    var alias = nt.Alias?.Value;
                    if (obj is Table t) return TableSrc(t, alias, sc);
                    if (obj is Routine { Def: ViewStatementBody } v)
                    {
                        var vs = (ViewStatementBody)v.Def;
                        var q = InDb(v.Db, [], x => x.Query(vs.SelectStatement.QueryExpression, null));
                        var names = vs.Columns?.Count > 0 ? vs.Columns.Select(c => c.Value).ToList() : null;
                        return RowsSrc(q.Cols.Select((c, i) => (names?[i] ?? c.Name, c.T)).ToList(), alias, v.Name, sc, f => q.Run(null));
                    }
                    throw new SqlError(208, $"Invalid object name '{NameText(nt.SchemaObject)}'.");
                }
            case VariableTableReference vt:
                {
                    var v = GetVar(vt.Variable.Name);
                    if (v.Tab == null) throw new SqlError(1087, $"Must declare the table variable \"{vt.Variable.Name}\".");
                    return TableSrc(v.Tab, vt.Alias?.Value ?? vt.Variable.Name, sc);
                }
            case QueryDerivedTable dt:
                {
                    var q = Query(dt.QueryExpression, sc);
                    var names = dt.Columns?.Count > 0 ? dt.Columns.Select(c => c.Value).ToList() : null;
                    return RowsSrc(q.Cols.Select((c, i) => (names?[i] ?? c.Name, c.T)).ToList(), dt.Alias?.Value, null, sc, f => q.Run(f));
                }
            case SchemaObjectFunctionTableReference fr:
                {
                    var (cols, run) = TableFunction(fr.SchemaObject, fr.Parameters, sc);
                    return RowsSrc(cols, fr.Alias?.Value, fr.SchemaObject.BaseIdentifier.Value, sc, run);
                }
            default: throw new SqlError(102, $"Unsupported FROM item: {tr.GetType().Name}.");
        }
    }

    Producer TableSrc(Table t, string? alias, Scope sc)
    {
        var src = new Src { Alias = alias, TableName = t.Name, Cols = t.Cols.Select(c => (c.Name, c.Type)).ToList(), Off = sc.Width, Table = t };
        sc.Srcs.Add(src); sc.Width += src.Width;
        int off = src.Off, n = t.Cols.Count;
        return ctx => t.Rows.ToArray().Select(r =>
        {
            var a = new object?[sc.Width];
            Array.Copy(r, 0, a, off, n);
            a[off + n] = r;
            return a;
        });
    }

    Producer RowsSrc(List<(string, DT)> cols, string? alias, string? name, Scope sc, Func<Frame, IEnumerable<object?[]>> rows)
    {
        var src = new Src { Alias = alias, TableName = name, Cols = cols, Off = sc.Width };
        sc.Srcs.Add(src); sc.Width += src.Width;
        int off = src.Off, n = cols.Count;
        return ctx => rows(ctx).ToList().Select(r =>
        {
            var a = new object?[sc.Width];
            Array.Copy(r, 0, a, off, n);
            return a;
        });
    }

    /// <summary>Nested-loop join; only APPLY (lateral) evaluates the right side once per left row.</summary>
    static Producer Join(Producer l, Producer r, Pred? on, QualifiedJoinType kind, bool lateral)
    {
        if (kind == QualifiedJoinType.RightOuter)
            return ctx => JoinRows(r, l, on, true, ctx, false);
        if (kind == QualifiedJoinType.FullOuter) throw new SqlError(102, "FULL OUTER JOIN is not supported.");
        return ctx => JoinRows(l, r, on, kind == QualifiedJoinType.LeftOuter, ctx, lateral);
    }

    static IEnumerable<object?[]> JoinRows(Producer first, Producer second, Pred? on, bool keep, Frame ctx, bool lateral)
    {
        var fixedRows = lateral ? null : second(ctx).ToList();
        foreach (var a in first(ctx))
        {
            bool hit = false;
            foreach (var b in fixedRows ?? second(new Frame(a, ctx.Outer)))
            {
                var m = new object?[Math.Max(a.Length, b.Length)];
                for (int i = 0; i < m.Length; i++) m[i] = (i < a.Length ? a[i] : null) ?? (i < b.Length ? b[i] : null);
                if (on == null || on(new Frame(m, ctx.Outer)) == true) { hit = true; yield return m; }
            }
            if (keep && !hit) yield return a;
        }
    }

    static string NameText(SchemaObjectName n) => string.Join(".", n.Identifiers.Select(i => i.Value));

    /// <summary>Finds a table, view or routine; temp tables (#x) live in the session.</summary>
    public object? Resolve(SchemaObjectName n, out string db, bool throwIfMissing = false)
    {
        db = n.DatabaseIdentifier?.Value ?? Db;
        var name = n.BaseIdentifier.Value;
        if (name.StartsWith('#')) return S.Temp.TryGetValue(name, out var tt) ? tt : throwIfMissing ? throw new SqlError(208, $"Invalid object name '{NameText(n)}'.") : null;
        if (!S.E.Dbs.TryGetValue(db, out var d))
            throw n.DatabaseIdentifier != null ? new SqlError(208, $"Invalid object name '{NameText(n)}'.") : new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
        if (d.Objects.TryGetValue(name, out var o)) return o;
        if (throwIfMissing) throw new SqlError(208, $"Invalid object name '{NameText(n)}'.");
        return null;
    }

    /// <summary>Runs something with another current database and variable set (views, functions, procedures).</summary>
    T InDb<T>(string db, Dictionary<string, Var> vars, Func<Exec, T> f)
    {
        if (Depth > 32) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        return f(new Exec(S, db, []) { Vars = vars, Depth = Depth + 1 });
    }

    (List<(string, DT)> Cols, Func<Frame, IEnumerable<object?[]>> Run) TableFunction(SchemaObjectName n, IList<ScalarExpression> args, Scope? sc)
    {
        if (Resolve(n, out _) is not Routine { Def: FunctionStatementBody fn } r || fn.ReturnType is ScalarFunctionReturnType)
            throw new SqlError(208, $"Invalid object name '{NameText(n)}'.");
        var argEvs = args.Select(a => Scalar(a, sc)).ToList();
        var (vars, pvars) = Params(fn.Parameters, argEvs.Count, NameText(n));
        if (fn.ReturnType is SelectFunctionReturnType sel)
        {
            var q = InDb(r.Db, vars, x => x.Query(sel.SelectStatement.QueryExpression, null));
            return (q.Cols, f => { Bind(pvars, argEvs, f); return q.Run(null).ToList(); });
        }
        var tv = (TableValuedFunctionReturnType)fn.ReturnType;
        var cols = TableCols(tv.DeclareTableVariableBody.Definition);
        return (cols.Select(c => (c.Name, c.Type)).ToList(), f =>
        {
            var vs = Params(fn.Parameters, argEvs.Count, NameText(n));
            Bind(vs.List, argEvs, f);
            var t = new Table(tv.DeclareTableVariableBody.VariableName.Value, TableCols(tv.DeclareTableVariableBody.Definition));
            vs.Vars[tv.DeclareTableVariableBody.VariableName.Value] = new Var(DT.Int) { Tab = t };
            InDb(r.Db, vs.Vars, x => { x.Block(fn.StatementList.Statements); return 0; });
            return t.Rows;
        });
    }

    (Dictionary<string, Var> Vars, List<(Var V, ScalarExpression? Def)> List) Params(IList<ProcedureParameter> ps, int given, string name)
    {
        var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        var list = new List<(Var, ScalarExpression?)>();
        foreach (var p in ps)
        {
            var v = new Var(Types.FromRef(p.DataType));
            vars[p.VariableName.Value] = v;
            list.Add((v, p.Value));
        }
        if (given > ps.Count) throw new SqlError(8144, $"Procedure or function {name} has too many arguments specified.");
        return (vars, list);
    }

    void Bind(List<(Var V, ScalarExpression? Def)> pvars, List<CE> args, Frame f)
    {
        for (int i = 0; i < pvars.Count; i++)
        {
            var (v, def) = pvars[i];
            // In SQL Server, a function call must pass DEFAULT for each parameter it leaves out,
            // or error 313 follows. This stub instead fills missing trailing arguments from the
            // parameter defaults, and raises 313 only when such a parameter has no default.
            if (i < args.Count) v.V = Types.Convert(args[i].Ev(f), v.T);
            else if (def != null) v.V = Types.Convert(Scalar(def, null).Ev(f), v.T);
            else throw new SqlError(313, "An insufficient number of arguments were supplied for the procedure or function.");
        }
    }

    CE UserFunction(SchemaObjectName n, IList<ScalarExpression> args, Scope? sc)
    {
        var o = Resolve(n, out _);
        if (o is not Routine { Def: FunctionStatementBody fn } r || fn.ReturnType is not ScalarFunctionReturnType rt)
            throw n.Identifiers.Count == 1 ? new SqlError(195, $"'{n.BaseIdentifier.Value}' is not a recognized built-in function name.")
                : new SqlError(4121, $"Cannot find either column \"{n.Identifiers[0].Value}\" or the user-defined function or aggregate \"{NameText(n)}\", or the name is ambiguous.");
        var argEvs = args.Select(a => Scalar(a, sc)).ToList();
        var t = Types.FromRef(rt.DataType);
        return new CE(f =>
        {
            var (vars, list) = Params(fn.Parameters, argEvs.Count, NameText(n));
            Bind(list, argEvs, f);
            return InDb(r.Db, vars, x => { x.Block(fn.StatementList.Statements); return Types.Convert(x.Returned, t); });
        }, t);
    }
}
