// Stand-in for Microsoft SQL Server (part of the SqlServerStandIn ADO.NET provider): runs a T-SQL
// batch with local variables and control flow, statement by statement on SQLite: DECLARE of
// variables (typed as declared: char(n) padded, (var)char(n) cut, integers whole) and of table
// variables (a temporary table; an IDENTITY column numbers the rows), SET @v = ..., SELECT @v = ...
// (the last row assigns; no row leaves the variables), IF/ELSE, WHILE, BEGIN/END, @@ROWCOUNT and
// RETURN; SET options and PRINT do nothing. Statements need no ';' between them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;
using Token = SqlServerStandIn.TSqlRewriter.Token;

namespace SqlServerStandIn
{
    public sealed partial class StandInCommand
    {
        private static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "IF", "WHILE", "BEGIN", "END", "ELSE", "RETURN", "EXEC", "EXECUTE", "PRINT", "TRUNCATE" };
        private static int tableVariables;

        /// <summary>True for text with DECLARE or WHILE, or that starts with IF or a BEGIN block.</summary>
        private static bool IsBatch(string sql)
        {
            if (!Regex.IsMatch(sql, @"\b(DECLARE|WHILE|IF|BEGIN)\b", RegexOptions.IgnoreCase)) return false;
            List<Token> t = TSqlRewriter.Tokenize(sql).Where(x => x.Kind != TSqlRewriter.Kind.Space).ToList();
            return t.Any(x => x.Is("DECLARE") || x.Is("WHILE")) || (t.Count > 1 && (t[0].Is("IF") || (t[0].Is("BEGIN") && !t[1].Is("TRAN") && !t[1].Is("TRANSACTION"))));
        }

        /// <summary>True when the stand-in runs the command itself: a stored procedure or a batch.</summary>
        private bool Interpreted
        {
            get { return CommandType == CommandType.StoredProcedure || (CommandType == CommandType.Text && IsBatch(CommandText)); }
        }

        private List<DataTable> Interpret(out int rows)
        {
            return CommandType == CommandType.StoredProcedure ? RunProcedure(out rows) : RunBatch(out rows);
        }

        /// <summary>A statement of a batch: a simple one (Text), a block, IF or WHILE.</summary>
        private sealed class Statement
        {
            public List<Token> Text;
            public List<Token> Condition;
            public List<Statement> Body = new List<Statement>();
            public Statement Else;
            public bool IsWhile;
        }

        /// <summary>The batch's variables and table variables while it runs.</summary>
        private sealed class BatchState
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, string> Tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, string> Columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly List<DataTable> Results = new List<DataTable>();
            public long RowCount;
            public int Changed;
            public bool Returned;
        }

        /// <summary>Runs the batch: returns its result sets; rows is the number of rows it changed.</summary>
        private List<DataTable> RunBatch(out int rows)
        {
            List<Token> t = TSqlRewriter.Tokenize(CommandText);
            int p = 0;
            var batch = new List<Statement>();
            while (Skip(t, ref p) < t.Count) batch.Add(Parse(t, ref p));
            var state = new BatchState();
            foreach (StandInParameter supplied in parameters) state.Values[supplied.Key] = supplied.Value ?? DBNull.Value;
            try
            {
                Run(batch, state);
            }
            finally
            {
                foreach (string table in state.Tables.Values)
                    using (SqliteCommand drop = Inner("DROP TABLE IF EXISTS temp." + table, n => null)) drop.ExecuteNonQuery();
            }
            rows = state.Changed;
            return state.Results;
        }

        private static int Skip(List<Token> t, ref int p)
        {
            while (p < t.Count && (t[p].Kind == TSqlRewriter.Kind.Space || t[p].Is(";"))) p++;
            return p;
        }

        private static Token NextToken(List<Token> t, int p)
        {
            while (p < t.Count && t[p].Kind == TSqlRewriter.Kind.Space) p++;
            return p < t.Count ? t[p] : null;
        }

        private static Statement Parse(List<Token> t, ref int p)
        {
            Skip(t, ref p);
            Token first = t[p];
            Token second = NextToken(t, p + 1);
            var s = new Statement();
            if (first.Is("BEGIN") && (second == null || !(second.Is("TRAN") || second.Is("TRANSACTION"))))
            {
                p++;
                while (Skip(t, ref p) < t.Count && !t[p].Is("END")) s.Body.Add(Parse(t, ref p));
                if (p == t.Count) throw new StandInException("BEGIN without END.");
                p++;
                return s;
            }
            if (first.Is("IF") || first.Is("WHILE"))
            {
                p++;
                s.IsWhile = first.Is("WHILE");
                s.Condition = Simple(t, ref p, true);
                s.Body.Add(Parse(t, ref p));
                Token next = NextToken(t, p);
                if (!s.IsWhile && next != null && next.Is("ELSE"))
                {
                    while (!t[p].Is("ELSE")) p++;
                    p++;
                    s.Else = Parse(t, ref p);
                }
                return s;
            }
            s.Text = Simple(t, ref p, false);
            return s;
        }

        /// <summary>
        /// The tokens up to where the next statement starts (or ';'): a statement keyword outside
        /// brackets, except a SELECT after UNION or an INSERT's SELECT, an UPDATE's SET, and a CASE's ELSE/END.
        /// </summary>
        private static List<Token> Simple(List<Token> t, ref int p, bool condition)
        {
            var text = new List<Token>();
            int depth = 0, cases = 0;
            string kind = condition ? "IF" : t[p].Text.ToUpperInvariant();
            bool selected = false, set = false;
            Token previous = null;
            for (; p < t.Count; p++)
            {
                Token x = t[p];
                if (depth == 0 && x.Is(";")) { p++; break; }
                if (depth == 0 && text.Count > 0 && x.Kind == TSqlRewriter.Kind.Ident && Starters.Contains(x.Text))
                {
                    bool part = (x.Is("END") || x.Is("ELSE")) && cases > 0
                        || x.Is("SELECT") && (previous != null && (previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT")) || kind == "INSERT" && !selected)
                        || x.Is("SET") && kind == "UPDATE" && !set;
                    if (!part) break;
                }
                if (x.Is("(")) depth++;
                else if (x.Is(")")) depth--;
                else if (x.Is("CASE")) cases++;
                else if (x.Is("END") && cases > 0) cases--;
                else if (x.Is("SELECT") || x.Is("VALUES")) selected = true;
                else if (x.Is("SET")) set = true;
                text.Add(x);
                if (x.Kind != TSqlRewriter.Kind.Space) previous = x;
            }
            return text;
        }

        private void Run(List<Statement> statements, BatchState state)
        {
            foreach (Statement s in statements)
            {
                if (state.Returned) return;
                if (s.Text != null) Execute(s.Text, state);
                else if (s.Condition == null) Run(s.Body, state);
                else if (s.IsWhile) while (!state.Returned && Holds(s.Condition, state)) Run(s.Body, state);
                else if (Holds(s.Condition, state)) Run(s.Body, state);
                else if (s.Else != null) Run(new List<Statement> { s.Else }, state);
            }
        }

        private bool Holds(List<Token> condition, BatchState state)
        {
            using (SqliteCommand c = Inner("SELECT CASE WHEN " + Text(condition, state) + " THEN 1 ELSE 0 END", n => Variable(state, n)))
                return Convert.ToInt64(c.ExecuteScalar()) == 1;
        }

        private object Variable(BatchState state, string name)
        {
            object v;
            if (!state.Values.TryGetValue(StandInParameter.Normalize(name), out v)) throw new StandInException("Must declare the scalar variable \"" + name + "\".");
            return v;
        }

        private void Assign(BatchState state, string name, object value)
        {
            string key = StandInParameter.Normalize(name);
            if (!state.Values.ContainsKey(key)) throw new StandInException("Must declare the scalar variable \"" + name + "\".");
            string type;
            state.Types.TryGetValue(key, out type);
            state.Values[key] = Typed(value, type);
        }

        /// <summary>A value as a variable of the declared type holds it.</summary>
        private static object Typed(object value, string type)
        {
            if (value == null || value is DBNull || type == null) return value ?? DBNull.Value;
            Match m = Regex.Match(type, @"^\s*(\w+)\s*(?:\(\s*(\d+)[^)]*\))?", RegexOptions.IgnoreCase);
            string name = m.Groups[1].Value.ToLowerInvariant();
            if (name.EndsWith("char") || name == "text" || name == "ntext")
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                int length = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : name.EndsWith("char") ? 1 : int.MaxValue;
                if (text.Length > length) text = text.Substring(0, length);
                return name == "char" || name == "nchar" ? text.PadRight(length) : text;
            }
            if (name == "int" || name == "bigint" || name == "smallint" || name == "tinyint" || name == "bit")
                return Convert.ToInt64(value is string ? decimal.Parse((string)value, CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture);
            // Only strings are converted, and to double, so the declared scale is not applied:
            // DECLARE @d decimal(10,2) = 1.239 keeps 1.239 here, where SQL Server rounds it to
            // 1.24.
            if ((name == "numeric" || name == "decimal" || name == "float" || name == "real" || name == "money") && value is string)
                return double.Parse((string)value, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>The statement's text: table variables as their tables, @@ROWCOUNT as its value.</summary>
        private static string Text(IEnumerable<Token> tokens, BatchState state)
        {
            return string.Concat(tokens.Select(x =>
            {
                string table;
                if (x.Kind == TSqlRewriter.Kind.Param && x.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) return state.RowCount.ToString(CultureInfo.InvariantCulture);
                return x.Kind == TSqlRewriter.Kind.Param && state.Tables.TryGetValue(x.Text, out table) ? "temp." + table : x.Text;
            }));
        }

        private static List<List<Token>> SplitTopLevel(List<Token> t, string separator)
        {
            var parts = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            foreach (Token x in t)
            {
                if (x.Is("(")) depth++;
                else if (x.Is(")")) depth--;
                if (depth == 0 && x.Is(separator)) parts.Add(new List<Token>());
                else parts[parts.Count - 1].Add(x);
            }
            return parts;
        }

        private void Execute(List<Token> statement, BatchState state)
        {
            List<Token> words = statement.Where(x => x.Kind != TSqlRewriter.Kind.Space).ToList();
            if (words.Count == 0) return;
            Token first = words[0];
            if (first.Is("DECLARE")) { Declare(statement.SkipWhile(x => !x.Is("DECLARE")).Skip(1).ToList(), state); return; }
            // SET options such as SET NOCOUNT ON, and PRINT statements, have no effect here, where
            // SQL Server applies the option to the session and sends the PRINT text to the client
            // as an informational message.
            if (first.Is("PRINT") || (first.Is("SET") && words.Count > 1 && words[1].Kind != TSqlRewriter.Kind.Param)) return;
            if (first.Is("RETURN")) { state.Returned = true; return; }
            if (first.Is("SET"))
            {
                int eq = statement.FindIndex(x => x.Is("="));
                using (SqliteCommand c = Inner("SELECT " + Text(statement.Skip(eq + 1), state), n => Variable(state, n)))
                    Assign(state, words[1].Text, c.ExecuteScalar());
                state.RowCount = 1;
                return;
            }
            if (first.Is("SELECT") && words.Count > 2 && words[1].Kind == TSqlRewriter.Kind.Param && words[2].Is("="))
            {
                SelectInto(statement, state);
                return;
            }
            if (first.Is("INSERT")) statement = WithColumns(statement, state);
            using (SqliteCommand c = Inner(Text(statement, state), n => Variable(state, n)))
            {
                if (first.Is("SELECT") || first.Is("WITH"))
                {
                    using (SqliteDataReader reader = c.ExecuteReader())
                    {
                        DataTable table = Materialize(reader);
                        state.Results.Add(table);
                        state.RowCount = table.Rows.Count;
                    }
                }
                else
                {
                    state.RowCount = c.ExecuteNonQuery();
                    state.Changed += (int)state.RowCount;
                }
            }
        }

        /// <summary>DECLARE @v type [= value], ... or DECLARE @t TABLE (columns).</summary>
        private void Declare(List<Token> items, BatchState state)
        {
            foreach (List<Token> item in SplitTopLevel(items, ","))
            {
                List<Token> words = item.Where(x => x.Kind != TSqlRewriter.Kind.Space).ToList();
                string name = words[0].Text;
                int at = words.Count > 1 && words[1].Is("AS") ? 2 : 1;
                if (words[at].Is("TABLE"))
                {
                    int open = item.FindIndex(x => x.Is("("));
                    var columns = SplitTopLevel(item.Skip(open + 1).Take(item.FindLastIndex(x => x.Is(")")) - open - 1).ToList(), ",")
                        .Select(c => string.Concat(c).Trim()).ToList();
                    string table = "standin_tv_" + Interlocked.Increment(ref tableVariables);
                    // An IDENTITY column becomes SQLite's INTEGER PRIMARY KEY, so any seed and
                    // increment are dropped: with IDENTITY(10,5) the rows are numbered 1, 2, 3
                    // here, where SQL Server gives 10, 15, 20.
                    var definitions = columns.Select(c => Regex.IsMatch(c, @"\bIDENTITY\b", RegexOptions.IgnoreCase) ? Regex.Match(c, @"^\S+").Value + " INTEGER PRIMARY KEY" : c);
                    using (SqliteCommand create = Inner("CREATE TEMP TABLE " + table + " (" + string.Join(", ", definitions) + ")", n => null)) create.ExecuteNonQuery();
                    state.Tables[name] = table;
                    state.Columns[name] = string.Join(", ", columns.Where(c => !Regex.IsMatch(c, @"\bIDENTITY\b", RegexOptions.IgnoreCase)).Select(c => Regex.Match(c, @"^\S+").Value));
                    continue;
                }
                int eq = item.FindIndex(x => x.Is("="));
                string key = StandInParameter.Normalize(name);
                state.Types[key] = string.Concat((eq < 0 ? item : item.Take(eq)).SkipWhile(x => x.Kind != TSqlRewriter.Kind.Param).Skip(1).Where(x => !x.Is("AS"))).Trim();
                state.Values[key] = DBNull.Value;
                if (eq >= 0)
                    using (SqliteCommand c = Inner("SELECT " + Text(item.Skip(eq + 1), state), n => Variable(state, n))) Assign(state, name, c.ExecuteScalar());
            }
        }

        /// <summary>SELECT @a = x, @b = y [FROM ...]: the variables take the last row's values.</summary>
        private void SelectInto(List<Token> statement, BatchState state)
        {
            int from = -1, depth = 0;
            for (int i = 0; i < statement.Count && from < 0; i++)
            {
                if (statement[i].Is("(")) depth++;
                else if (statement[i].Is(")")) depth--;
                else if (depth == 0 && statement[i].Is("FROM")) from = i;
            }
            List<Token> list = (from < 0 ? statement : statement.Take(from)).SkipWhile(x => !x.Is("SELECT")).Skip(1).ToList();
            var names = new List<string>();
            var expressions = new List<string>();
            foreach (List<Token> item in SplitTopLevel(list, ","))
            {
                int eq = item.FindIndex(x => x.Is("="));
                names.Add(item.First(x => x.Kind == TSqlRewriter.Kind.Param).Text);
                expressions.Add(Text(item.Skip(eq + 1), state));
            }
            string sql = "SELECT " + string.Join(", ", expressions) + (from < 0 ? string.Empty : " " + Text(statement.Skip(from), state));
            state.RowCount = 0;
            using (SqliteCommand c = Inner(sql, n => Variable(state, n)))
            using (SqliteDataReader reader = c.ExecuteReader())
                while (reader.Read())
                {
                    state.RowCount++;
                    for (int i = 0; i < names.Count; i++) Assign(state, names[i], reader.GetValue(i));
                }
        }

        /// <summary>INSERT INTO @t SELECT/VALUES with no column list names the columns but the IDENTITY one.</summary>
        private static List<Token> WithColumns(List<Token> statement, BatchState state)
        {
            int target = statement.FindIndex(x => x.Kind == TSqlRewriter.Kind.Param);
            string columns;
            if (target < 0 || !state.Columns.TryGetValue(statement[target].Text, out columns)) return statement;
            Token next = NextToken(statement, target + 1);
            if (next != null && next.Is("(")) return statement;
            var result = new List<Token>(statement);
            result.Insert(target + 1, new Token(TSqlRewriter.Kind.Op, " (" + columns + ") "));
            return result;
        }
    }
}
