// Stands in for Microsoft SQL Server: listens for TDS on 127.0.0.1 and runs each request on PostgreSQL.
// Usage: dotnet SqlServer.dll [port] [PostgreSQL connection string]; the connection string may also come
// from the environment variable SQLSERVER_PG (default Host=127.0.0.1;Port=5432). Logins are PostgreSQL roles.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStub;

static class Program
{
    public static string PgConnection = "";
    public static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_TRACE") == "1";

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        PgConnection = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_PG") ?? "Host=127.0.0.1;Port=5432";
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in ready on 127.0.0.1,{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}
