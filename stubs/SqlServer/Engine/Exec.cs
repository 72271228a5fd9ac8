// Stand-in for SQL Server: runs T-SQL statements (DML, DDL, control flow, procedures, USE, BACKUP, DBCC).
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn.EngineImpl;

enum Flow { Next, Break, Continue, Return }

partial class Exec(Session s, string db, List<ExecResult> output)
{
    public readonly Session S = s;
    public string Db = db;
    public readonly List<ExecResult> Out = output;
    public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public int RowCount, Depth;
    public object? Returned;
    static readonly Frame Top = new([], null);

    Var GetVar(string name) => Vars.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");

    public void RunBatchText(string sql)
    {
        var parser = new TSql160Parser(true);
        var tree = parser.Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0)
        {
            var e = errors[0];
            Out.Add(new ErrorResult(102, 15, 1, e.Message, e.Line));
            return;
        }
        var keep = new Dictionary<string, Var>(Vars, StringComparer.OrdinalIgnoreCase);
        // Each GO batch in the text runs in turn here. SQL Server itself does not treat GO as a
        // separator; only client tools split on it.
        foreach (var batch in ((TSqlScript)tree).Batches)
        {
            Vars = new Dictionary<string, Var>(keep, StringComparer.OrdinalIgnoreCase);
            keep.Clear();
            foreach (var st in batch.Statements)
            {
                try
                {
                    if (Stmt(st) == Flow.Return) break;
                }
                catch (SqlError e)
                {
                    // Any error ends the whole text here, later GO batches included. SQL Server
                    // ends only the failing statement for errors such as a duplicate key (2627) or
                    // NULL into a non-null column (515), then runs the rest of the batch.
                    Out.Add(new ErrorResult(e.Number, 16, 1, e.Message, st.StartLine));
                    return;
                }
                catch (Exception e)
                {
                    Out.Add(new ErrorResult(50000, 16, 1, "Stand-in engine error: " + e.Message, st.StartLine));
                    return;
                }
            }
        }
    }

    public Flow Block(IEnumerable<TSqlStatement> sts)
    {
        foreach (var st in sts)
        {
            var f = Stmt(st);
            if (f != Flow.Next) return f;
        }
        return Flow.Next;
    }

    void Count(int n)
    {
        RowCount = n;
        Out.Add(new RowsAffected(S.NoCount ? null : n));
    }

    static ColumnInfo Info(string name, DT t)
    {
        t = Norm(t);
        return new ColumnInfo(name, t.T, t.Len, t.Prec, t.Scale, true);
    }

    static DT Norm(DT t) => t.T == SqlType.Decimal && t.Prec == 0 ? Types.Dec(38, 10) : t.IsString && t.Len == 0 ? t with { Len = 1 } : t;

    Flow Stmt(TSqlStatement st)
    {
        switch (st)
        {
            case SelectStatement sel: Select(sel); break;
            case InsertStatement ins: Insert(ins.InsertSpecification); break;
            case UpdateStatement up: Update(up.UpdateSpecification); break;
            case DeleteStatement del: Delete(del.DeleteSpecification); break;
            case DeclareVariableStatement dv:
                foreach (var d in dv.Declarations)
                {
                    var v = new Var(Types.FromRef(d.DataType));
                    if (d.Value != null) v.V = Types.Convert(Scalar(d.Value, null).Ev(Top), v.T);
                    Vars[d.VariableName.Value] = v;
                }
                break;
            case DeclareTableVariableStatement dt:
                Vars[dt.Body.VariableName.Value] = new Var(DT.Int) { Tab = MakeTable(dt.Body.VariableName.Value, dt.Body.Definition) };
                break;
            case SetVariableStatement sv:
                {
                    var v = GetVar(sv.Variable.Name);
                    var val = Scalar(sv.Expression, null).Ev(Top);
                    if (sv.AssignmentKind != AssignmentKind.Equals && v.V != null && val != null)
                        val = Arith(sv.AssignmentKind switch
                        {
                            AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
                            AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, _ => BinaryExpressionType.Divide
                        }, v.V, val, v.T);
                    else if (sv.AssignmentKind != AssignmentKind.Equals) val = null;
                    v.V = Types.Convert(val, v.T);
                    break;
                }
            case IfStatement ifs:
                if (Bool(ifs.Predicate, null)(Top) == true) return Stmt(ifs.ThenStatement);
                if (ifs.ElseStatement != null) return Stmt(ifs.ElseStatement);
                break;
            case WhileStatement w:
                {
                    var p = Bool(w.Predicate, null);
                    while (p(Top) == true)
                    {
                        var f = Stmt(w.Statement);
                        if (f == Flow.Break) break;
                        if (f == Flow.Return) return f;
                    }
                    break;
                }
            case BeginEndBlockStatement be: return Block(be.StatementList.Statements);
            case BreakStatement: return Flow.Break;
            case ContinueStatement: return Flow.Continue;
            case ReturnStatement r:
                Returned = r.Expression == null ? null : Scalar(r.Expression, null).Ev(Top);
                return Flow.Return;
            case PredicateSetStatement ps:
                if (ps.Options.HasFlag(SetOptions.NoCount)) S.NoCount = ps.IsOn;
                break;
            case SetIdentityInsertStatement sii:
                if (Resolve(sii.Table, out _, true) is Table it) { if (sii.IsOn) IdentityInsert.Add(it); else IdentityInsert.Remove(it); }
                break;
            // These statements are accepted and do nothing: PRINT sends no message, CREATE INDEX
            // builds nothing and ROLLBACK undoes no change. In SQL Server a rollback reverts the
            // transaction's writes.
            case PrintStatement: case CreateIndexStatement: case SetCommandStatement: case BeginTransactionStatement: case CommitTransactionStatement: case RollbackTransactionStatement:
            case SetTransactionIsolationLevelStatement: case SetOnOffStatement: case GrantStatement:
                break;
            case ExecuteStatement ex: Execute(ex.ExecuteSpecification); break;
            case UseStatement u:
                {
                    var name = u.DatabaseName.Value;
                    if (!S.E.Dbs.TryGetValue(name, out var d)) throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
                    var old = S.Database;
                    S.Database = Db = d.Name;
                    Out.Add(new DatabaseChanged(old, d.Name));
                    break;
                }
            case CreateTableStatement ct:
                {
                    var t = MakeTable(ct.SchemaObjectName.BaseIdentifier.Value, ct.Definition);
                    if (t.Name.StartsWith('#'))
                    {
                        if (!S.Temp.TryAdd(t.Name, t)) throw new SqlError(2714, $"There is already an object named '{t.Name}' in the database.");
                    }
                    else AddObject(ct.SchemaObjectName, t, false);
                    break;
                }
            // ALTER VIEW, ALTER FUNCTION or ALTER PROCEDURE on a name that does not exist creates
            // it here, whereas SQL Server fails.
            case ViewStatementBody vb: AddObject(vb.SchemaObjectName, null, vb is not CreateViewStatement, vb); break;
            case FunctionStatementBody fb: AddObject(fb.Name, null, fb is not CreateFunctionStatement, fb); break;
            case ProcedureStatementBody pb: AddObject(pb.ProcedureReference.Name, null, pb is not CreateProcedureStatement, pb); break;
            case DropObjectsStatement drop:
                foreach (var n in drop.Objects)
                {
                    if (n.BaseIdentifier.Value.StartsWith('#')) { if (!S.Temp.Remove(n.BaseIdentifier.Value) && !drop.IsIfExists) throw DropErr(drop, n); continue; }
                    var dbn = n.DatabaseIdentifier?.Value ?? Db;
                    // Objects are found by base name alone, whatever their type or schema, so DROP
                    // TABLE can remove a view or procedure of that name, which SQL Server refuses.
                    if (!(S.E.Dbs.TryGetValue(dbn, out var d) && d.Objects.Remove(n.BaseIdentifier.Value)) && !drop.IsIfExists) throw DropErr(drop, n);
                }
                break;
            case BackupDatabaseStatement bk: Backup(bk); break;
            case DbccStatement dbcc:
                // Only DBCC SHRINKDATABASE is accepted, and it shrinks nothing. It only checks
                // that the named database exists, with 0 meaning the current one, as in SQL
                // Server.
                if (dbcc.Command != DbccCommand.ShrinkDatabase) throw new SqlError(2526, $"Incorrect DBCC statement. Check the documentation for the correct DBCC syntax and options.");
                if (dbcc.Literals.FirstOrDefault() is { } lit)
                {
                    var v = lit.Value is VariableReference vr ? Types.ToStr(GetVar(vr.Name).V) : lit.Value is Literal l ? l.Value : lit.Value is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers[^1].Value : "";
                    if (v != "0" && !S.E.Dbs.ContainsKey(v)) throw new SqlError(2520, $"Could not find database '{v}'. The database either does not exist, or was dropped before a statement tried to use it. Verify if the database exists by querying the sys.databases catalog view.");
                }
                break;
            default: throw new SqlError(102, $"Statement not supported by the stand-in: {st.GetType().Name}.");
        }
        return Flow.Next;
    }

    static SqlError DropErr(DropObjectsStatement d, SchemaObjectName n) =>
        new(3701, $"Cannot drop the {(d is DropTableStatement ? "table" : d is DropViewStatement ? "view" : d is DropProcedureStatement ? "procedure" : "function")} '{NameText(n)}', because it does not exist or you do not have permission.");

    HashSet<Table> IdentityInsert => S.IdentityInsert;

    void AddObject(SchemaObjectName n, Table? t, bool replace, TSqlFragment? def = null)
    {
        var dbn = n.DatabaseIdentifier?.Value ?? Db;
        if (!S.E.Dbs.TryGetValue(dbn, out var d)) throw new SqlError(911, $"Database '{dbn}' does not exist. Make sure that the name is entered correctly.");
        var name = n.BaseIdentifier.Value;
        if (!replace && d.Objects.ContainsKey(name)) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
        // The key is the bare name with the schema part dropped, so dbo.X and another schema's X
        // are one object here, unlike in SQL Server.
        d.Objects[name] = t ?? (object)new Routine(d.Name, name, def!);
    }

    Table MakeTable(string name, TableDefinition def)
    {
        var t = new Table(name, []);
        foreach (var cd in def.ColumnDefinitions) AddColumn(t, cd);
        foreach (var c in def.TableConstraints) AddConstraint(t, c, null);
        return t;
    }

    List<Col> TableCols(TableDefinition d) => MakeTable("", d).Cols;

    void AddColumn(Table t, ColumnDefinition cd)
    {
        if (cd.DataType == null) throw new SqlError(102, "Computed columns are not supported by the stand-in.");
        var c = new Col(cd.ColumnIdentifier.Value, Types.FromRef(cd.DataType)) { Default = cd.DefaultConstraint?.Expression };
        if (cd.IdentityOptions is { } io)
        {
            c.Identity = true; c.Nullable = false;
            if (io.IdentitySeed != null) c.Seed = Convert.ToInt64(Scalar(io.IdentitySeed, null).Ev(Top));
            if (io.IdentityIncrement != null) c.Incr = Convert.ToInt64(Scalar(io.IdentityIncrement, null).Ev(Top));
        }
        t.Cols.Add(c);
        foreach (var k in cd.Constraints)
            if (k is NullableConstraintDefinition nc) c.Nullable = nc.Nullable;
            else AddConstraint(t, k, c);
    }

    /// <summary>
    /// Only PRIMARY KEY and DEFAULT constraints take effect. UNIQUE, CHECK and FOREIGN KEY
    /// constraints are accepted but never enforced, unlike in SQL Server.
    /// </summary>
    static void AddConstraint(Table t, ConstraintDefinition k, Col? col)
    {
        if (k is UniqueConstraintDefinition { IsPrimaryKey: true } u)
        {
            var cols = col != null ? [t.Cols.IndexOf(col)] : u.Columns.Select(c => t.Find(c.Column.MultiPartIdentifier.Identifiers[^1].Value)).ToArray();
            if (cols.Any(i => i < 0)) throw new SqlError(1911, "Column name in the PRIMARY KEY does not exist in the target table.");
            foreach (var i in cols) t.Cols[i].Nullable = false;
            t.Pk = cols;
            // An unnamed PRIMARY KEY gets PK__ plus the table name, without the generated hex
            // suffix that SQL Server appends.
            t.PkName = u.ConstraintIdentifier?.Value ?? $"PK__{t.Name.Trim('_')}";
        }
        else if (k is DefaultConstraintDefinition dc)
        {
            var c = col ?? t.Cols[t.Find(dc.Column.Value)];
            c.Default = dc.Expression;
        }
    }

    void Select(SelectStatement sel)
    {
        var sets = (sel.QueryExpression as QuerySpecification)?.SelectElements.OfType<SelectSetVariable>().ToList();
        var q = Query(sel.QueryExpression, null, sets);
        if (sets?.Count > 0)
        {
            q.Run(null).ToList();
            Count(RowCount);
            return;
        }
        var cols = q.Cols.Select(c => (c.Name, T: Norm(c.T))).ToList();
        var rows = q.Run(null).Select(r => Cast(r, cols)).ToList();
        if (sel.Into != null) throw new SqlError(102, "SELECT INTO is not supported by the stand-in.");
        RowCount = rows.Count;
        Out.Add(new ResultSet(cols.Select(c => Info(c.Name, c.T)).ToList(), rows));
    }

    /// <summary>The table an INSERT/UPDATE/DELETE writes, and for a one-table view the mapping of its columns to the table's.</summary>
    (Table T, List<(string Name, int Col)>? Map) Target(TableReference tr)
    {
        if (tr is VariableTableReference vt) return (GetVar(vt.Variable.Name).Tab ?? throw new SqlError(1087, $"Must declare the table variable \"{vt.Variable.Name}\"."), null);
        var nt = tr as NamedTableReference ?? throw new SqlError(102, "Unsupported DML target.");
        var o = Resolve(nt.SchemaObject, out _);
        if (o is Table t) return (t, null);
        if (o is Routine { Def: ViewStatementBody vb } r && vb.SelectStatement.QueryExpression is QuerySpecification qs
            && qs.FromClause?.TableReferences.Count == 1 && qs.FromClause.TableReferences[0] is NamedTableReference bt)
        {
            var bt2 = InDb(r.Db, [], x => x.Resolve(bt.SchemaObject, out _, true)) as Table
                ?? throw new SqlError(4405, $"View or function '{NameText(nt.SchemaObject)}' is not updatable because the modification affects multiple base tables.");
            var map = new List<(string, int)>();
            foreach (var el in qs.SelectElements)
            {
                if (el is SelectStarExpression) map.AddRange(bt2.Cols.Select((c, i) => (c.Name, i)));
                else if (el is SelectScalarExpression { Expression: ColumnReferenceExpression cr } se)
                {
                    var cn = cr.MultiPartIdentifier.Identifiers[^1].Value;
                    map.Add((se.ColumnName?.Value ?? cn, bt2.Find(cn)));
                }
                else if (el is SelectScalarExpression se2) map.Add((se2.ColumnName?.Value ?? "", -1));
            }
            if (vb.Columns?.Count > 0) map = map.Select((m, i) => (vb.Columns[i].Value, m.Item2)).ToList();
            return (bt2, map);
        }
        throw new SqlError(208, $"Invalid object name '{NameText(nt.SchemaObject)}'.");
    }

    void Insert(InsertSpecification spec)
    {
        var (t, map) = Target(spec.Target);
        List<int> cols;
        if (spec.Columns.Count > 0)
            cols = spec.Columns.Select(c =>
            {
                var n = c.MultiPartIdentifier.Identifiers[^1].Value;
                int i = map != null ? map.FindIndex(m => m.Name.Equals(n, StringComparison.OrdinalIgnoreCase)) is var k && k >= 0 ? map[k].Col : -1 : t.Find(n);
                return i >= 0 ? i : throw new SqlError(207, $"Invalid column name '{n}'.");
            }).ToList();
        else if (map != null) cols = map.Select(m => m.Col >= 0 ? m.Col : throw new SqlError(4406, "Update or insert of view or function failed because it contains a derived or constant field.")).ToList();
        else cols = Enumerable.Range(0, t.Cols.Count).Where(i => !t.Cols[i].Identity || IdentityInsert.Contains(t)).ToList();
        if (cols.Any(i => t.Cols[i].Identity) && !IdentityInsert.Contains(t))
            throw new SqlError(544, $"Cannot insert explicit value for identity column in table '{t.Name}' when IDENTITY_INSERT is set to OFF.");
        var src = new List<object?[]>();
        switch (spec.InsertSource)
        {
            case ValuesInsertSource vs:
                foreach (var rv in vs.RowValues)
                {
                    if (rv.ColumnValues.Count != cols.Count)
                        throw rv.ColumnValues.Count > cols.Count
                            ? new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.")
                            : new SqlError(109, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                    src.Add(rv.ColumnValues.Select((e, i) => e is DefaultLiteral ? DefaultValue(t.Cols[cols[i]]) : Scalar(e, null).Ev(Top)).ToArray());
                }
                if (vs.IsDefaultValues) src.Add([]);
                break;
            case SelectInsertSource ss:
                {
                    var q = Query(ss.Select, null);
                    if (q.Cols.Count != cols.Count) throw new SqlError(120, "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.");
                    src.AddRange(q.Run(null));
                    break;
                }
            default: throw new SqlError(102, "Unsupported INSERT source.");
        }
        var added = new List<object?[]>();
        long? lastId = null;
        foreach (var vals in src)
        {
            var row = new object?[t.Cols.Count];
            var given = new bool[t.Cols.Count];
            for (int i = 0; i < cols.Count && i < vals.Length; i++) { row[cols[i]] = Store(t, cols[i], vals[i]); given[cols[i]] = true; }
            for (int i = 0; i < t.Cols.Count; i++)
            {
                var c = t.Cols[i];
                if (given[i]) { if (c.Identity && row[i] != null) t.LastIdentity = Math.Max(t.LastIdentity ?? long.MinValue, Convert.ToInt64(row[i])); continue; }
                if (c.Identity) { var id = t.LastIdentity == null ? c.Seed : t.LastIdentity.Value + c.Incr; t.LastIdentity = id; lastId = id; row[i] = Types.Convert(id, c.Type); }
                else row[i] = DefaultValue(c);
            }
            for (int i = 0; i < t.Cols.Count; i++)
                if (row[i] == null && !t.Cols[i].Nullable)
                    throw new SqlError(515, $"Cannot insert the value NULL into column '{t.Cols[i].Name}', table '{Db}.dbo.{t.Name}'; column does not allow nulls. INSERT fails.");
            added.Add(row);
        }
        CheckPk(t, added, []);
        t.Rows.AddRange(added);
        if (lastId != null) S.Identity = lastId;
        if (spec.OutputClause != null) Output(spec.OutputClause, t, added, "INSERTED");
        else Count(added.Count);
    }

    object? DefaultValue(Col c) => c.Default == null ? null : Types.Convert(Scalar(c.Default, null).Ev(Top), c.Type);

    static object? Store(Table t, int i, object? v)
    {
        var c = t.Cols[i];
        if (v is string s && c.Type.IsString && c.Type.Len > 0 && s.TrimEnd(' ').Length > c.Type.Len)
            throw new SqlError(2628, $"String or binary data would be truncated in table '{t.Name}', column '{c.Name}'. Truncated value: '{s[..c.Type.Len]}'.");
        if (v is byte[] b && c.Type.Len > 0 && b.Length > c.Type.Len)
            throw new SqlError(2628, $"String or binary data would be truncated in table '{t.Name}', column '{c.Name}'.");
        return Types.Convert(v is string s2 && c.Type.IsString && c.Type.Len > 0 && s2.Length > c.Type.Len ? s2[..c.Type.Len] : v, c.Type);
    }

    static void CheckPk(Table t, List<object?[]> rows, HashSet<object> replaced)
    {
        if (t.Pk == null) return;
        string Key(object?[] r) => string.Join("\u0001", t.Pk.Select(i => Types.KeyText(r[i])));
        var seen = t.Rows.Where(r => !replaced.Contains(r)).Select(Key).ToHashSet();
        foreach (var r in rows)
            if (!seen.Add(Key(r)))
                throw new SqlError(2627, $"Violation of PRIMARY KEY constraint '{t.PkName}'. Cannot insert duplicate key in object 'dbo.{t.Name}'. The duplicate key value is ({string.Join(", ", t.Pk.Select(i => Types.ToStr(r[i])))}).");
    }

    void Output(OutputClause oc, Table t, List<object?[]> rows, string alias)
    {
        var sc = new Scope(null);
        var src = new Src { Alias = alias, TableName = alias, Cols = t.Cols.Select(c => (c.Name, c.Type)).ToList() };
        sc.Srcs.Add(src); sc.Width = src.Width;
        var cols = new List<(string Name, DT T)>(); var evs = new List<Ev>();
        foreach (var el in oc.SelectColumns)
            if (el is SelectStarExpression) for (int i = 0; i < t.Cols.Count; i++) { int k = i; cols.Add((t.Cols[i].Name, t.Cols[i].Type)); evs.Add(f => f.Row[k]); }
            else if (el is SelectScalarExpression se) { var ce = Scalar(se.Expression, sc); cols.Add((se.ColumnName?.Value ?? ce.Name ?? "", Norm(ce.T))); evs.Add(ce.Ev); }
        var outRows = rows.Select(r => { var f = new Frame(r, null); return Cast(evs.Select(e => e(f)).ToArray(), cols); }).ToList();
        RowCount = rows.Count;
        Out.Add(new ResultSet(cols.Select(c => Info(c.Name, c.T)).ToList(), outRows));
    }

    /// <summary>Rows an UPDATE/DELETE touches: the flat rows of its FROM (or of the target alone) and the source that is the target.</summary>
    (List<object?[]> Rows, Src Target, Scope Sc, Table T) Touched(TableReference target, FromClause? from, WhereClause? where)
    {
        var sc = new Scope(null);
        Producer p;
        Src? src;
        Table t;
        if (from == null)
        {
            var (t0, map) = Target(target);
            if (map != null) throw new SqlError(4405, "Modifying rows through a view is not supported by the stand-in.");
            t = t0;
            p = TableSrc(t, null, sc);
            src = sc.Srcs[0];
        }
        else
        {
            Producer? acc = null;
            foreach (var tr in from.TableReferences) { var x = From(tr, sc); acc = acc == null ? x : Join(acc, x, null, QualifiedJoinType.Inner, false); }
            p = acc!;
            var name = target is NamedTableReference nt ? nt.SchemaObject.BaseIdentifier.Value : ((VariableTableReference)target).Variable.Name;
            src = target is NamedTableReference { SchemaObject.Identifiers.Count: 1 } ? sc.Srcs.FirstOrDefault(s => s.Table != null && s.Alias?.Equals(name, StringComparison.OrdinalIgnoreCase) == true) : null;
            if (src == null)
            {
                var (t0, map) = Target(target);
                if (map != null) throw new SqlError(4405, "Modifying rows through a view is not supported by the stand-in.");
                src = sc.Srcs.FirstOrDefault(s => s.Alias == null && s.Table == t0) ?? sc.Srcs.FirstOrDefault(s => s.Table == t0)
                    ?? throw new SqlError(4104, $"The multi-part identifier \"{name}\" could not be bound.");
            }
            t = src.Table!;
        }
        var w = where?.SearchCondition is { } c ? Bool(c, sc) : null;
        var rows = p(new Frame(new object?[sc.Width], null)).Where(r => w == null || w(new Frame(r, null)) == true).ToList();
        return (rows, src, sc, t);
    }

    void Update(UpdateSpecification spec)
    {
        var (rows, src, sc, t) = Touched(spec.Target, spec.FromClause, spec.WhereClause);
        var sets = new List<(int Col, Var? V, CE E)>();
        foreach (var sc2 in spec.SetClauses)
        {
            if (sc2 is not AssignmentSetClause a) throw new SqlError(102, "Unsupported SET clause.");
            int ci = -1;
            if (a.Column != null)
            {
                var n = a.Column.MultiPartIdentifier.Identifiers[^1].Value;
                ci = t.Find(n);
                if (ci < 0) throw new SqlError(207, $"Invalid column name '{n}'.");
                if (t.Cols[ci].Identity) throw new SqlError(8102, $"Cannot update identity column '{t.Cols[ci].Name}'.");
            }
            var e = Scalar(a.NewValue, sc);
            if (a.AssignmentKind != AssignmentKind.Equals)
            {
                var op = a.AssignmentKind switch { AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract, AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, _ => BinaryExpressionType.Divide };
                int k = src.Off + ci; var inner = e; var ct = t.Cols[ci].Type;
                e = new CE(f => f.Row[k] is { } x && inner.Ev(f) is { } y ? Arith(op, x, y, ct) : null, ct);
            }
            sets.Add((ci, a.Variable != null ? GetVar(a.Variable.Name) : null, e));
        }
        var changes = new Dictionary<object?[], object?[]>(ReferenceEqualityComparer.Instance);
        int hidden = src.Off + t.Cols.Count;
        foreach (var r in rows)
        {
            if (r[hidden] is not object?[] stored || changes.ContainsKey(stored)) continue;
            var nr = (object?[])stored.Clone();
            var f = new Frame(r, null);
            foreach (var (col, v, e) in sets)
            {
                var val = e.Ev(f);
                if (v != null) v.V = Types.Convert(val, v.T);
                if (col >= 0)
                {
                    nr[col] = Store(t, col, val);
                    if (nr[col] == null && !t.Cols[col].Nullable)
                        throw new SqlError(515, $"Cannot insert the value NULL into column '{t.Cols[col].Name}', table '{Db}.dbo.{t.Name}'; column does not allow nulls. UPDATE fails.");
                }
            }
            changes[stored] = nr;
        }
        CheckPk(t, changes.Values.ToList(), changes.Keys.ToHashSet<object>(ReferenceEqualityComparer.Instance));
        foreach (var (old, nr) in changes) Array.Copy(nr, old, nr.Length);
        if (spec.OutputClause != null) Output(spec.OutputClause, t, changes.Keys.ToList(), "INSERTED");
        else Count(changes.Count);
    }

    void Delete(DeleteSpecification spec)
    {
        var (rows, src, _, t) = Touched(spec.Target, spec.FromClause, spec.WhereClause);
        int hidden = src.Off + t.Cols.Count;
        var gone = rows.Select(r => r[hidden]).OfType<object?[]>().ToHashSet(ReferenceEqualityComparer.Instance);
        var removed = t.Rows.Where(gone.Contains).ToList();
        t.Rows.RemoveAll(gone.Contains);
        if (spec.OutputClause != null) Output(spec.OutputClause, t, removed, "DELETED");
        else Count(removed.Count);
    }

    void Execute(ExecuteSpecification spec)
    {
        if (spec.ExecutableEntity is not ExecutableProcedureReference pr || pr.ProcedureReference.ProcedureReference == null)
            throw new SqlError(102, "Unsupported EXECUTE form.");
        var args = pr.Parameters.Select(p => (p.Variable?.Name ?? "", Scalar(p.ParameterValue, null).Ev(Top), p.IsOutput, (SqlParameterValue?)null,
            Out: p.IsOutput && p.ParameterValue is VariableReference vr ? GetVar(vr.Name) : null)).ToList();
        var (status, outs) = Call(pr.ProcedureReference.ProcedureReference.Name, args.Select(a => (a.Item1, a.Item2, a.IsOutput)).ToList());
        for (int i = 0; i < args.Count; i++) if (args[i].Out is { } ov && outs.TryGetValue(i, out var val)) ov.V = Types.Convert(val, ov.T);
        if (spec.Variable != null) GetVar(spec.Variable.Name).V = status;
    }

    public void CallProcedure(SchemaObjectName name, List<(string Name, object? Value, bool IsOutput, SqlParameterValue P)> args)
    {
        var (status, outs) = Call(name, args.Select(a => (a.Name, a.Value, a.IsOutput)).ToList());
        Out.Add(new ReturnStatus(status));
        for (int i = 0; i < args.Count; i++)
            if (args[i].IsOutput && outs.TryGetValue(i, out var v))
            {
                var p = args[i].P;
                Out.Add(new OutputValue(new SqlParameterValue { Name = p.Name, Type = p.Type, Length = p.Length, Precision = p.Precision, Scale = p.Scale, IsOutput = true, Value = v }));
            }
    }

    (int Status, Dictionary<int, object?> Outs) Call(SchemaObjectName name, List<(string Name, object? Value, bool IsOutput)> args)
    {
        if (Depth > 32) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        if (Resolve(name, out _) is not Routine { Def: ProcedureStatementBody pb } r)
            throw new SqlError(2812, $"Could not find stored procedure '{NameText(name)}'.");
        var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        var bound = new Dictionary<int, Var>();
        var ps = pb.Parameters;
        bool named = false;
        for (int i = 0; i < args.Count; i++)
        {
            int k;
            if (args[i].Name.Length > 0)
            {
                named = true;
                k = ps.ToList().FindIndex(p => p.VariableName.Value.Equals(args[i].Name.StartsWith('@') ? args[i].Name : "@" + args[i].Name, StringComparison.OrdinalIgnoreCase));
                if (k < 0) throw new SqlError(8145, $"{args[i].Name} is not a parameter for procedure {r.Name}.");
            }
            else
            {
                // The message always says parameter number 2, while SQL Server gives the position
                // of the unnamed argument that follows a named one.
                if (named) throw new SqlError(119, "Must pass parameter number 2 and subsequent parameters as '@name = value'. After the form '@name = value' has been used, all subsequent parameters must be passed in the form '@name = value'.");
                k = i;
                if (k >= ps.Count) throw new SqlError(8144, $"Procedure or function {r.Name} has too many arguments specified.");
            }
            var v = new Var(Types.FromRef(ps[k].DataType));
            v.V = Types.Convert(args[i].Value, v.T);
            vars[ps[k].VariableName.Value] = v;
            bound[i] = v;
        }
        foreach (var p in ps)
            if (!vars.ContainsKey(p.VariableName.Value))
            {
                if (p.Value == null) throw new SqlError(201, $"Procedure or function '{r.Name}' expects parameter '{p.VariableName.Value}', which was not supplied.");
                var v = new Var(Types.FromRef(p.DataType));
                v.V = Types.Convert(Scalar(p.Value, null).Ev(Top), v.T);
                vars[p.VariableName.Value] = v;
            }
        var noCount = S.NoCount;
        // Temp tables live in the session, so one the procedure creates stays after it returns.
        // SQL Server drops a local temp table when the procedure that created it ends.
        var sub = new Exec(S, r.Db, Out) { Vars = vars, Depth = Depth + 1 };
        try { sub.Block(pb.StatementList?.Statements ?? []); }
        finally { S.NoCount = noCount; }
        RowCount = sub.RowCount;
        var status = sub.Returned == null ? 0 : (int)Types.Convert(sub.Returned, DT.Int)!;
        return (status, bound.ToDictionary(b => b.Key, b => b.Value.V));
    }

    void Backup(BackupDatabaseStatement bk)
    {
        var name = bk.DatabaseName.Identifier?.Value ?? Types.ToStr(Scalar(bk.DatabaseName.ValueExpression, null).Ev(Top));
        if (!S.E.Dbs.TryGetValue(name, out var d))
            throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        foreach (var dev in bk.Devices)
        {
            var path = Types.ToStr(Scalar(dev.PhysicalDevice, null).Ev(Top));
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                // Each device gets a full copy of the JSON, while SQL Server stripes one backup
                // across all the listed devices.
                File.WriteAllText(path, d.ToJson());
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                throw new SqlError(3201, $"Cannot open backup device '{path}'. Operating system error: {e.Message}");
            }
        }
    }
}
