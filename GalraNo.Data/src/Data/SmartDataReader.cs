using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using GalraNo.iFX.Data.DbSchema;

namespace GalraNo.Data
{
    /// <summary>
    /// The rows of a SELECT (or stored procedure), read forward one at a time; the columns of the
    /// current row read as SmartValues. Enumerating it reads the rest of the rows.
    /// </summary>
    public class SmartDataReader : IDbReaderRow, IEnumerable<IDbReaderRow>, IDisposable
    {
        private readonly DbCommand command;
        private readonly DbDataReader reader;

        public SmartDataReader(string sql, DatabaseClient client, params SmartParam[] parameters)
        {
            command = client.Prepare(sql, parameters, null);
            reader = DatabaseClient.Guard(sql, () => command.ExecuteReader());
        }

        public SmartValue this[int column]
        {
            get { return new SmartValue(reader.GetValue(column)); }
        }

        public SmartValue this[string column]
        {
            get { return new SmartValue(reader[column]); }
        }

        /// <summary>Moves to the next row; false when there is none.</summary>
        public bool Read()
        {
            return reader.Read();
        }

        public IEnumerator<IDbReaderRow> GetEnumerator()
        {
            while (reader.Read())
            {
                yield return this;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            reader.Dispose();
            command.Dispose();
        }
    }
}
