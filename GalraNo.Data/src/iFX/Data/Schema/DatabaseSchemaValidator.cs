using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using GalraNo.Core;
using GalraNo.Data;

namespace GalraNo.iFX.Data.Schema
{
    /// <summary>
    /// Asks the main database whether a table has columns, or a stored procedure a parameter, so
    /// one build can run against database versions that differ in them.
    /// </summary>
    public class DatabaseSchemaValidator
    {
        private static readonly Regex Name = new Regex(@"^[\w\.]+$");

        /// <summary>True when the table exists and has every one of the columns (names ignore case).</summary>
        public bool ValidateTableSchema(string tableName, IEnumerable<string> columnNames)
        {
            if (tableName == null || !Name.IsMatch(tableName))
            {
                return false;
            }
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance))
            {
                try
                {
                    using (DBCommand command = client.CreateDBCommand("SELECT * FROM " + tableName + " WHERE 1 = 0"))
                    using (IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            columns.Add(reader.GetName(i));
                        }
                    }
                }
                catch (SmartDBException)
                {
                    return false;
                }
            }
            return columnNames.All(columns.Contains);
        }

        /// <summary>True when the stored procedure declares the parameter (with or without its '@').</summary>
        public bool ValidateStoredProcSchema(string procedureName, string parameterName)
        {
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance))
            {
                return client.ExecuteScalar(
                    "SELECT COUNT(*) FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_NAME = @procedureName AND PARAMETER_NAME = @parameterName",
                    new SmartParam("@procedureName", procedureName),
                    new SmartParam("@parameterName", "@" + (parameterName ?? string.Empty).Trim().TrimStart('@'))) > 0;
            }
        }
    }
}
