// This program stands in for SQL Server; it is not SQL Server. No SQL Server runs on these machines, so it speaks TDS
// on a loopback port (System.Data.SqlClient connects to it unchanged) and runs the T-SQL it receives against in-memory
// databases. Usage: --port N (default 14330), --db NAME=script.sql (any number), --script extra.sql (any number, run in master).
namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        int port = 14330;
        var engine = new SqlEngine();
        try
        {
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--db":
                        var (name, path) = (args[++i][..args[i].IndexOf('=')], args[i][(args[i].IndexOf('=') + 1)..]);
                        engine.LoadScript(name, File.ReadAllText(path));
                        break;
                    case "--script": engine.LoadScript("master", File.ReadAllText(args[++i])); break;
                    default: throw new ArgumentException($"Unknown argument {args[i]}; use --port N, --db NAME=path, --script path.");
                }
        }
        catch (Exception e) when (e is InvalidOperationException or ArgumentException or IOException or FormatException or IndexOutOfRangeException)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        using var server = new StandInServer(engine, port);
        server.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{server.Port}");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
