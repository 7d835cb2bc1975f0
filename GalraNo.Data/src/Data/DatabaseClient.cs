using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using GalraNo.Core;
using GalraNo.Core.Logging;

namespace GalraNo.Data
{
    /// <summary>
    /// One connection to a database through its ADO.NET provider (a DbProviderFactories invariant
    /// name) and connection string; opened on first use, closed on Dispose. Commands take T-SQL text
    /// or, when the text is a bare name, call that stored procedure. Between BeginSmartTransaction and
    /// Commit/RollbackSmartTransaction every command runs in that transaction; Dispose rolls back
    /// one left open.
    /// </summary>
    public class DatabaseClient : IDisposable
    {
        private static readonly Regex ProcedureName = new Regex(@"^\s*[\w\.\[\]]+\s*$");
        private DbConnection connection;
        private DbTransaction transaction;
        private TimeZoneDbHelper.Instance timeZoneDbHelper;

        /// <summary>A client of the main database (appSettings MainDbDriver and MainDbConnectionString).</summary>
        public DatabaseClient(InstanceMgr instance)
            : this(instance, ConfigurationManager.AppSettings["MainDbDriver"], ConfigurationManager.AppSettings["MainDbConnectionString"])
        {
        }

        /// <param name="instance">The program instance the client works for.</param>
        /// <param name="driver">The provider's DbProviderFactories invariant name.</param>
        /// <param name="connectionString">The provider's connection string.</param>
        public DatabaseClient(InstanceMgr instance, string driver, string connectionString)
        {
            if (string.IsNullOrEmpty(driver))
            {
                throw new ArgumentException("No database driver (DbProviderFactories invariant name) given.", "driver");
            }
            DBDriver = new DbDriver(driver);
            ConnectionString = connectionString;
            SmartCommandTimeout = 30;
        }

        /// <summary>A client of another data source of the main database's provider, with its own login.</summary>
        public DatabaseClient(InstanceMgr instance, string dataSource, string userName, string password)
            : this(instance, ConfigurationManager.AppSettings["MainDbDriver"],
                   new DbConnectionStringBuilder { { "Data Source", dataSource }, { "User ID", userName }, { "Password", password } }.ConnectionString)
        {
        }

        public DbDriver DBDriver { get; private set; }

        /// <summary>The provider's invariant name.</summary>
        public string DBDriverType
        {
            get { return DBDriver.InvariantName; }
        }

        public string ConnectionString { get; private set; }

        public string DataSourceName
        {
            get { return ConnectionPart("Data Source", "Server"); }
        }

        public string NGUserName
        {
            get { return ConnectionPart("User ID", "UID"); }
        }

        public string NGPassword
        {
            get { return ConnectionPart("Password", "PWD"); }
        }

        /// <summary>Seconds a command may run.</summary>
        public int SmartCommandTimeout { get; set; }

        /// <summary>The open connection.</summary>
        public DbConnection DBConnection
        {
            get
            {
                if (connection == null)
                {
                    connection = DBDriver.Factory.CreateConnection();
                    connection.ConnectionString = ConnectionString;
                    Guard("(open " + DataSourceName + ")", () => { connection.Open(); return 0; });
                }
                return connection;
            }
        }

        /// <summary>The server kind, as the provider's DataSourceInformation names it.</summary>
        public DatabaseType DBType
        {
            get
            {
                try
                {
                    string product = (string)DBConnection.GetSchema(DbMetaDataCollectionNames.DataSourceInformation).Rows[0][DbMetaDataColumnNames.DataSourceProductName];
                    return product.IndexOf("SQL Server", StringComparison.OrdinalIgnoreCase) >= 0 ? DatabaseType.SqlServer : DatabaseType.Unknown;
                }
                catch (Exception e) when (e is NotSupportedException || e is ArgumentException)
                {
                    return DatabaseType.Unknown;
                }
            }
        }

        /// <summary>Server time and time zone conversions on this client's database.</summary>
        public TimeZoneDbHelper.Instance TimeZoneDbHelper
        {
            get { return timeZoneDbHelper ?? (timeZoneDbHelper = new TimeZoneDbHelper.Instance(() => this, false)); }
        }

        public DBCommand CreateDBCommand(string sql, params SmartParam[] parameters)
        {
            return new DBCommand(Prepare(sql, parameters, null));
        }

        /// <summary>Runs a statement; the number of rows it changed.</summary>
        public int ExecuteNonQuery(string sql, params SmartParam[] parameters)
        {
            using (DbCommand command = Prepare(sql, parameters, null))
            {
                return Guard(sql, () => command.ExecuteNonQuery());
            }
        }

        /// <summary>The first column of the first row as a number; 0 when there is no row or it is null.</summary>
        public decimal ExecuteScalar(string sql, params SmartParam[] parameters)
        {
            object value;
            using (DbCommand command = Prepare(sql, parameters, null))
            {
                value = Guard(sql, () => command.ExecuteScalar());
            }
            return value == null || value is DBNull ? 0m : Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The first column of the first row; a null value when there is no row.</summary>
        public SmartValue ExecuteSmartValue(string sql, params SmartParam[] parameters)
        {
            using (DbCommand command = Prepare(sql, parameters, null))
            {
                return Guard(sql, () =>
                {
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        return new SmartValue(reader.Read() ? reader.GetValue(0) : DBNull.Value);
                    }
                });
            }
        }

        /// <summary>Calls a stored procedure; its output parameters are then in their SmartParams.</summary>
        public void ExecuteStoredProcedure(string procedureName, params SmartParam[] parameters)
        {
            using (DbCommand command = Prepare(procedureName, parameters, true))
            {
                Guard(procedureName, () => command.ExecuteNonQuery());
            }
        }

        public void BeginSmartTransaction()
        {
            if (transaction != null)
            {
                throw new InvalidOperationException("A transaction is already open on this client.");
            }
            transaction = DBConnection.BeginTransaction();
        }

        public void CommitSmartTransaction()
        {
            OpenTransaction().Commit();
            EndTransaction();
        }

        public void RollbackSmartTransaction()
        {
            OpenTransaction().Rollback();
            EndTransaction();
        }

        public void Dispose()
        {
            if (transaction != null)
            {
                RollbackSmartTransaction();
            }
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// A provider command for the SQL with the parameters bound, in the open transaction; a
        /// stored procedure call when procedure is true, or when it is null and the text is a bare name.
        /// </summary>
        internal DbCommand Prepare(string sql, SmartParam[] parameters, bool? procedure)
        {
            parameters = parameters ?? new SmartParam[0];
            DbCommand command = DBConnection.CreateCommand();
            command.CommandTimeout = SmartCommandTimeout;
            command.Transaction = transaction;
            if (procedure ?? ProcedureName.IsMatch(sql))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql.Trim();
            }
            else
            {
                command.CommandText = SmartParam.MapMarkers(sql, parameters);
            }
            foreach (SmartParam p in parameters)
            {
                command.Parameters.Add(p.Bind(command));
            }
            return command;
        }

        /// <summary>Writes the changed rows of a table filled by the SELECT back to their table.</summary>
        internal int Update(DataTable table, string sql, SmartParam[] parameters)
        {
            using (DbCommand select = Prepare(sql, parameters, null))
            using (DbDataAdapter adapter = DBDriver.Factory.CreateDataAdapter())
            using (DbCommandBuilder builder = DBDriver.Factory.CreateCommandBuilder())
            {
                adapter.SelectCommand = select;
                builder.DataAdapter = adapter;
                builder.ConflictOption = ConflictOption.OverwriteChanges;
                return Guard(sql, () => adapter.Update(table));
            }
        }

        /// <summary>Fills a table from the SELECT (or procedure).</summary>
        internal DataTable Fill(string sql, SmartParam[] parameters, bool? procedure)
        {
            using (DbCommand select = Prepare(sql, parameters, procedure))
            using (DbDataAdapter adapter = DBDriver.Factory.CreateDataAdapter())
            {
                adapter.SelectCommand = select;
                var table = new DataTable();
                Guard(sql, () => adapter.Fill(table));
                return table;
            }
        }

        /// <summary>Runs a database call, turning a provider error into a SmartDBException that names the SQL.</summary>
        internal static T Guard<T>(string sql, Func<T> call)
        {
            try
            {
                return call();
            }
            catch (DbException e)
            {
                Logger.Error("SQL failed: {0} [{1}]", e.Message, sql);
                throw new SmartDBException(e.Message, sql, e);
            }
        }

        private DbTransaction OpenTransaction()
        {
            if (transaction == null)
            {
                throw new InvalidOperationException("No transaction is open on this client.");
            }
            return transaction;
        }

        private void EndTransaction()
        {
            transaction.Dispose();
            transaction = null;
        }

        private string ConnectionPart(params string[] keys)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object value;
            foreach (string key in keys)
            {
                if (builder.TryGetValue(key, out value))
                {
                    return (string)value;
                }
            }
            return null;
        }
    }
}
