// Stand-in for Microsoft SQL Server (part of the SqlServerStandIn ADO.NET provider): runs T-SQL
// text through the rewriter on SQLite, batches with variables and control flow (StandInBatch.cs),
// and stored procedures whose bodies the database holds in the table standin_procedure (name,
// params, body; see db/schema.sql), called by name or by EXEC text.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A SQL Server command: text, or a stored procedure call by name.</summary>
    public sealed partial class StandInCommand : DbCommand
    {
        private static readonly Regex SetStatement = new Regex(@"^SET\s+(@\w+)\s*=\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ExecStatement = new Regex(@"^\s*EXEC(?:UTE)?\s+([\w\.\[\]]+)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ExecArgument = new Regex(@"^(@\w+)\s*=\s*(.+)$", RegexOptions.Singleline);
        private static readonly Regex ParameterDeclaration = new Regex(@"^(@\w+)\s*(?:=\s*(.*?))?\s*(OUT|OUTPUT)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();
        private StandInConnection connection;

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.None;
        protected override DbConnection DbConnection { get { return connection; } set { connection = (StandInConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing, so a running command is not stopped, unlike SqlCommand.Cancel, which asks
        /// the server to abort it.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }

        public override int ExecuteNonQuery()
        {
            StandInCommand call = ExecCall();
            if (call != null) return call.ExecuteNonQuery();
            if (Interpreted)
            {
                int rows;
                Interpret(out rows);
                // A batch that changes no rows, such as one of only DECLAREs and SELECTs, returns
                // 0 here, where SqlCommand.ExecuteNonQuery returns -1.
                return rows;
            }
            using (SqliteCommand inner = Inner(CommandText, name => Supplied(name).Value))
                return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            StandInCommand call = ExecCall();
            if (call != null) return call.ExecuteScalar();
            if (Interpreted)
            {
                int rows;
                DataTable first = Interpret(out rows).FirstOrDefault();
                return first != null && first.Rows.Count > 0 ? first.Rows[0][0] : null;
            }
            using (SqliteCommand inner = Inner(CommandText, name => Supplied(name).Value))
                return inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            StandInCommand call = ExecCall();
            if (call != null) return call.ExecuteReader(behavior);
            if (Interpreted)
            {
                int rows;
                List<DataTable> results = Interpret(out rows);
                return new DataTableReader(results.Count > 0 ? results.ToArray() : new[] { new DataTable() });
            }
            return Inner(CommandText, name => Supplied(name).Value).ExecuteReader(behavior);
        }

        /// <summary>
        /// The stored procedure call of "EXEC[UTE] name @arg = value, ..." text, or null for other text.
        /// Each named argument's value is the supplied parameter it names, a literal, or a bare word,
        /// which SQL Server takes as that text.
        /// </summary>
        private StandInCommand ExecCall()
        {
            Match exec = CommandType == CommandType.Text ? ExecStatement.Match(CommandText) : Match.Empty;
            if (!exec.Success) return null;
            var call = new StandInCommand { CommandType = CommandType.StoredProcedure, CommandText = exec.Groups[1].Value, CommandTimeout = CommandTimeout, Connection = connection, Transaction = Transaction };
            var argument = new System.Text.StringBuilder();
            int depth = 0;
            foreach (TSqlRewriter.Token tok in TSqlRewriter.Tokenize(exec.Groups[2].Value + ","))
            {
                depth += tok.Is("(") ? 1 : tok.Is(")") ? -1 : 0;
                if (depth > 0 || !tok.Is(",")) { argument.Append(tok.Text); continue; }
                string text = argument.ToString().Trim();
                argument.Length = 0;
                if (text.Length == 0) continue;
                Match named = ExecArgument.Match(text);
                // Positional arguments (EXEC proc 1, 2) raise this error here, while SQL Server
                // binds them to the procedure's parameters in declared order.
                if (!named.Success) throw new StandInException("The stand-in takes only named EXEC arguments (@name = value): '" + text + "'.");
                string value = named.Groups[2].Value;
                object given;
                if (value.StartsWith("@")) given = Supplied(value).Value;
                else if (Regex.IsMatch(value, @"^[A-Za-z_]\w*$") && !value.Equals("NULL", StringComparison.OrdinalIgnoreCase)) given = value;
                else using (SqliteCommand literal = Inner("SELECT " + value, n => Supplied(n).Value)) given = literal.ExecuteScalar();
                call.Parameters.Add(new StandInParameter { ParameterName = named.Groups[1].Value, Value = given });
            }
            return call;
        }

        private StandInParameter Supplied(string name)
        {
            StandInParameter p = parameters.Find(name);
            if (p == null) throw new StandInException("Must declare the scalar variable \"" + name + "\".");
            return p;
        }

        /// <summary>The SQLite command for T-SQL text, with the parameters it names bound.</summary>
        private SqliteCommand Inner(string text, Func<string, object> valueOf)
        {
            if (connection == null || connection.State != ConnectionState.Open) throw new InvalidOperationException("The command needs an open connection.");
            SqliteCommand inner = connection.Inner.CreateCommand();
            inner.CommandTimeout = CommandTimeout;
            var transaction = Transaction as StandInTransaction;
            if (transaction != null) inner.Transaction = transaction.Inner;
            var dates = new HashSet<string>(TSqlRewriter.ParameterNames(text).Where(n => IsDate(valueOf, n)), StringComparer.OrdinalIgnoreCase);
            inner.CommandText = StoredFunctions.Inline(inner, TSqlRewriter.Rewrite(text, dates));
            foreach (string name in TSqlRewriter.ParameterNames(inner.CommandText))
                inner.Parameters.Add(new SqliteParameter(name, ToSqlite(valueOf(name))));
            return inner;
        }

        /// <summary>True when the parameter is supplied with a datetime (SQL Server then reads what it is compared with as one).</summary>
        private static bool IsDate(Func<string, object> valueOf, string name)
        {
            try { return valueOf(name) is DateTime; }
            catch (StandInException) { return false; }
        }

        private static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Guid || value is char) return value.ToString();
            if (value is Enum) return Convert.ToInt64(value);
            return value;
        }

        /// <summary>
        /// Runs the stored procedure named by CommandText: binds the supplied parameters to the
        /// declared ones, runs the body's statements in order, returns the SELECT results and sets
        /// the output parameters.
        /// </summary>
        private List<DataTable> RunProcedure(out int rows)
        {
            string name = CommandText.Trim().Replace("[", string.Empty).Replace("]", string.Empty);
            if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
            string declared, body;
            using (SqliteCommand lookup = Inner("SELECT params, body FROM standin_procedure WHERE name = @name", n => name))
            using (SqliteDataReader reader = lookup.ExecuteReader())
            {
                if (!reader.Read()) throw new StandInException("Could not find stored procedure '" + name + "'.");
                declared = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                body = reader.GetString(1);
            }

            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string declaration in TSqlRewriter.SplitStatements(declared.Replace(',', ';')))
            {
                Match m = ParameterDeclaration.Match(declaration.Trim());
                if (!m.Success) throw new StandInException("Bad parameter declaration '" + declaration + "' of procedure '" + name + "'.");
                string key = StandInParameter.Normalize(m.Groups[1].Value);
                StandInParameter supplied = parameters.Find(key);
                if (supplied != null)
                    values[key] = supplied.Direction == ParameterDirection.Output ? DBNull.Value : supplied.Value ?? DBNull.Value;
                else if (m.Groups[2].Success && m.Groups[2].Value.Length > 0)
                    using (SqliteCommand literal = Inner("SELECT " + m.Groups[2].Value, n => null)) values[key] = literal.ExecuteScalar();
                else
                    throw new StandInException("Procedure or function '" + name + "' expects parameter '@" + key + "', which was not supplied.");
            }
            foreach (StandInParameter p in parameters)
                if (p.Direction != ParameterDirection.ReturnValue && !values.ContainsKey(p.Key))
                    throw new StandInException("@" + p.Key + " is not a parameter for procedure " + name + ".");

            Func<string, object> valueOf = n =>
            {
                object v;
                if (!values.TryGetValue(StandInParameter.Normalize(n), out v)) throw new StandInException("Must declare the scalar variable \"" + n + "\".");
                return v;
            };
            var results = new List<DataTable>();
            rows = 0;
            foreach (string statement in TSqlRewriter.SplitStatements(body))
            {
                Match set = SetStatement.Match(statement);
                if (set.Success)
                {
                    using (SqliteCommand c = Inner("SELECT " + set.Groups[2].Value, valueOf))
                        values[StandInParameter.Normalize(set.Groups[1].Value)] = c.ExecuteScalar() ?? DBNull.Value;
                }
                else if (Regex.IsMatch(statement, @"^(SELECT|WITH)\b", RegexOptions.IgnoreCase))
                {
                    using (SqliteCommand c = Inner(statement, valueOf))
                    using (SqliteDataReader reader = c.ExecuteReader()) results.Add(Materialize(reader));
                }
                else
                {
                    using (SqliteCommand c = Inner(statement, valueOf)) rows += c.ExecuteNonQuery();
                }
            }
            // A ReturnValue parameter is left unchanged here, where SQL Server sets it to the
            // procedure's RETURN code.
            foreach (StandInParameter p in parameters)
                if (p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.InputOutput)
                    p.Value = values[p.Key];
            return results;
        }

        /// <summary>A procedure's result set, read whole (columns typed by their values, as SQLite's are).</summary>
        private static DataTable Materialize(SqliteDataReader reader)
        {
            var table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string column = reader.GetName(i);
                // A repeated column name gets its ordinal appended here, so two columns named id
                // at ordinals 0 and 1 become id and id1. SQL Server returns both under the same
                // name.
                table.Columns.Add(table.Columns.Contains(column) ? column + i : column, typeof(object));
            }
            var values = new object[reader.FieldCount];
            while (reader.Read())
            {
                reader.GetValues(values);
                table.Rows.Add(values);
            }
            return table;
        }
    }

    /// <summary>An error the stand-in raises as SQL Server would (unknown procedure, missing parameter).</summary>
    public sealed class StandInException : DbException
    {
        public StandInException(string message) : base(message) { }
    }
}
