/*
 * Registers, removes and checks system ODBC data sources by editing the ODBC.INI keys under
 * HKEY_LOCAL_MACHINE, and lists installed ODBC drivers. Each public DSN method works on the
 * default registry view and, on 64-bit Windows, repeats the same step on the 32-bit view through a
 * private overload taking a base key. A data source is recorded in two places: as a name-to-driver
 * value under ODBC Data Sources and as a subkey holding its connection values. Writes need rights
 * to modify HKEY_LOCAL_MACHINE, and failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace GalraNo.DataAccess.Fax.DSN
{
    public class ODBCManager
    {
        private const string ODBC_INI_REG_PATH = @"SOFTWARE\ODBC\ODBC.INI\";
        private const string ODBCINST_INI_REG_PATH = @"SOFTWARE\ODBC\ODBCINST.INI\";
        /// <summary>
        /// Public driver name constant; CreateDSN writes whatever driverName it receives into the
        /// registry.
        /// </summary>
        public const string SQL_SERVER_DRIVER = "SQL Server";

        public static void CreateDSN(string dsnName, string description, string server, string driverName, bool trustedConnection, string database)
        {
            // RegistryView.Default follows the bitness of the running process; in a 32-bit process
            // it already is the 32-bit view, so the second call rewrites the same keys.
            var Registry32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            CreateDSN(Registry32, dsnName, description, server, driverName, trustedConnection, database);

            //if it's 64-bit OS, we must add DSN into Registry32 path so Crystal Reports can see it
            if (Environment.Is64BitOperatingSystem)
            {
                var hive = RegistryHive.LocalMachine;
                var view = RegistryView.Registry32;
                var RegistryKey32 = RegistryKey.OpenBaseKey(hive, view);
                CreateDSN(RegistryKey32, dsnName, description, server, driverName, trustedConnection, database);
            }
        }

        public static void RemoveDsn(string dsnName)
        {
            var Registry32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            // A DSN absent from a view raises no error, as long as that view has an ODBC Data
            // Sources key.
            DeleteDSN(Registry32, dsnName);

            //if it's 64-bit OS, we must remove dsn from the Registry32 path as well
            if (Environment.Is64BitOperatingSystem)
            {
                var Registry64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                DeleteDSN(Registry64, dsnName);
            }
        }

        public static bool DSNExists(string dsnName)
        {
            bool result;

            var Registry32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            result = DSNExists(Registry32, dsnName);

            //if it's 64-bit OS, the dsn must exist in the Registry32 path as well
            if (Environment.Is64BitOperatingSystem)
            {
                var Registry64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                // True only when the DSN is listed in every view checked.
                result = result && DSNExists(Registry64, dsnName);
            }

            return result;
        }

        /// <summary>
        /// Gets the installed ODBC drivers
        /// </summary>
        /// <returns>List of installed ODBC drivers</returns>
        public static string[] GetInstalledDrivers()
        {
            // OpenSubKey opens the key read-only and returns null if it is absent; the result may
            // be an empty list.
            var odbcDriversRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers");
            if (odbcDriversRegKey == null)
                throw new Exception("ODBC Registry key for drivers does not exist");

            // Driver names are the value names of the ODBC Drivers key, read only in the registry
            // view of the running process.
            var subKeyNames = odbcDriversRegKey.GetValueNames();
            var installedDrivers = new List<string>();
            foreach (var keyName in subKeyNames)
            {
                if (keyName != "(Default)")
                    installedDrivers.Add(keyName);
            }

            return installedDrivers.ToArray();
        }

        private static void CreateDSN(RegistryKey baseKey, string dsnName, string description, string server, string driverName, bool trustedConnection, string database)
        {
            // CreateSubKey opens the key with write access and creates it if absent; without write
            // rights to HKEY_LOCAL_MACHINE it throws.
            var odbcDataSources = baseKey.CreateSubKey(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources");
            if (odbcDataSources == null)
                throw new Exception("Registry key for ODBC Data Sources was not found");

            //setup the data source and driver as needed
            odbcDataSources.SetValue(dsnName, driverName);
            var dsnKey = baseKey.CreateSubKey(ODBC_INI_REG_PATH + dsnName);
            if (dsnKey == null)
                throw new Exception("ODBC Registry key for DSN was not able to be created");

            dsnKey.SetValue("Database", database);
            dsnKey.SetValue("Description", description);
            dsnKey.SetValue("Driver", driverName);
            // LastUser records the Windows account running this code.
            dsnKey.SetValue("LastUser", Environment.UserName);
            dsnKey.SetValue("Server", server);
            dsnKey.SetValue("Database", database);
            // The flag is stored as the string Yes or No.
            dsnKey.SetValue("Trusted_Connection", trustedConnection ? "Yes" : "No");
        }

        /// <summary>
        /// Checks only the value under ODBC Data Sources, not the DSN's own subkey.
        /// </summary>
        private static bool DSNExists(RegistryKey baseKey, string dsnName)
        {
            // This is a read-only check; a missing Data Sources key means no DSN is registered.
            var odbcDataSources = baseKey.OpenSubKey(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources");
            if (odbcDataSources == null)
                return false;

            var dsnValue = odbcDataSources.GetValue(dsnName);

            return dsnValue != null;
        }
        private static void DeleteDSN(RegistryKey baseKey, string dsnName)
        {
            // Opened with CreateSubKey for write access, which creates the key when it is absent.
            var odbcKey = baseKey.CreateSubKey(ODBC_INI_REG_PATH);
            if (odbcKey == null)
                throw new Exception("Registry key for ODBC was not found");

            // The false flag here and on DeleteValue turns a missing DSN subkey or value into a
            // no-op.
            odbcKey.DeleteSubKeyTree(dsnName, false);

            // Unlike the ODBC.INI key, the Data Sources key is not created here, so its absence
            // throws.
            var odbcSources = baseKey.OpenSubKey(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources", true);

            if (odbcSources == null)
                throw new Exception("Registry key for ODBC Data Sources was not found");

            odbcSources.DeleteValue(dsnName, false);
        }
    }
}
