// Stand-in for Microsoft SQL Server (no SQL Server runs on these machines).
// This file is the contract between the TDS front end (Tds*.cs, Program.cs) and the T-SQL engine (Engine/).
namespace SqlServerStandIn;

/// <summary>The SQL Server types the stand-in stores and sends.</summary>
public enum SqlType
{
    Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Money, Float, Real,
    DateTime, SmallDateTime, Date, Time, DateTime2,
    Char, VarChar, Text, NChar, NVarChar, NText,
    UniqueIdentifier, Binary, VarBinary, Image
}

/// <summary>
/// A result column. Length: bytes for char/varchar/binary/varbinary, characters for nchar/nvarchar; -1 = max.
/// </summary>
public sealed record ColumnInfo(string Name, SqlType Type, int Length = 0, byte Precision = 0, byte Scale = 0, bool Nullable = true);

/// <summary>
/// A typed parameter of an RPC (sp_executesql or a procedure). Name keeps its '@'.
/// Value (also for result rows): null for NULL, else bool, byte, short, int, long, decimal, double,
/// float (real), DateTime (datetime, smalldatetime, date, datetime2), TimeSpan (time), string, Guid or byte[].
/// </summary>
public sealed class SqlParameterValue
{
    public string Name { get; set; } = "";
    public SqlType Type { get; set; }
    public object? Value { get; set; }
    public int Length { get; set; }
    public byte Precision { get; set; }
    public byte Scale { get; set; }
    public bool IsOutput { get; set; }
}

/// <summary>What executing a batch produces, in order.</summary>
public abstract record ExecResult;
/// <summary>A SELECT's result; the front end sends COLMETADATA, ROWs and a DONE(INPROC) with the row count.</summary>
public sealed record ResultSet(IReadOnlyList<ColumnInfo> Columns, IReadOnlyList<object?[]> Rows) : ExecResult;
/// <summary>An INSERT/UPDATE/DELETE (or SET/other statement when Count is null) finished.</summary>
public sealed record RowsAffected(int? Count) : ExecResult;
/// <summary>The return status of an executed procedure (RETURNSTATUS).</summary>
public sealed record ReturnStatus(int Value) : ExecResult;
/// <summary>An output parameter's value after a procedure call (RETURNVALUE).</summary>
public sealed record OutputValue(SqlParameterValue Parameter) : ExecResult;
/// <summary>USE changed the session's database (ENVCHANGE type 1).</summary>
public sealed record DatabaseChanged(string OldName, string NewName) : ExecResult;
/// <summary>An error; the batch stops after it. SqlClient turns it into SqlException with Message.</summary>
public sealed record ErrorResult(int Number, byte Severity, byte State, string Message, int LineNumber) : ExecResult;

/// <summary>The in-memory server: databases and their objects, shared by every connection.</summary>
public interface ISqlEngine
{
    /// <summary>Creates the database if it does not exist and runs the script's batches (split on GO lines) in it.
    /// Throws InvalidOperationException with the server's message when a batch fails.</summary>
    void LoadScript(string database, string script);

    /// <summary>A connection's session; database null or empty means master.</summary>
    ISqlSession OpenSession(string? database);
}

/// <summary>One connection's state: current database, variables, temp tables.</summary>
public interface ISqlSession
{
    string Database { get; }

    /// <summary>The reset-connection flag of a pooled connection: back to the login database, session state dropped.</summary>
    void Reset();

    /// <summary>A SQLBatch, or sp_executesql's statement with its parameters (empty for a plain batch).</summary>
    IEnumerable<ExecResult> Execute(string sql, IReadOnlyList<SqlParameterValue> parameters);

    /// <summary>An RPC naming a procedure (CommandType.StoredProcedure).</summary>
    IEnumerable<ExecResult> ExecuteProcedure(string name, IReadOnlyList<SqlParameterValue> parameters);
}
