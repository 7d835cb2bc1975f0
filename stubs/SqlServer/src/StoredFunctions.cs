// Stand-in for Microsoft SQL Server (part of the SqlServerStandIn ADO.NET provider): the database's
// scalar user-defined functions (dbo.fn_...), whose bodies db/schema.sql holds in the table
// standin_function (name, params, body), inlined into the SQL that calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// A call name(a, b) of a function in standin_function (params "@x, @y"; body one SQL expression,
    /// a scalar subquery say, over the params) becomes (body) with each @x replaced by (a).
    /// </summary>
    internal static class StoredFunctions
    {
        private sealed class Function
        {
            public string[] Params;
            public string Body;
        }

        private static readonly ConditionalWeakTable<SqliteConnection, Dictionary<string, Function>> Loaded =
            new ConditionalWeakTable<SqliteConnection, Dictionary<string, Function>>();

        /// <summary>The command's SQLite text with the calls of stored functions inlined.</summary>
        public static string Inline(SqliteCommand command, string sql)
        {
            // Functions are read once per connection, so rows added to standin_function later go
            // unseen on that connection; SQL Server sees new functions at once.
            Dictionary<string, Function> functions = Loaded.GetValue(command.Connection, c => Load(command));
            return functions.Count == 0 ? sql : Inline(sql, functions, 0);
        }

        private static Dictionary<string, Function> Load(SqliteCommand command)
        {
            var functions = new Dictionary<string, Function>(StringComparer.OrdinalIgnoreCase);
            using (SqliteCommand read = command.Connection.CreateCommand())
            {
                read.Transaction = command.Transaction;
                read.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE name = 'standin_function'";
                if (Convert.ToInt64(read.ExecuteScalar()) == 0) return functions;
                read.CommandText = "SELECT name, params, body FROM standin_function";
                using (SqliteDataReader reader = read.ExecuteReader())
                    while (reader.Read())
                        functions[reader.GetString(0)] = new Function
                        {
                            Params = (reader.IsDBNull(1) ? string.Empty : reader.GetString(1)).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray(),
                            Body = reader.GetString(2)
                        };
            }
            return functions;
        }

        private static string Inline(string sql, Dictionary<string, Function> functions, int depth)
        {
            List<TSqlRewriter.Token> t = TSqlRewriter.Tokenize(sql);
            bool changed = false;
            for (int i = 0; i < t.Count; i++)
            {
                Function f;
                if (t[i].Kind != TSqlRewriter.Kind.Ident || !functions.TryGetValue(t[i].Text, out f)) continue;
                int open = i + 1;
                while (open < t.Count && t[open].Kind == TSqlRewriter.Kind.Space) open++;
                if (open == t.Count || !t[open].Is("(")) continue;
                var args = new List<string>();
                var arg = new List<TSqlRewriter.Token>();
                int close = open + 1, level = 0;
                for (; close < t.Count; close++)
                {
                    if (t[close].Is("(")) level++;
                    else if (t[close].Is(")") && level-- == 0) break;
                    if (level == 0 && t[close].Is(",")) { args.Add(string.Concat(arg)); arg.Clear(); }
                    else arg.Add(t[close]);
                }
                if (string.Concat(arg).Trim().Length > 0 || args.Count > 0) args.Add(string.Concat(arg));
                if (close == t.Count || args.Count != f.Params.Length)
                    throw new StandInException("Function '" + t[i].Text + "' takes " + f.Params.Length + " argument(s).");
                string body = string.Concat(TSqlRewriter.Tokenize(TSqlRewriter.Rewrite(f.Body)).Select(x =>
                {
                    int n = x.Kind == TSqlRewriter.Kind.Param ? Array.FindIndex(f.Params, p => string.Equals(p, x.Text, StringComparison.OrdinalIgnoreCase)) : -1;
                    // Each use of a parameter repeats the argument's text, so the argument runs
                    // once per use, where SQL Server evaluates it once.
                    return n < 0 ? x.Text : "(" + args[n] + ")";
                }));
                t.RemoveRange(i, close - i + 1);
                t.Insert(i, new TSqlRewriter.Token(TSqlRewriter.Kind.Op, "(" + body + ")"));
                changed = true;
            }
            string result = string.Concat(t);
            if (!changed) return result;
            // Any self-calling function throws here, since inlining never stops on a condition;
            // SQL Server allows nesting to 32 levels.
            if (depth > 16) throw new StandInException("Functions call each other too deeply.");
            return Inline(result, functions, depth + 1);
        }
    }
}
