// Stand-in for Microsoft SQL Server (part of the SqlServerStandIn ADO.NET provider): the T-SQL
// built-in functions SQLite lacks, registered with SQLite through Mono.Data.Sqlite.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>Registers the T-SQL functions once per process.</summary>
    internal static class TSqlFunctions
    {
        /// <summary>Text form of a datetime, the form Mono.Data.Sqlite binds DateTime parameters in.</summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";
        private static readonly object Gate = new object();
        private static bool registered;

        public static void Register()
        {
            lock (Gate)
            {
                if (registered) return;
                foreach (Type type in new[] { typeof(Len), typeof(GetDate), typeof(GetUtcDate), typeof(NewId), typeof(Day), typeof(Month), typeof(Year), typeof(Add), typeof(DateDiff), typeof(DateAdd), typeof(ConvertTo), typeof(AsDate), typeof(ObjectId) })
                    SqliteFunction.RegisterFunction(type);
                registered = true;
            }
        }

        internal static bool IsNull(object value) { return value == null || value is DBNull; }

        internal static DateTime ToDate(object value)
        {
            if (value is DateTime) return (DateTime)value;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            DateTime date;
            if (text.Length == 8 && DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) return date;
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Dates come back as text in DateFormat, not as datetime values as in SQL Server, so they
        /// compare and sort as text.
        /// </summary>
        internal static string FromDate(DateTime value) { return value.ToString(DateFormat, CultureInfo.InvariantCulture); }

        /// <summary>LEN: the length without trailing blanks.</summary>
        [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Len : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[0])) return DBNull.Value;
                return (long)Convert.ToString(args[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
            }
        }

        /// <summary>GETDATE: the server's local time.</summary>
        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args) { return FromDate(DateTime.Now); }
        }

        /// <summary>STANDIN_DATE: a value compared with a datetime, as a datetime; text that is no date stays.</summary>
        [SqliteFunction(Name = "STANDIN_DATE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class AsDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[0])) return DBNull.Value;
                try { return FromDate(ToDate(args[0])); }
                catch (FormatException) { return args[0]; }
            }
        }

        /// <summary>GETUTCDATE: the server's UTC time.</summary>
        [SqliteFunction(Name = "GETUTCDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetUtcDate : SqliteFunction
        {
            public override object Invoke(object[] args) { return FromDate(DateTime.UtcNow); }
        }

        /// <summary>NEWID: a new uniqueidentifier, in the text form Guid parameters are bound in.</summary>
        [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class NewId : SqliteFunction
        {
            /// <summary>
            /// Guid.ToString gives lowercase hex; SQL Server shows a uniqueidentifier as uppercase
            /// text.
            /// </summary>
            public override object Invoke(object[] args) { return Guid.NewGuid().ToString(); }
        }

        /// <summary>
        /// OBJECT_ID('[dbo.]name'): the object's id, which the stand-in's catalogue views (sys_x)
        /// key by the object's name.
        /// </summary>
        [SqliteFunction(Name = "OBJECT_ID", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class ObjectId : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[0])) return DBNull.Value;
                string name = Convert.ToString(args[0], CultureInfo.InvariantCulture).Replace("[", string.Empty).Replace("]", string.Empty);
                // An object that doesn't exist still gives its name here; SQL Server's OBJECT_ID
                // gives NULL.
                return name.Substring(name.LastIndexOf('.') + 1);
            }
        }

        /// <summary>DAY, MONTH, YEAR: that part of a date.</summary>
        [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Day : SqliteFunction
        {
            public override object Invoke(object[] args) { return IsNull(args[0]) ? (object)DBNull.Value : (long)ToDate(args[0]).Day; }
        }

        [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Month : SqliteFunction
        {
            public override object Invoke(object[] args) { return IsNull(args[0]) ? (object)DBNull.Value : (long)ToDate(args[0]).Month; }
        }

        [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Year : SqliteFunction
        {
            public override object Invoke(object[] args) { return IsNull(args[0]) ? (object)DBNull.Value : (long)ToDate(args[0]).Year; }
        }

        /// <summary>
        /// T-SQL '+': joins when either side is text that is not a number, adds otherwise; NULL
        /// on either side gives NULL.
        /// </summary>
        [SqliteFunction(Name = "STANDIN_ADD", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Add : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                object a = args[0], b = args[1];
                if (IsNull(a) || IsNull(b)) return DBNull.Value;
                double x, y;
                bool na = TryNumber(a, out x), nb = TryNumber(b, out y);
                // Text that is no number joins with a number ('a' + 1 gives 'a1'), where SQL
                // Server fails to convert it.
                if ((a is string && b is string) || !na || !nb)
                    return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
                // Two bigints overflow silently here (unchecked long), where SQL Server raises an
                // arithmetic overflow.
                if (a is long && b is long) return (long)a + (long)b;
                if (!(a is string) && !(b is string) && x % 1 == 0 && y % 1 == 0 && Math.Abs(x + y) < long.MaxValue) return (long)(x + y);
                return x + y;
            }

            private static bool TryNumber(object v, out double d)
            {
                if (v is long || v is double || v is int) { d = Convert.ToDouble(v, CultureInfo.InvariantCulture); return true; }
                return double.TryParse(v as string, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            }
        }

        /// <summary>DATEDIFF(part, start, end): the number of part boundaries crossed.</summary>
        [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[1]) || IsNull(args[2])) return DBNull.Value;
                DateTime a = ToDate(args[1]), b = ToDate(args[2]);
                switch (Part(args[0]))
                {
                    case "year": return (long)(b.Year - a.Year);
                    case "month": return (long)((b.Year - a.Year) * 12 + b.Month - a.Month);
                    case "day": return (long)(b.Date - a.Date).TotalDays;
                    case "hour": return (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                    case "minute": return (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                    default: return (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                }
            }

            private static long Trunc(DateTime d, long unit) { return d.Ticks - d.Ticks % unit; }
        }

        /// <summary>DATEADD(part, number, date).</summary>
        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[1]) || IsNull(args[2])) return DBNull.Value;
                // Convert.ToInt32 rounds a fraction to even (2.5 to 2, 2.7 to 3); SQL Server's
                // DATEADD truncates it.
                int n = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
                DateTime d = ToDate(args[2]);
                switch (Part(args[0]))
                {
                    case "year": return FromDate(d.AddYears(n));
                    case "month": return FromDate(d.AddMonths(n));
                    case "day": return FromDate(d.AddDays(n));
                    case "hour": return FromDate(d.AddHours(n));
                    case "minute": return FromDate(d.AddMinutes(n));
                    default: return FromDate(d.AddSeconds(n));
                }
            }
        }

        /// <summary>CONVERT(type, value[, style]), rewritten to STANDIN_CONVERT('type', value[, style]).</summary>
        [SqliteFunction(Name = "STANDIN_CONVERT", Arguments = -1, FuncType = FunctionType.Scalar)]
        private sealed class ConvertTo : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string type = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                object value = args[1];
                if (IsNull(value)) return DBNull.Value;
                if (type.Contains("char"))
                {
                    string text = args.Length > 2 && !IsNull(args[2]) ? DateText(ToDate(value), Convert.ToInt32(args[2], CultureInfo.InvariantCulture))
                        : Convert.ToString(value, CultureInfo.InvariantCulture);
                    int open = type.IndexOf('('), size;
                    // Without a length the text is kept whole; SQL Server's CONVERT to a char type
                    // defaults to 30 characters.
                    if (open > 0 && int.TryParse(type.Substring(open + 1).TrimEnd(')', ' '), out size) && text.Length > size) text = text.Substring(0, size);
                    return text;
                }
                if (type.StartsWith("date")) return FromDate(ToDate(value));
                // Convert.ToInt64 rounds (2.7 gives 3), where SQL Server's CONVERT to int
                // truncates (2).
                if (type.Contains("int")) return Convert.ToInt64(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }

            private static string DateText(DateTime d, int style)
            {
                string format;
                switch (style)
                {
                    case 101: format = "MM/dd/yyyy"; break;
                    case 103: format = "dd/MM/yyyy"; break;
                    case 108: format = "HH:mm:ss"; break;
                    case 110: format = "MM-dd-yyyy"; break;
                    case 112: format = "yyyyMMdd"; break;
                    case 121: format = "yyyy-MM-dd HH:mm:ss.fff"; break;
                    // Style 0 and any other unlisted style give this form; SQL Server's default
                    // for datetime is 'mon dd yyyy hh:miAM'.
                    default: format = "yyyy-MM-dd HH:mm:ss"; break;
                }
                return d.ToString(format, CultureInfo.InvariantCulture);
            }
        }

        private static string Part(object arg)
        {
            switch (Convert.ToString(arg, CultureInfo.InvariantCulture).ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "month": case "mm": case "m": return "month";
                case "day": case "dd": case "d": case "dayofyear": case "dy": case "y": return "day";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                // Parts not listed (week, quarter, millisecond) count as seconds, where SQL Server
                // treats each as its own part.
                default: return "second";
            }
        }
    }
}
