/*
 * Checks the user settings service through hosted clients against a test database. The tests cover
 * what the user's stored settings read back as, and what the enterprise, practice, location,
 * provider, country and time zone lists offer. Each test opens its own database and host, adds
 * user 7 and the AddOrganization fixture, then calls ListCache.Refresh. It then signs in for a
 * session that both clients share. The fixture mixes live rows with rows flagged deleted or left
 * unlinked, so the expected lists show which rows are left out and the order in which the rest
 * come back.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.Contract.Mobile.UserSettings;
using GalraNo.iFX.Cache;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Manager.Mobile.UserSettings;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.UserSettings
{
    /// <summary>The user's settings and the lists to choose them from (UserSettingsManager, 060) over WCF.</summary>
    [Collection("Database")]
    public class UserSettingsTests
    {
        /// <summary>
        /// Static, so every test in the class shares the same ids; Closed is the location flagged
        /// deleted in the fixture.
        /// </summary>
        private static readonly Guid Downtown = Guid.NewGuid(), Uptown = Guid.NewGuid(), Closed = Guid.NewGuid();
        /// <summary>
        /// Gone is the provider flagged deleted in provider_mstr even though its practice link
        /// stays active.
        /// </summary>
        private static readonly Guid Adams = Guid.NewGuid(), Baker = Guid.NewGuid(), Gone = Guid.NewGuid();

        /// <summary>
        /// Every test calls TestHost.AddUser before this method, and the UPDATE on group 7 acts on
        /// an existing row rather than inserting one.
        /// </summary>
        private static void AddOrganization(TestDatabase db)
        {
            db.Execute("INSERT INTO enterprise (enterprise_id, enterprise_name, delete_ind) VALUES ('00001', 'North Group', 'N'), ('00002', 'Old Group', 'Y')");
            db.Execute("INSERT INTO practice (practice_id, enterprise_id, practice_name, delete_ind) VALUES ('0001', '00001', 'Main Street', 'N'), ('0002', '00001', 'Harbor', 'N'), ('0003', '00001', 'Shut', 'Y')");
            // User 7 ends up in three groups: group 8 is in practice Harbor, group 9 in the
            // deleted practice Shut, and group 10 in the deleted enterprise Old Group.
            db.Execute("INSERT INTO security_groups (group_id, practice_id, enterprise_id) VALUES (8, '0002', '00001'), (9, '0003', '00001'), (10, '0004', '00002')");
            db.Execute("INSERT INTO user_group_xref (user_id, group_id) VALUES (7, 8), (7, 9), (7, 10)");
            db.Execute("UPDATE security_groups SET enterprise_id = '00001' WHERE group_id = 7");
            db.Execute("INSERT INTO location_mstr (location_id, location_name, delete_ind) VALUES (@a, 'Uptown', 'N'), (@b, 'Downtown', 'N'), (@c, 'Closed', 'Y')",
                "@a", Uptown.ToString(), "@b", Downtown.ToString(), "@c", Closed.ToString());
            db.Execute("INSERT INTO practice_location_xref (practice_id, location_id) VALUES ('0001', @a), ('0001', @b), ('0001', @c)",
                "@a", Uptown.ToString(), "@b", Downtown.ToString(), "@c", Closed.ToString());
            db.Execute("INSERT INTO provider_mstr (provider_id, first_name, last_name, degree, city, state, delete_ind) VALUES (@a, 'Ann', 'Adams', 'MD', 'Salem', 'OR', 'N'), (@b, 'Bob', 'Baker', 'DO', 'Bend', 'OR', 'N'), (@c, 'Cy', 'Cole', 'MD', NULL, NULL, 'Y')",
                "@a", Adams.ToString(), "@b", Baker.ToString(), "@c", Gone.ToString());
            db.Execute("INSERT INTO provider_practice_mstr (provider_id, practice_id, enterprise_id, attending_ind, delete_ind) VALUES (@a, '0001', '00001', 'Y', 'N'), (@b, '0002', '00001', 'Y', 'N'), (@c, '0001', '00001', 'Y', 'N')",
                "@a", Adams.ToString(), "@b", Baker.ToString(), "@c", Gone.ToString());
            // America/Boise has no timezone_xref row here, so the base fixture leaves the US with
            // one mapped zone.
            db.Execute("INSERT INTO timezone_location (zone_name, country_code) VALUES ('America/Vancouver', 'CA'), ('America/New_York', 'US'), ('America/Boise', 'US')");
            db.Execute("INSERT INTO timezone_xref (zone_name, windows_zone_name) VALUES ('America/Vancouver', 'Pacific Standard Time'), ('America/New_York', 'Eastern Standard Time')");
            db.Execute("INSERT INTO country_code_mstr (code, display_name) VALUES ('US', 'United States'), ('CA', 'Canada')");
        }

        [Fact]
        public void ServesTheSettingsAndTheListsToChooseFrom()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(UserSettingsManager)))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                AddOrganization(db);
                // Each test calls this only after its last insert, so the lists are read after the
                // fixture rows exist.
                ListCache.Refresh();
                string session = host.SignIn("ann", "enc-pw", "00001", "0001");
                // The settings are stored through the security client, and the settings client's
                // Get reads them back.
                host.Client<IUserSecurityManager>(session).SelectSettings("00001", "0001", Downtown, Adams, "America/New_York");
                var settings = host.Client<IUserSettingsManager>(session);

                var mine = settings.Get();
                // The expected provider name is last name, comma, first name, then the degree
                // after two spaces.
                Assert.Equal(new[] { "00001", "North Group", "0001", "Main Street", "Downtown", "Adams, Ann  MD" },
                    new[] { mine.EnterpriseId, mine.EnterpriseName, mine.PracticeId, mine.PracticeName, mine.LocationName, mine.ProviderName });
                // Canada is expected first even though the US row was inserted first.
                Assert.Equal(new[] { "Canada", "United States" }, settings.GetCountries().Select(c => c.CountryName));
                // Boise is missing because it has no timezone_xref row.
                Assert.Equal(new[] { "America/New_York" }, settings.GetTimeZones("US").Select(z => z.ZoneName));
                // Old Group, reached through group 10, is flagged deleted, so only 00001 is
                // expected.
                Assert.Equal(new[] { "00001" }, settings.GetEnterprises().Select(e => e.EnterpriseId));
                // Shut is flagged deleted; Harbor is expected before Main Street.
                Assert.Equal(new[] { "Harbor", "Main Street" }, settings.GetPractices("00001").Select(p => p.Name));
                // Closed is flagged deleted; Downtown is expected before Uptown, although Uptown
                // was inserted first.
                Assert.Equal(new[] { "Downtown", "Uptown" }, settings.GetLocations("0001").Select(l => l.Name));
                // Baker belongs to practice 0002 and Cole is deleted in provider_mstr, which
                // leaves Adams.
                Assert.Equal(new[] { Adams }, settings.GetProviders("00001", "0001", Downtown).Select(p => p.ProviderId));
                // The referring list is expected to hold Adams and then Baker across both
                // practices, while Cole stays out.
                Assert.Equal(new[] { "Salem", "Bend" }, settings.GetReferingProviders("00001", "0001", Downtown).Select(p => p.City));

                // A provider id the lists do not hold is dropped from the settings.
                host.Client<IUserSecurityManager>(session).SelectSettings("00001", "0001", Downtown, Guid.NewGuid(), "America/New_York");
                Assert.Equal(Guid.Empty, settings.Get().ProviderId);
            }
        }

        [Fact]
        public void WithTheLocationXrefOnProvidersAreThoseOfTheLocation()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(UserSettingsManager)))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                AddOrganization(db);
                db.Execute("INSERT INTO provider_location_xref (provider_id, location_id) VALUES (@a, @up), (@b, @down)",
                    "@a", Adams.ToString(), "@b", Baker.ToString(), "@up", Uptown.ToString(), "@down", Downtown.ToString());
                // This preference row, set for user 7 in practice 0001, switches provider lists to
                // use provider_location_xref.
                db.Execute("INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value) VALUES ('00001', '0001', 7, 'Use Provider Location XRef', 'Y')");
                ListCache.Refresh();
                var settings = host.Client<IUserSettingsManager>(host.SignIn("ann", "enc-pw", "00001", "0001"));

                // Adams is linked only to Uptown.
                Assert.Equal(new[] { Adams }, settings.GetProviders("00001", "0001", Uptown).Select(p => p.ProviderId));
                // Downtown's only linked provider is Baker, who is at practice 0002, so this list
                // is expected to be empty.
                Assert.Empty(settings.GetProviders("00001", "0001", Downtown));
                // The referring list for Downtown is expected to hold only Baker, the one provider
                // linked to that location.
                Assert.Equal(new[] { Baker + " Bend" }, settings.GetReferingProviders("00001", "0001", Downtown).Select(p => p.ProviderId + " " + p.City));
            }
        }

        [Fact]
        public void ACountryWithSeveralTimeZonesIsListedOnce()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(UserSettingsManager)))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                AddOrganization(db);
                // Adds Boise's mapping, which gives the US two zones with a timezone_xref row.
                db.Execute("INSERT INTO timezone_xref (zone_name, windows_zone_name) VALUES ('America/Boise', 'Mountain Standard Time')");
                ListCache.Refresh();
                string session = host.SignIn("ann", "enc-pw", "00001", "0001");

                // The list is expected to be unchanged, with the US appearing once.
                Assert.Equal(new[] { "Canada", "United States" }, host.Client<IUserSettingsManager>(session).GetCountries().Select(c => c.CountryName));
            }
        }
    }
}
