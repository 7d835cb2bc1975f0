/*
 * Writes a log file into the application's Logs folder and seeds a site id, version rows, licence
 * rows and a user. It then signs in through TestHost and checks what ApplicationInfoManager
 * reports over WCF: site, licence key and its validity, component versions, database status, the
 * log listing and compressed log content, the refused path and the manager's test fault. The log
 * file is deleted in a finally block after the host and database are disposed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.ApplicationInfo;
using GalraNo.Manager.Mobile.ApplicationInfo;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Licence
{
    /// <summary>The mobile app's server information (ApplicationInfoManager, 133) over WCF.</summary>
    [Collection("Database")]
    public class ApplicationInfoTests
    {
        [Fact]
        public void ReportsVersionsLicenceDatabaseAndLogs()
        {
            string logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"), log = Path.Combine(logs, "applicationinfo-test.log");
            Directory.CreateDirectory(logs);
            // "line one\n" and "line two\n" are 9 bytes each, 18 in all, which is the size checked
            // in the listing.
            File.WriteAllText(log, "line one\nline two\n");
            try
            {
                using (var db = new TestDatabase())
                using (var host = new TestHost(typeof(UserSecurityManager), typeof(ApplicationInfoManager)))
                {
                    var site = Guid.NewGuid();
                    // The site id is stored as text and read back as a Guid.
                    db.Execute("INSERT INTO configuration_options (app_name, key_name, option_value) VALUES ('Mobile', 'SiteID', @site)", "@site", site.ToString());
                    // This version shows up as the DB component's version.
                    db.Execute("INSERT INTO version (product_id, version, delete_ind, create_timestamp) VALUES ('PKG', '9.1.0.3', 'N', @now)", "@now", DateTime.Now);
                    db.Execute("INSERT INTO btu_version (btu_version, create_timestamp) VALUES ('5.6.2', @now)", "@now", DateTime.Now);
                    // A key that does not decode, and a mobile licence row naming the user: the key check stays in force.
                    db.Execute("INSERT INTO license_mstr (product_id, license_key) VALUES ('RCM', 'Q2FzZS0wMDE='), ('MOBILE', 'Q2FzZS0wMDI=')");
                    db.Execute("INSERT INTO license_detail (product_id, limit_id, limit_value) VALUES ('MOBILE', 'User', '7')");
                    // User id 7 is the value in the mobile licence row.
                    TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                    // Signs ann in and builds the client inside that signed-in session.
                    var info = host.Client<IApplicationInfoManager>(host.SignIn("ann", "enc-pw", "00001", "0001"));

                    ApplicationInformation answer = info.GetApplicationInfo();
                    Assert.Equal(site, answer.SiteID);
                    // The RCM row's key is returned, not the MOBILE row's.
                    Assert.Equal("Q2FzZS0wMDE=", answer.LicenseKey);
                    Assert.False(answer.LicenseKeyValid);
                    Assert.True(answer.EpmOnly);
                    Assert.Equal("1.0.0", answer.ReleaseVersion);
                    // Four components in this order. Skip(2) leaves DB and KBM for the version
                    // check.
                    Assert.Equal(new[] { "iFX", "Mobile", "DB", "KBM" }, answer.ComponentVersions.Select(c => c.Name));
                    Assert.Equal(new[] { "9.1.0.3", "5.6.0.0" }, answer.ComponentVersions.Skip(2).Select(c => c.Version));
                    Assert.True(info.GetDatabaseStatus());
                    Assert.True(info.GetEmptyResponse());

                    Assert.Contains(info.Logs(), f => f.Filename == "applicationinfo-test.log" && f.Size == 18);
                    // Log content comes back deflate-compressed. Once inflated and read as text,
                    // it must equal the file as written.
                    using (var inflate = new DeflateStream(new MemoryStream(info.Log(new LogRequest { LogName = "applicationinfo-test.log" }).Content), CompressionMode.Decompress))
                    using (var reader = new StreamReader(inflate))
                    {
                        Assert.Equal("line one\nline two\n", reader.ReadToEnd());
                    }
                    // A name reaching outside the Logs folder gets an empty answer.
                    Assert.Null(info.Log(new LogRequest { LogName = "../*.config" }).Content);
                    // The test fault reaches the client as the manager raises it.
                    Assert.Contains("Throwing Test Exception from mobile host services.", Assert.ThrowsAny<FaultException>(() => info.ThrowException()).Message);
                }
            }
            finally
            {
                // Runs even when an assert fails, so the test log does not stay in the Logs
                // folder.
                File.Delete(log);
            }
        }
    }
}
