// Stand-in for Microsoft SQL Server: an ADO.NET provider (invariant name SqlServerStandIn) that
// takes the program's T-SQL and hands the work to SQLite through Mono.Data.Sqlite. Registered in
// the config's <system.data><DbProviderFactories>; connection string "Data Source=<sqlite file>".
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>The provider factory DbProviderFactories hands out for "SqlServerStandIn".</summary>
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        /// <summary>The instance DbProviderFactories looks up by name.</summary>
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new StandInParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
        public override DbCommandBuilder CreateCommandBuilder() { return new StandInCommandBuilder(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
    }
}
