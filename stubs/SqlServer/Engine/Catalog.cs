// Stand-in for SQL Server: the in-memory catalog (databases, tables, views, routines), the engine and its sessions.
using System.Text.Json;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn.EngineImpl;

namespace SqlServerStandIn
{
    /// <summary>The T-SQL engine: in-memory databases shared by every connection; one batch runs at a time.</summary>
    public sealed class SqlEngine : ISqlEngine
    {
        internal readonly Dictionary<string, Database> Dbs = new(StringComparer.OrdinalIgnoreCase);
        internal readonly object Gate = new();

        public SqlEngine()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // Only master exists at start. SQL Server also has tempdb, model and msdb, which exist
            // here only if a loaded script creates a database of that name.
            Dbs["master"] = new Database("master");
        }

        public void LoadScript(string database, string script)
        {
            lock (Gate)
            {
                if (!Dbs.ContainsKey(database)) Dbs[database] = new Database(database);
                var session = new Session(this, database);
                foreach (var r in session.Execute(script, []))
                    if (r is ErrorResult e) throw new InvalidOperationException($"Msg {e.Number}, Line {e.LineNumber}: {e.Message}");
            }
        }

        public ISqlSession OpenSession(string? database)
        {
            var name = string.IsNullOrEmpty(database) ? "master" : database;
            lock (Gate)
                if (!Dbs.ContainsKey(name)) throw new InvalidOperationException($"Cannot open database \"{name}\" requested by the login. The login failed.");
            return new Session(this, name);
        }
    }
}

namespace SqlServerStandIn.EngineImpl
{
    sealed class Col(string name, DT type)
    {
        public string Name = name;
        public DT Type = type;
        public bool Nullable = true, Identity;
        public long Seed = 1, Incr = 1;
        public ScalarExpression? Default;
    }

    sealed class Table(string name, List<Col> cols)
    {
        public string Name = name;
        public List<Col> Cols = cols;
        public List<object?[]> Rows = [];
        public long? LastIdentity;
        public int[]? Pk;
        public string? PkName;
        public int Find(string n) => Cols.FindIndex(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A view, function or procedure: the database it lives in and its definition.</summary>
    sealed class Routine(string db, string name, TSqlFragment def)
    {
        public string Db = db, Name = name;
        public TSqlFragment Def = def;
    }

    sealed class Database(string name)
    {
        public string Name = name;
        public Dictionary<string, object> Objects = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// BACKUP writes this JSON text of the tables, rows and object definitions, not SQL
        /// Server's backup format, so SQL Server cannot restore it.
        /// </summary>
        public string ToJson()
        {
            var tables = Objects.Values.OfType<Table>().ToDictionary(t => t.Name, t => new
            {
                columns = t.Cols.Select(c => new { c.Name, Type = c.Type.T.ToString(), c.Type.Len, c.Type.Prec, c.Type.Scale, c.Nullable, c.Identity }),
                rows = t.Rows.Select(r => r.Select(v => v is byte[] b ? Convert.ToBase64String(b) : v).ToArray())
            });
            var others = Objects.Values.OfType<Routine>().Select(r => r.Def.ScriptTokenStream == null ? r.Name
                : string.Concat(r.Def.ScriptTokenStream.Skip(r.Def.FirstTokenIndex).Take(r.Def.LastTokenIndex - r.Def.FirstTokenIndex + 1).Select(t => t.Text)));
            return JsonSerializer.Serialize(new { database = Name, tables, definitions = others }, new JsonSerializerOptions { WriteIndented = true });
        }
    }

    sealed class Var(DT t)
    {
        public DT T = t;
        public object? V;
        public Table? Tab;
    }

    sealed class Session : ISqlSession
    {
        internal readonly SqlEngine E;
        readonly string login;
        internal readonly Dictionary<string, Table> Temp = new(StringComparer.OrdinalIgnoreCase);
        internal bool NoCount;
        internal decimal? Identity;
        internal readonly HashSet<Table> IdentityInsert = new(ReferenceEqualityComparer.Instance);
        public string Database { get; internal set; }

        public Session(SqlEngine e, string db) { E = e; login = db; Database = db; }

        public void Reset()
        {
            lock (E.Gate) { Database = login; Temp.Clear(); NoCount = false; Identity = null; IdentityInsert.Clear(); }
        }

        public IEnumerable<ExecResult> Execute(string sql, IReadOnlyList<SqlParameterValue> parameters)
        {
            var ex = new Exec(this, Database, []);
            // The one engine lock covers the whole batch, so batches from all sessions run one
            // after another. SQL Server runs connections at the same time.
            lock (E.Gate)
            {
                foreach (var p in parameters)
                    ex.Vars[p.Name.StartsWith('@') ? p.Name : "@" + p.Name] = new Var(ParamType(p)) { V = p.Value };
                ex.RunBatchText(sql);
            }
            return ex.Out;
        }

        public IEnumerable<ExecResult> ExecuteProcedure(string name, IReadOnlyList<SqlParameterValue> parameters)
        {
            var ex = new Exec(this, Database, []);
            lock (E.Gate)
            {
                try
                {
                    var parser = new TSql160Parser(true);
                    var obj = (SchemaObjectName)parser.ParseSchemaObjectName(new StringReader(name), out var errs);
                    if (errs.Count > 0 || obj == null) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
                    ex.CallProcedure(obj, parameters.Select(p => (p.Name, (object?)p.Value, p.IsOutput, p)).ToList());
                }
                catch (SqlError e) { ex.Out.Add(new ErrorResult(e.Number, 16, 1, e.Message, 1)); }
                catch (Exception e) { ex.Out.Add(new ErrorResult(50000, 16, 1, "Stand-in engine error: " + e.Message, 1)); }
            }
            return ex.Out;
        }

        static DT ParamType(SqlParameterValue p) => p.Type switch
        {
            SqlType.Decimal => new DT(SqlType.Decimal, 0, p.Precision == 0 ? (byte)38 : p.Precision, p.Scale),
            _ => new DT(p.Type, p.Length == 0 && p.Value is string s ? Math.Max(1, s.Length) : p.Length, p.Precision, p.Scale)
        };
    }
}
