// Stand-in for the shared types of the Crystal Reports report engine (CrystalDecisions.Shared;
// paid, not served by NuGet): connection and logon details, parameter fields and export formats.
// Written from its caller (GalraNo.DataAccess.Fax): only the members it calls.
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    /// <summary>How a report is exported; the stand-in writes every format as plain text (see ReportDocument).</summary>
    public enum ExportFormatType
    {
        CrystalReport = 1
    }

    /// <summary>A data source connection of a report.</summary>
    public interface IConnectionInfo
    {
        NameValuePairs2 LogonProperties { get; }
        void SetConnection(string server, string database, string user, string password);
        void SetLogon(string user, string password);
    }

    /// <summary>Where a report reads its tables: ServerName is an ODBC data source name or the server itself.</summary>
    public class ConnectionInfo : IConnectionInfo
    {
        private readonly NameValuePairs2 logonProperties = new NameValuePairs2();

        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public bool AllowCustomConnection { get; set; }
        public NameValuePairs2 LogonProperties { get { return logonProperties; } }

        public void SetConnection(string server, string database, string user, string password)
        {
            ServerName = server;
            DatabaseName = database;
            SetLogon(user, password);
        }

        public void SetLogon(string user, string password)
        {
            UserID = user;
            Password = password;
        }
    }

    public class TableLogOnInfo
    {
        public TableLogOnInfo()
        {
            ConnectionInfo = new ConnectionInfo();
        }

        public ConnectionInfo ConnectionInfo { get; set; }
    }

    /// <summary>Named connection properties ("Data Source", "Initial Catalog").</summary>
    public class NameValuePairs2 : Dictionary<string, object>
    {
        public void Set(string name, object value)
        {
            this[name] = value;
        }
    }

    /// <summary>A parameter the report prompts for; its value is printed with the report.</summary>
    public class ParameterField
    {
        public string Name { get; set; }
        public object CurrentValue { get; set; }
    }
}
