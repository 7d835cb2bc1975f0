/*
 * Provides authenticated operations for a mobile host: a database check, two test responses, an
 * application information report, and listing and fetching log files. GetApplicationInfo pulls
 * versions and the site ID from a data access service, license state from the license engine, and
 * version numbers from loaded assemblies, and puts them into one response. Logs and Log both work
 * from a Logs folder under the application base directory. Logs searches it recursively, while Log
 * searches only its top level and returns the first match deflated. Each service is created inside
 * a using block and disposed when that block ends.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;
using RenvoVo.Server;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ApplicationInfo;
using GalraNo.DataAccess.ApplicationInfo;
using GalraNo.Contract.License;
using GalraNo.Engine.License;

using RenvoVo.Server.Logging;

namespace GalraNo.Manager.Mobile.ApplicationInfo
{
    /// <summary>
    /// The class holds no fields of its own, so Dispose has nothing to release.
    /// </summary>
    [IntranetServiceBehavior]
    public class ApplicationInfoManager : ServiceBase, IApplicationInfoManager
    {
        /// <summary>
        /// <see cref="ServiceBase"/> for base class comments.
        /// </summary>
        [IntranetOperationBehavior(requiresAuthentication: true)]
        public override void Dispose()
        {
        }

        /// <summary>
        /// Test the connection to the database.
        /// </summary>
        /// <returns>True if the connection was successful.</returns>
        [IntranetOperationBehavior(requiresAuthentication: true)]
        public bool GetDatabaseStatus()
        {
            // A fresh data access service is created for this one status read and disposed right
            // after it.
            using (var applicationInfo = CreateService<IApplicationInfoDataAccess>())
            {
                return applicationInfo.GetDatabaseStatus();
            }
        }

        /// <summary>
        /// Returns an empty response.
        /// </summary>
        /// <returns>Always true.</returns>
        [IntranetOperationBehavior(requiresAuthentication: true)]
        public bool GetEmptyResponse()
        {
            // Touches no service, so a call only exercises the authenticated call path.
            return true;
        }

        /// <summary>
        /// Throws an exception for testing purposes
        /// </summary>
        /// <returns>The throw exception</returns>
        [IntranetOperationBehavior(requiresAuthentication: true)]
        public bool ThrowException()
        {
            // Always throws, so the bool return is never produced.
            throw new Exception("Mobile Services : Throwing Test Exception from mobile host services.");
        }

        /// <summary>
        /// Loads the application information.
        /// </summary>
        /// <returns>The returned data</returns>
        [IntranetOperationBehavior(requiresAuthentication: true)]
        public global::GalraNo.Contract.Mobile.ApplicationInfo.ApplicationInformation GetApplicationInfo()
        {
            var returnValue = new global::GalraNo.Contract.Mobile.ApplicationInfo.ApplicationInformation();

            var dbVersion = string.Empty;
            var versionKBM = string.Empty;
            // One data access instance serves all three reads and is disposed before the license
            // engine is created.
            using (var dataAccess = CreateService<IApplicationInfoDataAccess>())
            {
                dbVersion = dataAccess.GetDbVersion();
                versionKBM = dataAccess.GetKBMVersion();
                returnValue.SiteID = dataAccess.GetSiteId();
            }

            using (var licenseEngine = CreateService<ILicenseEngine>())
            {
                // The reported license key and validity come from the RCM product check alone,
                // whatever the MobileApp checks below find.
                Validation productValidation = licenseEngine.ValidateProduct(eProduct.RCM);

                returnValue.LicenseKey = productValidation.LicenseKey;
                returnValue.LicenseKeyValid = productValidation.Valid;

                // EpmOnly starts true and becomes false only when there is a session user, the
                // MobileApp product validates, and one license detail matches. Without a session
                // user it stays true.
                returnValue.EpmOnly = true;
                if (Session != null && Session.User != null)
                {
                    productValidation = licenseEngine.ValidateProduct(eProduct.MobileApp);
                    if (productValidation.Valid)
                    {
                        // The user ID is tried first. The session's provider ID is then tried
                        // against the Provider, AccountGroupProvider and ProviderProfile limits,
                        // in that order, and the checks stop at the first match.
                        if (licenseEngine.ValidateLicenseDetailExists(eProduct.MobileApp, eLimit.User, Convert.ToString(Session.User.UserId)))
                        {
                            returnValue.EpmOnly = false;
                        }
                        else if (licenseEngine.ValidateLicenseDetailExists(eProduct.MobileApp, eLimit.Provider, Convert.ToString(Session.GetContext<MobileContext>().ProviderId)))
                        {
                            returnValue.EpmOnly = false;
                        }
                        else if (licenseEngine.ValidateLicenseDetailExists(eProduct.MobileApp, eLimit.AccountGroupProvider, Convert.ToString(Session.GetContext<MobileContext>().ProviderId)))
                        {
                            returnValue.EpmOnly = false;
                        }
                        else if (licenseEngine.ValidateLicenseDetailExists(eProduct.MobileApp, eLimit.ProviderProfile, Convert.ToString(Session.GetContext<MobileContext>().ProviderId)))
                        {
                            returnValue.EpmOnly = false;
                        }
                    }
                }
            }

            returnValue.ReleaseVersion = Resources.MobileReleaseVersion;

            var mobileVersion = string.Empty;
            // If the assembly has no informational version attribute, mobileVersion stays empty
            // and the Mobile entry below falls back to the assembly's numeric version.
            var attribs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            if (attribs.Length > 0)
            {
                AssemblyInformationalVersionAttribute attribute = attribs[0] as AssemblyInformationalVersionAttribute;
                mobileVersion = attribute.InformationalVersion;
            }

            // Four entries in fixed order. The iFX version is taken from the assembly that
            // contains SourceApplication.
            returnValue.ComponentVersions = new ComponentVersion[]
            {
                new ComponentVersion { Name = "iFX", Version = Assembly.GetAssembly(typeof(SourceApplication)).GetName().Version.ToString() },
                new ComponentVersion { Name = "Mobile", Version = string.IsNullOrEmpty(mobileVersion) ? Assembly.GetExecutingAssembly().GetName().Version.ToString() : mobileVersion },
                new ComponentVersion { Name = "DB", Version = dbVersion },
                new ComponentVersion { Name = "KBM", Version = versionKBM }
            };

            return returnValue;
        }

        /// <summary>
        /// Returns the list of logs in the Logs directory.
        /// </summary>
        /// <returns>List of files names with version, date and size.</returns>
        [IntranetOperationBehavior(requiresAuthentication: true)]
        public IEnumerable<FileVersion> Logs()
        {
            var defaultPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"));
            var dirInfo = new DirectoryInfo(defaultPath);

            // Aggregate with an empty list as seed just collects one FileVersion per .log file
            // found at any depth.
            return dirInfo.GetFiles("*.log", SearchOption.AllDirectories)
                .Aggregate(new List<FileVersion>(), (agg, n) =>
                {
                    var fileName = string.Empty;
                    // A file whose folder name ends in Logs gets its bare name. Any other file
                    // gets its path relative to the Logs folder. For example, with defaultPath
                    // C:\App\Logs, the file C:\App\Logs\Sub\a.log becomes Sub\a.log, while
                    // C:\App\Logs\OldLogs\a.log becomes just a.log.
                    if (n.DirectoryName.EndsWith("Logs"))
                    {
                        fileName = n.Name;
                    }
                    else
                    {
                        fileName = n.FullName.Replace(defaultPath + "\\", "");
                    }

                    agg.Add(new FileVersion(fileName, FileVersionInfo.GetVersionInfo(n.FullName).FileVersion,
                        n.LastWriteTime, n.Length));
                    return agg;
                });
        }

        /// <summary>
        /// Returns the specified log.
        /// </summary>
        /// <param name="request"><see cref="LogRequest"/></param>
        /// <returns>The compressed content of the log.</returns>
        [IntranetOperationBehavior(requiresAuthentication: true)]
        public LogResponse Log(LogRequest request)
        {
            try
            {
                // A null or empty name falls back to the pattern *.log, which gives the first log
                // file in the top level of the folder. A supplied name is also used as a search
                // pattern.
                var logFileName = string.IsNullOrEmpty(request.LogName) ? "*.log" : request.LogName;
                var defaultPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"));
                var logToRead = Directory.GetFiles(defaultPath, logFileName).FirstOrDefault();
                // A match whose full path does not start with the Logs folder plus a separator,
                // compared case-insensitively, gets an empty response instead of content.
                if (logToRead != null && !Path.GetFullPath(logToRead).StartsWith(defaultPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    return new LogResponse();
                }

                // The matched path is handed to Compression.Deflate, and its result becomes the
                // response content.
                return new LogResponse(Compression.Deflate(logToRead));
            }
            catch (Exception)
            {
                // Any exception, for example a missing Logs folder or an invalid pattern, results
                // in an empty LogResponse instead of a fault.
                return new LogResponse();
            }
        }
    }
}
