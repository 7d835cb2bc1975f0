// Stand-in for Microsoft SQL Server (part of the SqlServerStandIn ADO.NET provider): a connection
// to the SQLite file named by "Data Source" (it must exist: made from db/schema.sql), reporting
// itself as SQL Server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A SQL Server connection served by a SQLite file.</summary>
    public sealed class StandInConnection : DbConnection
    {
        /// <summary>
        /// The connection holding an open transaction on this thread, by file. SQLite lets one connection
        /// write at a time, where SQL Server lets another session write other rows meanwhile; so a connection
        /// opened on a thread whose transaction is open on the same file works on that transaction's SQLite
        /// connection, and its changes commit or roll back with the transaction.
        /// </summary>
        [ThreadStatic] private static Dictionary<string, StandInConnection> transacting;
        private string connectionString = string.Empty;
        private bool shared;

        public StandInConnection() { }
        public StandInConnection(string connectionString) { ConnectionString = connectionString; }

        /// <summary>The SQLite connection doing the work.</summary>
        internal SqliteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (State != ConnectionState.Closed) throw new InvalidOperationException("The connection is open.");
                connectionString = value ?? string.Empty;
            }
        }

        public override string Database { get { return "main"; } }

        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object value;
                return builder.TryGetValue("Data Source", out value) || builder.TryGetValue("Server", out value) ? (string)value : string.Empty;
            }
        }

        public override string ServerVersion { get { return "SQL Server stand-in over SQLite " + (Inner != null ? Inner.ServerVersion : string.Empty); } }

        public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }

        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            if (DataSource.Length == 0) throw new InvalidOperationException("The connection string names no Data Source.");
            TSqlFunctions.Register();
            StandInConnection owner;
            if (transacting != null && transacting.TryGetValue(System.IO.Path.GetFullPath(DataSource), out owner) && owner.Inner != null)
            {
                Inner = owner.Inner;
                shared = true;
                return;
            }
            Inner = new SqliteConnection("Data Source=" + DataSource + ";Version=3;FailIfMissing=True;BinaryGUID=False;DateTimeFormat=ISO8601");
            Inner.Open();
            using (var pragma = Inner.CreateCommand())
            {
                // Writers wait for each other the way SQL Server sessions block, instead of failing at once.
                pragma.CommandText = "PRAGMA busy_timeout = 30000";
                pragma.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            if (Inner == null) return;
            if (!shared)
            {
                EndTransaction();
                Inner.Dispose();
            }
            Inner = null;
            shared = false;
        }

        /// <summary>Forgets this connection's transaction: later connections of the thread open their own.</summary>
        internal void EndTransaction()
        {
            StandInConnection owner;
            if (!shared && transacting != null && transacting.TryGetValue(System.IO.Path.GetFullPath(DataSource), out owner) && owner == this)
                transacting.Remove(System.IO.Path.GetFullPath(DataSource));
        }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException("The SQL Server stand-in serves one database."); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            var transaction = new StandInTransaction(this, Inner.BeginTransaction());
            if (!shared) (transacting = transacting ?? new Dictionary<string, StandInConnection>())[System.IO.Path.GetFullPath(DataSource)] = this;
            return transaction;
        }

        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }

        /// <summary>DataSourceInformation tells clients this is SQL Server with @name parameters.</summary>
        public override DataTable GetSchema(string collectionName)
        {
            if (!string.Equals(collectionName, DbMetaDataCollectionNames.DataSourceInformation, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The SQL Server stand-in has no schema collection " + collectionName + ".");
            var table = new DataTable(DbMetaDataCollectionNames.DataSourceInformation);
            table.Columns.Add(DbMetaDataColumnNames.DataSourceProductName);
            table.Columns.Add(DbMetaDataColumnNames.DataSourceProductVersion);
            table.Columns.Add(DbMetaDataColumnNames.ParameterMarkerFormat);
            table.Rows.Add("Microsoft SQL Server", ServerVersion, "@{0}");
            return table;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    /// <summary>A transaction on the SQLite connection.</summary>
    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection connection;

        internal StandInTransaction(StandInConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); connection.EndTransaction(); }
        public override void Rollback() { Inner.Rollback(); connection.EndTransaction(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Inner.Dispose(); connection.EndTransaction(); }
            base.Dispose(disposing);
        }
    }
}
