using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.iFX.Cache
{
    /// <summary>
    /// Reads cached rows from the main database and converts stored text to typed values.
    /// </summary>
    internal static class CacheData
    {
        /// <summary>Every row of the table, reading the columns T's [Column] properties name.</summary>
        internal static List<T> LoadTable<T>(string table) where T : new()
        {
            return Load<T>("SELECT " + string.Join(", ", Columns<T>().Select(c => c.Column.Name)) + " FROM " + table);
        }

        /// <summary>
        /// Runs the query and builds one T per row, filling each property marked [Column] from the column of
        /// that name (a null column leaves the property at its default).
        /// </summary>
        internal static List<T> Load<T>(string sql, params SmartParam[] parameters) where T : new()
        {
            var columns = Columns<T>();
            var items = new List<T>();
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            using (var dt = new SmartDataTable(sql, dbClient, parameters))
            {
                for (int i = 0; i < dt.Count; i++)
                {
                    var row = dt[i];
                    var item = new T();
                    foreach (var column in columns)
                    {
                        var value = row[column.Column.Name];
                        if (value.IsNull)
                        {
                            continue;
                        }
                        var type = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
                        column.Property.SetValue(item, type == typeof(DateTime) ? value.GetDateTime() : ConvertText(value.GetString(), type), null);
                    }
                    items.Add(item);
                }
            }
            return items;
        }

        private static MappedColumn[] Columns<T>()
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new MappedColumn { Property = p, Column = (ColumnAttribute)Attribute.GetCustomAttribute(p, typeof(ColumnAttribute)) })
                .Where(c => c.Column != null)
                .ToArray();
        }

        private class MappedColumn
        {
            public PropertyInfo Property;
            public ColumnAttribute Column;
        }

        /// <summary>
        /// Converts stored text: a flag is true for Y, YES, T, TRUE or 1 (any case); a char is the first
        /// character; ids, numbers, dates and enum names are parsed with the invariant culture.
        /// </summary>
        internal static object ConvertText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
            {
                return text;
            }
            text = (text ?? string.Empty).Trim();
            if (type == typeof(bool))
            {
                return new[] { "Y", "YES", "T", "TRUE", "1" }.Contains(text.ToUpperInvariant());
            }
            if (type == typeof(char))
            {
                return text.Length == 0 ? '\0' : text[0];
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
