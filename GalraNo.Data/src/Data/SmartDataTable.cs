using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalraNo.Data
{
    /// <summary>
    /// The rows of a SELECT (or stored procedure), read whole. Rows changed, added with NewRow/Add
    /// or deleted are written back to their table by Update, which needs the table's key among the
    /// selected columns.
    /// </summary>
    public class SmartDataTable : IEnumerable<SmartRow>, IDisposable
    {
        private readonly string sql;
        private readonly DatabaseClient client;
        private readonly SmartParam[] parameters;

        /// <summary>The rows of the SELECT, or of the stored procedure when the text is a bare name.</summary>
        public SmartDataTable(string sql, DatabaseClient client, params SmartParam[] parameters)
            : this(sql, client, null, parameters)
        {
        }

        /// <summary>The rows of the stored procedure (storedProcedure true) or of the SELECT.</summary>
        public SmartDataTable(string sql, DatabaseClient client, bool storedProcedure, params SmartParam[] parameters)
            : this(sql, client, (bool?)storedProcedure, parameters)
        {
        }

        private SmartDataTable(string sql, DatabaseClient client, bool? storedProcedure, SmartParam[] parameters)
        {
            this.sql = sql;
            this.client = client;
            this.parameters = parameters ?? new SmartParam[0];
            DataTable = client.Fill(sql, this.parameters, storedProcedure);
        }

        public DataTable DataTable { get; private set; }

        public int Count
        {
            get { return DataTable.Rows.Count; }
        }

        public SmartRow this[int index]
        {
            get { return new SmartRow(DataTable.Rows[index]); }
        }

        /// <summary>A new empty row with the table's columns; Add puts it in the table.</summary>
        public SmartRow NewRow()
        {
            return new SmartRow(DataTable.NewRow());
        }

        public void Add(SmartRow row)
        {
            DataTable.Rows.Add(row.InnerDataRow);
        }

        /// <summary>The first row whose column equals the value (as text, ignoring case); null when none.</summary>
        public SmartRow FindFirstRow(string column, object value)
        {
            string text = Convert.ToString(value);
            return this.FirstOrDefault(r => string.Equals(r[column].GetString(), text, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Writes the added, changed and deleted rows back to the database.</summary>
        public void Update()
        {
            client.Update(DataTable, sql, parameters);
        }

        public IEnumerator<SmartRow> GetEnumerator()
        {
            return DataTable.Rows.Cast<DataRow>().Select(r => new SmartRow(r)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            DataTable.Dispose();
        }
    }

    /// <summary>One row of a SmartDataTable; its columns read and set as SmartValues.</summary>
    public class SmartRow
    {
        public SmartRow(DataRow row)
        {
            InnerDataRow = row;
        }

        public DataRow InnerDataRow { get; private set; }

        public SmartValue this[string column]
        {
            get { return new SmartValue(InnerDataRow[column]); }
            set { Set(InnerDataRow.Table.Columns[column], value); }
        }

        public SmartValue this[int column]
        {
            get { return new SmartValue(InnerDataRow[column]); }
            set { Set(InnerDataRow.Table.Columns[column], value); }
        }

        private void Set(DataColumn column, SmartValue value)
        {
            if (column == null)
            {
                throw new ArgumentException("The row has no such column.");
            }
            object v = value == null || value.IsNull ? DBNull.Value : value.Value;
            if (v != DBNull.Value && column.DataType != typeof(object) && !column.DataType.IsInstanceOfType(v))
            {
                v = value.ConvertTo(column.DataType);
            }
            InnerDataRow[column] = v;
        }
    }
}
