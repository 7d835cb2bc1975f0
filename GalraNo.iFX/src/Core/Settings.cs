using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel.Configuration;

namespace GalraNo.iFX.Core
{
    /// <summary>
    /// Settings of the running program, read from its configuration file on every access (appSettings keys
    /// named like the members, and the system.serviceModel services and client sections). The file is parsed
    /// again whenever its time stamp or length changed, so a saved change is seen at once.
    /// </summary>
    public static class Settings
    {
        private static readonly object padLock = new object();

        private static System.Configuration.Configuration configuration;

        private static DateTime configurationTime;

        private static long configurationLength;

        /// <summary>ADO.NET provider invariant name of the main database (appSettings "MainDbDriver").</summary>
        public static string MainDbDriver { get { return Get("MainDbDriver"); } }

        /// <summary>Connection string of the main database (appSettings "MainDbConnectionString").</summary>
        public static string MainDbConnectionString { get { return Get("MainDbConnectionString"); } }

        /// <summary>Data source name of the fax database (appSettings "FaxDSN").</summary>
        public static string FaxDSN { get { return Get("FaxDSN"); } }

        /// <summary>Log level text ("Debug", "Sql", ...); empty when not set.</summary>
        public static string LogLevel { get { return Get("LogLevel") ?? string.Empty; } }

        /// <summary>Minutes a session may stay idle before it is dropped; 0 (the default) keeps sessions.</summary>
        public static int SessionTimeout { get { return GetInt("SessionTimeout"); } }

        /// <summary>Base address the smart-client services are hosted under.</summary>
        public static Uri SmartClientBaseAddress { get { return GetUri("SmartClientBaseAddress"); } }

        /// <summary>True to host the cross-domain policy service.</summary>
        public static bool DomainPolicyEnabled { get { return GetBool("DomainPolicyEnabled"); } }

        /// <summary>Base address of the cross-domain policy service.</summary>
        public static Uri DomainPolicyBaseAddress { get { return GetUri("DomainPolicyBaseAddress"); } }

        /// <summary>True to protect the configuration file's sections at start.</summary>
        public static bool EncryptConfiguration { get { return GetBool("EncryptConfiguration"); } }

        /// <summary>The services configured in system.serviceModel/services.</summary>
        public static IEnumerable<ServiceElement> Services
        {
            get
            {
                lock (padLock)
                {
                    var section = Configuration().GetSection("system.serviceModel/services") as ServicesSection;
                    return section == null ? new ServiceElement[0] : section.Services.Cast<ServiceElement>().ToArray();
                }
            }
        }

        /// <summary>The client endpoints configured in system.serviceModel/client.</summary>
        public static ChannelEndpointElementCollection ClientEndpoints
        {
            get
            {
                lock (padLock)
                {
                    var section = Configuration().GetSection("system.serviceModel/client") as ClientSection;
                    return section == null ? new ChannelEndpointElementCollection() : section.Endpoints;
                }
            }
        }

        private static string Get(string key)
        {
            lock (padLock)
            {
                var setting = Configuration().AppSettings.Settings[key];
                return setting == null ? null : setting.Value;
            }
        }

        /// <summary>The parsed configuration file, parsed again when the file changed (call under padLock).</summary>
        private static System.Configuration.Configuration Configuration()
        {
            var file = new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            var time = file.Exists ? file.LastWriteTimeUtc : DateTime.MinValue;
            var length = file.Exists ? file.Length : -1;
            if (configuration == null || time != configurationTime || length != configurationLength)
            {
                configuration = ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = file.FullName }, ConfigurationUserLevel.None);
                configurationTime = time;
                configurationLength = length;
            }
            return configuration;
        }

        private static int GetInt(string key)
        {
            int value;
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static bool GetBool(string key)
        {
            bool value;
            return bool.TryParse(Get(key), out value) && value;
        }

        private static Uri GetUri(string key)
        {
            var text = Get(key);
            if (string.IsNullOrEmpty(text))
            {
                throw new ConfigurationErrorsException("The appSettings key '" + key + "' is missing.");
            }
            return new Uri(text);
        }
    }
}
