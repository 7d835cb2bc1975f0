using System;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using GalraNo.Data;
using Mono.Data.Sqlite;

namespace GalraNo.Tests.Data
{
    /// <summary>Tests on a TestDatabase change the process's appSettings; they run one at a time.</summary>
    [Xunit.CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    /// <summary>
    /// A fresh SQLite database made from db/schema.sql and served by the SQL Server stand-in, in the
    /// file the test assembly's appSettings name (MainDbDriver "SqlServerStandIn",
    /// MainDbConnectionString "Data Source=&lt;file&gt;"), which Settings and the data layer read.
    /// Mono caches appSettings (RefreshSection does nothing there), so the file stays the same and
    /// each TestDatabase makes it anew; without the settings it writes them to the config first.
    /// Tests using it run in the "Database" collection, one at a time.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public const string Driver = "SqlServerStandIn";

        public TestDatabase()
        {
            if (ConfigurationManager.AppSettings["MainDbConnectionString"] == null)
            {
                WriteAppSettings("Data Source=" + Path.Combine(Path.GetTempPath(), "galrano-tests-" + Process.GetCurrentProcess().Id + ".db"));
            }
            ConnectionString = ConfigurationManager.AppSettings["MainDbConnectionString"];
            if (ConfigurationManager.AppSettings["MainDbDriver"] != Driver || ConnectionString == null)
            {
                throw new InvalidOperationException("The test config's appSettings must name MainDbDriver " + Driver + " and a MainDbConnectionString.");
            }
            FileName = (string)new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"];
            File.Delete(FileName);
            using (var connection = new SqliteConnection("Data Source=" + FileName + ";Version=3"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(FindSchema());
                    command.ExecuteNonQuery();
                }
            }
        }

        public string FileName { get; private set; }

        public string ConnectionString { get; private set; }

        /// <summary>A client of the database, as the data access makes one.</summary>
        public DatabaseClient Client()
        {
            return new DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Driver, ConnectionString);
        }

        /// <summary>Runs T-SQL with parameters given as name, value pairs.</summary>
        public int Execute(string sql, params object[] namesAndValues)
        {
            var parameters = new SmartParam[namesAndValues.Length / 2];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = new SmartParam((string)namesAndValues[2 * i], namesAndValues[2 * i + 1]);
            }
            using (DatabaseClient client = Client())
            {
                return client.ExecuteNonQuery(sql, parameters);
            }
        }

        public void Dispose()
        {
            File.Delete(FileName);
        }

        private static void WriteAppSettings(string connectionString)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("MainDbDriver");
            config.AppSettings.Settings.Remove("MainDbConnectionString");
            config.AppSettings.Settings.Add("MainDbDriver", Driver);
            config.AppSettings.Settings.Add("MainDbConnectionString", connectionString);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>db/schema.sql beside the test output (copied there) or in a folder above it.</summary>
        private static string FindSchema()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "db", "schema.sql");
                if (File.Exists(path))
                {
                    return path;
                }
            }
            throw new FileNotFoundException("db/schema.sql was not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
