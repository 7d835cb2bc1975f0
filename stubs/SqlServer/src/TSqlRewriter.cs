// Stand-in for Microsoft SQL Server (part of the SqlServerStandIn ADO.NET provider): turns the
// T-SQL forms the program's SQL uses into SQLite's, for the SQLite engine that does the work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Rewrites T-SQL text into SQLite text: [names], N'..', table hints, {fn ..} escapes, dbo. prefixes,
    /// INFORMATION_SCHEMA views, TOP n, ISNULL, CONVERT and date-part arguments, string '+'
    /// (through STANDIN_ADD), and text comparisons that ignore case.
    /// </summary>
    internal static class TSqlRewriter
    {
        internal enum Kind { Space, Str, Ident, Quoted, Param, Num, Op }

        internal sealed class Token
        {
            public Kind Kind;
            public string Text;
            public Token(Kind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string text) { return (Kind == Kind.Ident || Kind == Kind.Op) && string.Equals(Text, text, StringComparison.OrdinalIgnoreCase); }
            public override string ToString() { return Text; }
        }

        private static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "PAGLOCK", "TABLOCK", "TABLOCKX", "XLOCK", "NOWAIT" };

        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "SELECT", "WHERE", "AND", "OR", "NOT", "ON", "WHEN", "THEN", "ELSE", "CASE", "AS", "IN", "IS", "LIKE", "BY",
              "SET", "VALUES", "FROM", "JOIN", "RETURN", "BETWEEN", "DISTINCT", "TOP", "HAVING", "UNION", "ALL", "EXISTS" };

        private static readonly HashSet<string> DatePartFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "DATEADD", "DATEDIFF", "DATEPART", "DATENAME" };

        /// <summary>The SQLite text for a T-SQL statement or batch; dateParameters: those bound to a datetime.</summary>
        public static string Rewrite(string sql, ICollection<string> dateParameters = null)
        {
            List<Token> t = Tokenize(sql);
            RemoveHints(t);
            RemoveOdbcEscapes(t);
            RemoveOwnerPrefixes(t);
            AddDeleteFrom(t);
            RewriteFunctions(t);
            RewriteTop(t);
            RewriteDateComparisons(t, dateParameters);
            RewritePlus(t);
            RewriteTextComparisons(t);
            RewriteOrderBy(t);
            return string.Concat(t.Select(x => x.Text));
        }

        /// <summary>The statements of a batch, split at top-level semicolons.</summary>
        public static List<string> SplitStatements(string sql)
        {
            var result = new List<string>();
            var sb = new StringBuilder();
            foreach (Token tok in Tokenize(sql))
            {
                // Only semicolons split; T-SQL statements need none, so a batch written without
                // them stays one statement, and GO is no separator here.
                if (tok.Is(";"))
                {
                    if (sb.ToString().Trim().Length > 0) result.Add(sb.ToString().Trim());
                    sb.Length = 0;
                }
                else sb.Append(tok.Text);
            }
            if (sb.ToString().Trim().Length > 0) result.Add(sb.ToString().Trim());
            return result;
        }

        /// <summary>The parameter names (with their '@') the text refers to.</summary>
        public static IEnumerable<string> ParameterNames(string sql)
        {
            return Tokenize(sql).Where(x => x.Kind == Kind.Param && !x.Text.StartsWith("@@")).Select(x => x.Text).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        internal static List<Token> Tokenize(string s)
        {
            var list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    // SQL Server takes any Unicode space (a no-break space, say) as whitespace; SQLite only ASCII.
                    list.Add(new Token(Kind.Space, new string(s.Substring(start, i - start).Select(w => w > '\u007f' ? ' ' : w).ToArray())));
                }
                else if (c == '-' && At(s, i + 1) == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    list.Add(new Token(Kind.Space, " "));
                }
                else if (c == '/' && At(s, i + 1) == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    list.Add(new Token(Kind.Space, " "));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1) == '\''))
                {
                    if (c != '\'') { i++; start = i; }
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'' && At(s, i + 1) == '\'') i += 2;
                        else if (s[i] == '\'') { i++; break; }
                        else i++;
                    }
                    list.Add(new Token(Kind.Str, s.Substring(start, i - start)));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    // The first ']' ends the name; SQL Server reads ']]' inside brackets as one
                    // ']'.
                    int end = s.IndexOf(close, i + 1);
                    if (end < 0) end = s.Length - 1;
                    list.Add(new Token(Kind.Quoted, "\"" + s.Substring(i + 1, end - i - 1).Replace("\"", "\"\"") + "\""));
                    i = end + 1;
                }
                else if (c == '@')
                {
                    i++;
                    while (i < s.Length && (IsWordPart(s[i]) || s[i] == '@')) i++;
                    list.Add(new Token(Kind.Param, s.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(At(s, i + 1)) || ((At(s, i + 1) == '-' || At(s, i + 1) == '+') && char.IsDigit(At(s, i + 2)))))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                    list.Add(new Token(Kind.Num, s.Substring(start, i - start)));
                }
                else if (IsWordStart(c))
                {
                    while (i < s.Length && IsWordPart(s[i])) i++;
                    list.Add(new Token(Kind.Ident, s.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    int len = two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||" || two == "!<" || two == "!>" ? 2 : 1;
                    list.Add(new Token(Kind.Op, s.Substring(i, len)));
                    i += len;
                }
            }
            return list;
        }

        private static char At(string s, int i) { return i < s.Length ? s[i] : '\0'; }
        private static bool IsWordStart(char c) { return char.IsLetter(c) || c == '_' || c == '#'; }
        private static bool IsWordPart(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$'; }

        private static int Next(List<Token> t, int i)
        {
            for (i++; i < t.Count; i++) if (t[i].Kind != Kind.Space) return i;
            return -1;
        }

        private static int Prev(List<Token> t, int i)
        {
            for (i--; i >= 0; i--) if (t[i].Kind != Kind.Space) return i;
            return -1;
        }

        private static bool IsOp(List<Token> t, int i, string op) { return i >= 0 && i < t.Count && t[i].Kind == Kind.Op && t[i].Text == op; }

        /// <summary>Index of the bracket matching the one at i (either direction).</summary>
        private static int Match(List<Token> t, int i)
        {
            bool forward = t[i].Text == "(";
            int depth = 0;
            for (int j = i; j >= 0 && j < t.Count; j += forward ? 1 : -1)
            {
                if (IsOp(t, j, "(")) depth += forward ? 1 : -1;
                else if (IsOp(t, j, ")")) depth += forward ? -1 : 1;
                if (depth == 0) return j;
            }
            throw new FormatException("Unbalanced parentheses in SQL.");
        }

        /// <summary>Drops table hints: WITH (NOLOCK), (nolock) and the like.</summary>
        private static void RemoveHints(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!IsOp(t, i, "(")) continue;
                int j = Next(t, i);
                if (j < 0 || t[j].Kind != Kind.Ident || !Hints.Contains(t[j].Text)) continue;
                int close = Match(t, i);
                int from = i;
                int p = Prev(t, i);
                if (p >= 0 && t[p].Is("WITH")) from = p;
                t.RemoveRange(from, close - from + 1);
                t.Insert(from, new Token(Kind.Space, " "));
                i = from;
            }
        }

        /// <summary>ODBC scalar function escapes: {fn NAME(args)} becomes NAME(args); NOW is GETDATE.</summary>
        private static void RemoveOdbcEscapes(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int fn = Next(t, i);
                // Only {fn ...} escapes are removed and only NOW is renamed; date and time escapes
                // such as {d '...'} or {ts '...'}, which SQL Server accepts, stay as they are.
                if (!IsOp(t, i, "{") || fn < 0 || !t[fn].Is("fn")) continue;
                int close = fn;
                while (close < t.Count && !IsOp(t, close, "}")) close++;
                if (close == t.Count) continue;
                t.RemoveAt(close);
                int name = Next(t, fn);
                if (name > 0 && t[name].Is("NOW")) t[name].Text = "GETDATE";
                t.RemoveRange(i, fn - i + 1);
            }
        }

        /// <summary>
        /// Drops owner and database prefixes (dbo.name and db.dbo.name become name);
        /// INFORMATION_SCHEMA.X and sys.X become the views information_schema_x and sys_x.
        /// </summary>
        private static void RemoveOwnerPrefixes(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if ((t[i].Is("INFORMATION_SCHEMA") || t[i].Is("sys")) && IsOp(t, i + 1, ".") && i + 2 < t.Count && t[i + 2].Kind == Kind.Ident)
                {
                    t[i].Text = t[i].Text.ToLowerInvariant() + "_" + t[i + 2].Text.ToLowerInvariant();
                    t.RemoveRange(i + 1, 2);
                    continue;
                }
                if (!t[i].Is("dbo") || !IsOp(t, i + 1, ".")) continue;
                int from = i;
                // Only dbo is dropped; a name under any other schema reaches SQLite with its
                // prefix, which SQLite reads as a database name.
                if (IsOp(t, i - 1, ".") && i >= 2 && t[i - 2].Kind == Kind.Ident) from = i - 2;
                t.RemoveRange(from, i + 2 - from);
                i = from - 1;
            }
        }

        /// <summary>DELETE table WHERE ... (FROM left out) becomes DELETE FROM table WHERE ...</summary>
        private static void AddDeleteFrom(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("DELETE")) continue;
                int table = Next(t, i), before = Prev(t, i);
                if (before >= 0 && new[] { "ON", "AFTER", "BEFORE", "OF", "FOR", "," }.Any(w => t[before].Is(w))) continue; // a trigger's or key's DELETE
                if (table < 0 || t[table].Kind == Kind.Op || t[table].Is("FROM") || t[table].Is("TOP")) continue;
                int after = Next(t, table);
                if (after >= 0 && t[after].Is("FROM")) continue;
                t.InsertRange(table, new[] { new Token(Kind.Ident, "FROM"), new Token(Kind.Space, " ") });
            }
        }

        private static void RewriteFunctions(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind != Kind.Ident) continue;
                int open = Next(t, i);
                if (!IsOp(t, open, "(")) continue;
                // SQL Server's ISNULL gives the first argument's type, cutting a longer
                // replacement to its length; SQLite's IFNULL does not.
                if (t[i].Is("ISNULL")) t[i].Text = "IFNULL";
                else if (DatePartFunctions.Contains(t[i].Text))
                {
                    int a = Next(t, open);
                    if (a > 0 && t[a].Kind == Kind.Ident) t[a] = new Token(Kind.Str, "'" + t[a].Text.ToLowerInvariant() + "'");
                }
                else if (t[i].Is("CONVERT"))
                {
                    // CONVERT(type, expr[, style]) -> STANDIN_CONVERT('type', expr[, style])
                    int comma = open + 1;
                    while (comma < t.Count && !IsOp(t, comma, ",")) comma = IsOp(t, comma, "(") ? Match(t, comma) + 1 : comma + 1;
                    string type = string.Concat(t.Skip(open + 1).Take(comma - open - 1).Select(x => x.Text)).Trim();
                    t.RemoveRange(open + 1, comma - open - 1);
                    t.Insert(open + 1, new Token(Kind.Str, "'" + type.ToLowerInvariant() + "'"));
                    t[i].Text = "STANDIN_CONVERT";
                }
            }
        }

        /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n.</summary>
        private static void RewriteTop(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int top = Next(t, i);
                if (top > 0 && (t[top].Is("DISTINCT") || t[top].Is("ALL"))) top = Next(t, top);
                // Only TOP after SELECT is rewritten; UPDATE, DELETE and INSERT with TOP (n),
                // which SQL Server accepts, pass on unchanged.
                if (top < 0 || !t[top].Is("TOP")) continue;
                int n = Next(t, top);
                int last = n;
                string count;
                if (IsOp(t, n, "("))
                {
                    last = Match(t, n);
                    count = string.Concat(t.Skip(n + 1).Take(last - n - 1).Select(x => x.Text)).Trim();
                }
                else count = t[n].Text;
                int after = Next(t, last);
                if (after > 0 && t[after].Is("PERCENT")) throw new NotSupportedException("TOP ... PERCENT is not supported by the SQL Server stand-in.");
                t.RemoveRange(top, last - top + 1);
                int depth = 0, end = top;
                bool union = false;
                for (; end < t.Count; end++)
                {
                    if (IsOp(t, end, "(")) depth++;
                    else if (IsOp(t, end, ")")) { if (depth == 0) break; depth--; }
                    else if (depth == 0 && IsOp(t, end, ";")) break;
                    else if (depth == 0 && IsSetOperator(t[end])) { union = true; break; }
                }
                // A TOP branch of a UNION (followed by one, or after one inside brackets, where T-SQL
                // lets each branch keep its ORDER BY) becomes SELECT * FROM (branch LIMIT n).
                if (union || (IsOp(t, end, ")") && IsSetOperator(t, Prev(t, i))))
                {
                    t.Insert(end, new Token(Kind.Op, ")"));
                    t.Insert(end, new Token(Kind.Op, " LIMIT " + count + " "));
                    t.InsertRange(i, Tokenize("SELECT * FROM ("));
                }
                else t.Insert(end, new Token(Kind.Op, " LIMIT " + count + " "));
            }
        }

        private static bool IsSetOperator(Token token) { return token.Is("UNION") || token.Is("EXCEPT") || token.Is("INTERSECT"); }

        /// <summary>True when the token at i ends a set operator (UNION [ALL], EXCEPT, INTERSECT).</summary>
        private static bool IsSetOperator(List<Token> t, int i)
        {
            if (i >= 0 && t[i].Is("ALL")) i = Prev(t, i);
            return i >= 0 && IsSetOperator(t[i]);
        }

        /// <summary>
        /// A value compared with GETDATE() or GETUTCDATE() is read as a datetime, as SQL Server converts
        /// it: x &lt; GETDATE() becomes STANDIN_DATE(x) &lt; GETDATE(), so 'yyyyMMdd' text compares as a date.
        /// So is a value compared with a parameter bound to a datetime, and the parameter takes the same form.
        /// </summary>
        private static void RewriteDateComparisons(List<Token> t, ICollection<string> dateParameters)
        {
            for (int i = 0; i < t.Count; i++)
            {
                // Only comparisons with GETDATE, GETUTCDATE or a datetime parameter are converted;
                // SQL Server also converts text compared with a datetime column, which here still
                // compares as text.
                bool parameter = t[i].Kind == Kind.Param && dateParameters != null && dateParameters.Contains(t[i].Text);
                if (!parameter && (!(t[i].Is("GETDATE") || t[i].Is("GETUTCDATE")) || !IsOp(t, Next(t, i), "("))) continue;
                int before = Prev(t, i), after = Next(t, parameter ? i : Match(t, Next(t, i)));
                int start = -1, end = -1;
                if (IsComparison(t, before) && !IsAssignment(t, before) && EndsOperand(t, Prev(t, before)))
                {
                    end = Prev(t, before);
                    start = OperandStart(t, end);
                }
                else if (IsComparison(t, after) && Next(t, after) > 0)
                {
                    start = Next(t, after);
                    end = OperandEnd(t, start);
                }
                if (start < 0) continue;
                t.Insert(end + 1, new Token(Kind.Op, ")"));
                t.Insert(start, new Token(Kind.Op, "("));
                t.Insert(start, new Token(Kind.Ident, "STANDIN_DATE"));
                if (start < i) i += 3;
                if (!parameter) continue;
                t.Insert(i + 1, new Token(Kind.Op, ")"));
                t.Insert(i, new Token(Kind.Op, "("));
                t.Insert(i, new Token(Kind.Ident, "STANDIN_DATE"));
                i += 3;
            }
        }

        /// <summary>
        /// SQL Server compares text ignoring case (its default collation): the right operand of each
        /// comparison gets COLLATE NOCASE, which SQLite then uses (numbers compare as before).
        /// </summary>
        private static void RewriteTextComparisons(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int start = Next(t, i);
                if (!IsComparison(t, i) || IsAssignment(t, i) || !EndsOperand(t, Prev(t, i)) || start < 0
                    || t[start].Is("ALL") || t[start].Is("ANY") || t[start].Is("SOME")) continue;
                // SQLite's NOCASE folds only ASCII letters, where SQL Server's case-insensitive
                // collations fold all letters; SQL Server also ignores trailing blanks in '=',
                // which SQLite does not.
                t.Insert(OperandEnd(t, start) + 1, new Token(Kind.Op, " COLLATE NOCASE"));
            }
        }

        /// <summary>
        /// SQL Server sorts text ignoring case too: each ORDER BY term gets COLLATE NOCASE (numbers
        /// sort as before), before its ASC or DESC.
        /// </summary>
        private static void RewriteOrderBy(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("ORDER") || Next(t, i) < 0 || !t[Next(t, i)].Is("BY")) continue;
                var at = new List<int>();
                int depth = 0, end = -1;
                bool closed = false;
                for (int j = Next(t, Next(t, i)); j >= 0 && j < t.Count; j++)
                {
                    if (depth == 0 && (IsOp(t, j, ")") || IsOp(t, j, ";") || System.Text.RegularExpressions.Regex.IsMatch(t[j].Text, @"^\s*LIMIT\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                        || t[j].Is("OFFSET") || t[j].Is("FOR") || t[j].Is("OPTION") || IsSetOperator(t[j]))) break;
                    if (depth == 0 && (IsOp(t, j, ",") || t[j].Is("ASC") || t[j].Is("DESC") || t[j].Is("COLLATE")))
                    {
                        if (!closed && end > 0 && !t[j].Is("COLLATE")) at.Add(end);
                        closed = !IsOp(t, j, ",");
                        end = -1;
                        continue;
                    }
                    if (IsOp(t, j, "(")) depth++;
                    else if (IsOp(t, j, ")")) depth--;
                    if (!closed && t[j].Kind != Kind.Space) end = j + 1;
                }
                if (!closed && end > 0) at.Add(end);
                // As with comparisons, only ASCII letters sort without regard to case here.
                for (int k = at.Count - 1; k >= 0; k--) t.Insert(at[k], new Token(Kind.Op, " COLLATE NOCASE"));
            }
        }

        /// <summary>True when the '=' at i sets a column in an UPDATE's SET list (SET a = 1, b = GETDATE()).</summary>
        private static bool IsAssignment(List<Token> t, int i)
        {
            if (!IsOp(t, i, "=")) return false;
            for (int j = Prev(t, i); j >= 0; j = Prev(t, j))
            {
                if (IsOp(t, j, ")")) j = Match(t, j);
                else if (t[j].Is("END")) j = OperandStart(t, j);
                else if (IsOp(t, j, "(")) return false;
                else if (t[j].Is("SET")) return true;
                else if (t[j].Kind == Kind.Ident && Keywords.Contains(t[j].Text)) return false;
            }
            return false;
        }

        private static bool IsComparison(List<Token> t, int i)
        {
            return i >= 0 && i < t.Count && t[i].Kind == Kind.Op && new[] { "<", ">", "<=", ">=", "=", "<>", "!=" }.Contains(t[i].Text);
        }

        private static bool EndsOperand(List<Token> t, int i)
        {
            if (i < 0) return false;
            switch (t[i].Kind)
            {
                case Kind.Str: case Kind.Num: case Kind.Param: case Kind.Quoted: return true;
                case Kind.Ident: return t[i].Is("END") || t[i].Is("NULL") || !Keywords.Contains(t[i].Text);
                default: return IsOp(t, i, ")");
            }
        }

        /// <summary>First token of the operand ending at i (a name, literal, call, group or CASE).</summary>
        private static int OperandStart(List<Token> t, int i)
        {
            if (IsOp(t, i, ")"))
            {
                int open = Match(t, i);
                int fn = Prev(t, open);
                return fn >= 0 && t[fn].Kind == Kind.Ident && !Keywords.Contains(t[fn].Text) ? fn : open;
            }
            if (t[i].Is("END"))
            {
                int depth = 0;
                for (int j = i; j >= 0; j--)
                {
                    if (t[j].Is("END")) depth++;
                    else if (t[j].Is("CASE") && --depth == 0) return j;
                }
            }
            while ((t[i].Kind == Kind.Ident || t[i].Kind == Kind.Quoted) && IsOp(t, Prev(t, i), "."))
            {
                int p = Prev(t, Prev(t, i));
                if (p < 0 || (t[p].Kind != Kind.Ident && t[p].Kind != Kind.Quoted)) break;
                i = p;
            }
            return i;
        }

        /// <summary>Last token of the operand starting at i.</summary>
        private static int OperandEnd(List<Token> t, int i)
        {
            if (IsOp(t, i, "-") || IsOp(t, i, "+")) i = Next(t, i);
            if (IsOp(t, i, "(")) return Match(t, i);
            if (t[i].Is("CASE"))
            {
                int depth = 0;
                for (int j = i; j < t.Count; j++)
                {
                    if (t[j].Is("CASE")) depth++;
                    else if (t[j].Is("END") && --depth == 0) return j;
                }
            }
            int n = Next(t, i);
            if (t[i].Kind == Kind.Ident && IsOp(t, n, "(")) return Match(t, n);
            while ((t[i].Kind == Kind.Ident || t[i].Kind == Kind.Quoted) && IsOp(t, Next(t, i), "."))
            {
                int q = Next(t, Next(t, i));
                if (q < 0) break;
                i = q;
                n = Next(t, i);
                if (t[i].Kind == Kind.Ident && IsOp(t, n, "(")) return Match(t, n);
            }
            return i;
        }

        /// <summary>
        /// Binary '+' becomes STANDIN_ADD(a, b), which adds numbers and joins text as SQL Server
        /// does; '+' between two number literals stays.
        /// </summary>
        private static void RewritePlus(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!IsOp(t, i, "+") || !EndsOperand(t, Prev(t, i))) continue;
                int leftEnd = Prev(t, i);
                int start = OperandStart(t, leftEnd);
                // * / % bind tighter, and a '-' chain to the left belongs to the left operand.
                for (int p = Prev(t, start); p >= 0 && (IsOp(t, p, "*") || IsOp(t, p, "/") || IsOp(t, p, "%") || IsOp(t, p, "-")) && EndsOperand(t, Prev(t, p)); p = Prev(t, start))
                    start = OperandStart(t, Prev(t, p));
                int rightStart = Next(t, i);
                int end = OperandEnd(t, rightStart);
                for (int n = Next(t, end); n > 0 && (IsOp(t, n, "*") || IsOp(t, n, "/") || IsOp(t, n, "%")); n = Next(t, end))
                    end = OperandEnd(t, Next(t, n));
                if (start == leftEnd && end == rightStart && t[start].Kind == Kind.Num && t[end].Kind == Kind.Num) continue;
                t[i] = new Token(Kind.Op, ",");
                t.Insert(end + 1, new Token(Kind.Op, ")"));
                t.Insert(start, new Token(Kind.Op, "("));
                t.Insert(start, new Token(Kind.Ident, "STANDIN_ADD"));
                i = start;
            }
        }
    }
}
