using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace GalraNo.Data
{
    /// <summary>
    /// A command parameter. Its name may be written "@name", "#name", "#name#" or "name"
    /// ("p_name", "pi_name", "po_name" for stored procedures); the SQL text refers to it in any of
    /// the first three forms (an EXEC call's argument "@arg = name", and a "p_name" or "param_..."
    /// parameter anywhere, also by the bare name), and the client binds it under the provider's marker "@name".
    /// </summary>
    public class SmartParam
    {
        private static readonly Regex Markers = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|#(\w+)#|[@#](\w+)", RegexOptions.Compiled);
        private static readonly Regex ExecArguments = new Regex(@"^\s*EXEC(UTE)?\s", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex BareArgument = new Regex(@"'(?:[^']|'')*'|(@\w+\s*=\s*)([A-Za-z_]\w*)\b", RegexOptions.Compiled);
        private static readonly Regex BarePName = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|(?<![\w@#.])((?:p|param)_\w+)\b", RegexOptions.Compiled);
        private readonly object value;
        private readonly DbType? dbType;
        private DbParameter bound;

        public SmartParam(string name, object value)
            : this(name, value, ParameterDirection.Input)
        {
        }

        public SmartParam(string name, object value, ParameterDirection direction)
        {
            Name = Canonical(name);
            this.value = value;
            Direction = direction;
        }

        public SmartParam(string name, object value, DBCommand.DbDataTypes type, ParameterDirection direction)
            : this(name, value, direction)
        {
            dbType = ToDbType(type);
        }

        public SmartParam(string name, object value, Type type, ParameterDirection direction)
            : this(name, value, direction)
        {
            dbType = ToDbType(type);
        }

        /// <summary>An output parameter of the given type.</summary>
        public SmartParam(string name, DBCommand.DbDataTypes type, ParameterDirection direction)
            : this(name, null, type, direction)
        {
        }

        /// <summary>The name without markers and blanks.</summary>
        public string Name { get; private set; }

        public ParameterDirection Direction { get; private set; }

        /// <summary>The value given, or for an output parameter the value the last command set.</summary>
        public SmartValue Value
        {
            get { return new SmartValue(bound != null && Direction != ParameterDirection.Input ? bound.Value : value); }
        }

        /// <summary>The provider parameter for this one, made by the command's provider.</summary>
        public IDbDataParameter GetDataParameter(DBCommand command, DatabaseClient client)
        {
            return Bind(command.Command);
        }

        internal DbParameter Bind(DbCommand command)
        {
            DbParameter p = command.CreateParameter();
            p.ParameterName = "@" + Name;
            p.Direction = Direction;
            if (dbType.HasValue)
            {
                p.DbType = dbType.Value;
            }
            object v = value;
            if (v is char || v is Guid && dbType.HasValue && (dbType == DbType.String || dbType == DbType.AnsiString))
            {
                v = v.ToString();
            }
            else if (v is Enum)
            {
                v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()));
            }
            p.Value = v ?? DBNull.Value;
            if (Direction != ParameterDirection.Input && (p.DbType == DbType.String || p.DbType == DbType.AnsiString))
            {
                p.Size = 4000;
            }
            bound = p;
            return p;
        }

        /// <summary>The SQL with each parameter reference written "@name" as the parameter is bound.</summary>
        internal static string MapMarkers(string sql, IEnumerable<SmartParam> parameters)
        {
            var names = new HashSet<string>(parameters.Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            if (names.Count == 0)
            {
                return sql;
            }
            var canonical = names.ToDictionary(n => n, n => n, StringComparer.OrdinalIgnoreCase);
            if (ExecArguments.IsMatch(sql))
            {
                sql = BareArgument.Replace(sql, m => m.Groups[2].Success && names.Contains(m.Groups[2].Value) ? m.Groups[1].Value + "@" + canonical[m.Groups[2].Value] : m.Value);
            }
            // A "p_name" or "param_..." parameter is also referred to by its bare name (WHERE person_id = p_PatientId).
            sql = BarePName.Replace(sql, m => m.Groups[1].Success && names.Contains(m.Groups[1].Value) ? "@" + canonical[m.Groups[1].Value] : m.Value);
            return Markers.Replace(sql, m =>
            {
                string name = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                return name.Length > 0 && names.Contains(name) ? "@" + canonical[name] : m.Value;
            });
        }

        private static string Canonical(string name)
        {
            return (name ?? string.Empty).Trim().TrimStart('@', '#').TrimEnd('#');
        }

        private static DbType ToDbType(DBCommand.DbDataTypes type)
        {
            switch (type)
            {
                case DBCommand.DbDataTypes.VarChar:
                case DBCommand.DbDataTypes.VarcharMax:
                    return DbType.AnsiString;
                case DBCommand.DbDataTypes.Char:
                    return DbType.AnsiStringFixedLength;
                case DBCommand.DbDataTypes.Int32:
                    return DbType.Int32;
                case DBCommand.DbDataTypes.SMALLINT:
                    return DbType.Int16;
                case DBCommand.DbDataTypes.TinyIntUnsigned:
                    return DbType.Byte;
                case DBCommand.DbDataTypes.UniqueIdentifier:
                    return DbType.Guid;
                case DBCommand.DbDataTypes.DateTime:
                    return DbType.DateTime;
                case DBCommand.DbDataTypes.Double:
                    return DbType.Double;
                default:
                    return DbType.String;
            }
        }

        private static DbType? ToDbType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return DbType.String;
            if (type == typeof(Guid)) return DbType.Guid;
            if (type == typeof(DateTime)) return DbType.DateTime;
            if (type == typeof(byte[])) return DbType.Binary;
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return (DbType)Enum.Parse(typeof(DbType), Type.GetTypeCode(type) == TypeCode.Char ? "String" : Type.GetTypeCode(type).ToString());
            }
            return null;
        }
    }
}
