using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Data;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.GaldaRel.Data
{
    /// <summary>
    /// The portal library's connection: a client of the main database, which holds the portal's
    /// tables beside the EHR's.
    /// </summary>
    public sealed class ClientDatabaseConnection : IDisposable
    {
        private readonly bool ownsClient;

        public ClientDatabaseConnection(DatabaseClient client)
            : this(client, true)
        {
        }

        /// <param name="ownsClient">Whether disposing this connection also disposes the client.</param>
        public ClientDatabaseConnection(DatabaseClient client, bool ownsClient)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            Client = client;
            this.ownsClient = ownsClient;
        }

        public DatabaseClient Client { get; private set; }

        /// <summary>The rows of a query as entities; parameters are given as name, value pairs.</summary>
        internal List<T> Load<T>(string sql, params object[] namesAndValues) where T : new()
        {
            using (var table = new SmartDataTable(sql, Client, Params(namesAndValues)))
            {
                return new EntityHelper<T>(table).ToList();
            }
        }

        /// <summary>The first row of a query; ObjectNotFoundException with the given text when there is none.</summary>
        internal SmartRow Single(string sql, string notFound, params object[] namesAndValues)
        {
            using (var table = new SmartDataTable(sql, Client, Params(namesAndValues)))
            {
                if (table.Count == 0)
                {
                    throw new ObjectNotFoundException(notFound);
                }
                return table[0];
            }
        }

        internal int Execute(string sql, params object[] namesAndValues)
        {
            return Client.ExecuteNonQuery(sql, Params(namesAndValues));
        }

        public void Dispose()
        {
            if (ownsClient)
            {
                Client.Dispose();
            }
        }

        /// <summary>'Y' or 'N', as the indicator columns hold a flag.</summary>
        internal static string Yn(bool value)
        {
            return value ? "Y" : "N";
        }

        private static SmartParam[] Params(object[] namesAndValues)
        {
            var parameters = new SmartParam[namesAndValues.Length / 2];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = new SmartParam((string)namesAndValues[2 * i], namesAndValues[2 * i + 1]);
            }
            return parameters;
        }
    }

    /// <summary>Base of the portal's entities: reads a stored time as UTC and an empty date as none.</summary>
    public abstract class GaldaRelEntity
    {
        protected static DateTime? ToDateTime(SmartValue value)
        {
            return value.IsNullOrEmpty ? (DateTime?)null : DateTime.SpecifyKind(value.GetDateTime(), DateTimeKind.Utc);
        }
    }

    /// <summary>
    /// SQL telling whether a principal (its type and id columns, EmrPrincipalTypes by name) is the
    /// user of parameter @principal_user or a task or security group the user belongs to.
    /// </summary>
    internal static class Principal
    {
        internal static string Is(string typeColumn, string idColumn)
        {
            return string.Format("(({0} = 'User' AND {1} = @principal_user)"
                + " OR ({0} = 'TaskGroup' AND {1} IN (SELECT CAST(workgroup_id AS VARCHAR(20)) FROM task_workgroup_user_xref WHERE user_id = @principal_user))"
                + " OR ({0} = 'SecurityGroup' AND {1} IN (SELECT CAST(group_id AS VARCHAR(20)) FROM user_group_xref WHERE user_id = @principal_user)))",
                typeColumn, idColumn);
        }
    }
}
