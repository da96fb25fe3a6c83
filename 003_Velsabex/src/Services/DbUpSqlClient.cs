using DbUp;
using DbUp.Builder;
using DbUp.Engine.Transactions;
using DbUp.Support;

namespace Velsabex.Services;

/// <summary>
/// DbUp's SQL Server support over the framework's System.Data.SqlClient: dbup-sqlserver opens its
/// connections with Microsoft.Data.SqlClient, which does not run on Mono. DbUpMigrator's
/// DeployChanges.To.SqlDatabase(connectionString) binds here, ahead of dbup-sqlserver's own.
/// </summary>
internal static class DbUpSqlClient
{
    internal static UpgradeEngineBuilder SqlDatabase(this SupportedDatabases supported, string connectionString) =>
        SqlServerExtensions.SqlDatabase(supported, new ConnectionManager(connectionString), null);

    private sealed class ConnectionManager(string connectionString)
        : DatabaseConnectionManager(new DelegateConnectionFactory(_ => new SqlConnection(connectionString)))
    {
        public override IEnumerable<string> SplitScriptIntoCommands(string scriptContents) =>
            new SqlCommandSplitter().SplitScriptIntoCommands(scriptContents);
    }
}
