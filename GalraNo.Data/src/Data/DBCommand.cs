using System;
using System.Data;
using System.Data.Common;

namespace GalraNo.Data
{
    /// <summary>
    /// A command of the database's provider: made by DatabaseClient.CreateDBCommand (text or
    /// stored procedure, parameters bound) or by DbDriver.CreateCommand (filled in by the caller).
    /// </summary>
    public class DBCommand : IDisposable
    {
        /// <summary>The database types a parameter can be declared with.</summary>
        public enum DbDataTypes
        {
            String,
            NVarChar,
            NVarchar1000,
            NVarcharMax,
            NText,
            VarChar,
            Varchar = VarChar,
            VarcharMax,
            Char,
            CHAR = Char,
            CharType = Char,
            Int32,
            Int = Int32,
            Integer = Int32,
            IntType = Int32,
            V10Integer = Int32,
            SMALLINT,
            TinyIntUnsigned,
            UniqueIdentifier,
            GUID = UniqueIdentifier,
            GuidType = UniqueIdentifier,
            Sysguid = UniqueIdentifier,
            UniqueIdenNullActual = UniqueIdentifier,
            DateTime,
            DateTimeNonNull = DateTime,
            Timestamp = DateTime,
            Double,
            FloatType = Double,
            FloatNullActual = Double,
        }

        internal DBCommand(DbCommand command)
        {
            Command = command;
        }

        /// <summary>The provider's command.</summary>
        public DbCommand Command { get; private set; }

        public string CommandText
        {
            get { return Command.CommandText; }
            set { Command.CommandText = value; }
        }

        public CommandType CommandType
        {
            get { return Command.CommandType; }
            set { Command.CommandType = value; }
        }

        public int CommandTimeout
        {
            get { return Command.CommandTimeout; }
            set { Command.CommandTimeout = value; }
        }

        public DbConnection Connection
        {
            get { return Command.Connection; }
            set { Command.Connection = value; }
        }

        public DbParameterCollection Parameters
        {
            get { return Command.Parameters; }
        }

        public IDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return DatabaseClient.Guard(Command.CommandText, () => Command.ExecuteReader(behavior));
        }

        /// <summary>The first column of the first row; null when there is no row.</summary>
        public object ExecuteScalar()
        {
            return DatabaseClient.Guard(Command.CommandText, () => Command.ExecuteScalar());
        }

        public void Dispose()
        {
            Command.Dispose();
        }
    }

    /// <summary>The database's ADO.NET provider, named by its DbProviderFactories invariant name.</summary>
    public class DbDriver
    {
        internal DbDriver(string invariantName)
        {
            InvariantName = invariantName;
            Factory = DbProviderFactories.GetFactory(invariantName);
        }

        public string InvariantName { get; private set; }

        internal DbProviderFactory Factory { get; private set; }

        /// <summary>An empty command of the given type; the caller sets its text and connection.</summary>
        public DBCommand CreateCommand(CommandType commandType)
        {
            DbCommand command = Factory.CreateCommand();
            command.CommandType = commandType;
            return new DBCommand(command);
        }
    }

    /// <summary>The kind of database server behind a client.</summary>
    public enum DatabaseType
    {
        Unknown,
        SqlServer,
        MSSQL = SqlServer,
        Mssql = SqlServer,
    }

    /// <summary>A database error, carrying the SQL that failed.</summary>
    public class SmartDBException : Exception
    {
        public SmartDBException(string message, string sql, Exception inner)
            : base(message, inner)
        {
            Sql = sql;
        }

        public string Sql { get; private set; }
    }
}
