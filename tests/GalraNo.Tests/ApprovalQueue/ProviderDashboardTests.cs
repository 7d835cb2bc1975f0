/*
 * Checks the mobile dashboard, which gathers queue items, tasks, rights and appointments in one
 * GetSettings call, through a TestHost with the security manager and the dashboard manager. Rows
 * come from QueueRows and AppointmentRows, and a task is added in process through the tasking
 * engine. Preferences and rights are written straight to the tables, and PreferenceCache or
 * ListCache is refreshed after each write. The second test also turns off the appointments right,
 * refreshes the cache, and calls again on a new sign-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Engine.ClinicalTasking;
using GalraNo.iFX.Cache;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Appointments;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;
using Mobile = GalraNo.Contract.Mobile.ProviderDashboard;

namespace GalraNo.Tests.ApprovalQueue
{
    /// <summary>The provider dashboards over WCF through the real host framework: mobile (059) and tablet (102).</summary>
    [Collection("Database")]
    public class ProviderDashboardTests
    {
        /// <summary>A task user 7 gives nobody else, due today.</summary>
        private static void AddTask(string subject)
        {
            // Runs the tasking engine in process, with its own session for user 7 and the root
            // service container, rather than over WCF.
            new ClinicalTaskingEngine
            {
                Session = new InProcSession { EnterpriseId = QueueRows.Enterprise, PracticeId = QueueRows.Practice, UserId = 7 },
                ServiceContainer = RootServiceContainer.Instance
            }.Add(new ClinicalTask { Subject = subject, DueDate = DateTime.Today, AssignedUsers = new List<SimpleUser>() });
        }

        /// <summary>
        /// The mobile dashboard shows three queue items, abnormal ones first and then the pending ones, the
        /// abnormal count, the user's tasks and rights, and the provider's appointments of the date asked.
        /// </summary>
        [Fact]
        public void MobileDashboardShowsAbnormalItemsFirstAndTheTasks()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(GalraNo.Manager.Mobile.ProviderDashboard.ProviderDashboardManager)))
            {
                // All queue rights plus position 11, which the second test clears to turn the
                // appointments view off.
                QueueRows.User(db, QueueRows.AllRights.Concat(new[] { 11 }).ToArray());
                Guid provider = QueueRows.Provider(db, "Avery"), person = QueueRows.Person(db, "Lee");
                QueueRows.Document(db, provider, person, "Letter", new DateTime(2024, 3, 12, 9, 0, 0));
                QueueRows.Document(db, provider, person, "Memo", new DateTime(2024, 3, 12, 10, 0, 0));
                // Three documents an hour apart; after the abnormal lab, the dashboard keeps only
                // the two newest.
                QueueRows.Document(db, provider, person, "Referral", new DateTime(2024, 3, 12, 11, 0, 0));
                QueueRows.Lab(db, provider, person, "CBC", new DateTime(2024, 3, 11, 9, 0, 0), "H", "");
                AddTask("Call Lee");
                // The practice-wide resource view is off, so appointments come from the provider's
                // visits.
                db.Execute("INSERT INTO practice_pref (practice_id, item_name, item_value) VALUES ('0001', 'ApptShowResources', 'N')");
                // Refreshed so that later calls read the preference row just written.
                PreferenceCache.Refresh(true);
                Guid place = AppointmentRows.Location(db);
                var day = new DateTime(2024, 3, 12);
                // The 15:00 visit is inserted before the 9:00 one, yet the result below comes back
                // in time order.
                Guid late = AppointmentRows.Visit(db, provider, person, place, day.AddHours(15)), early = AppointmentRows.Visit(db, provider, person, place, day.AddHours(9));
                AppointmentRows.Visit(db, provider, person, place, day.AddDays(1).AddHours(9));
                var dashboard = host.Client<Mobile.IProviderDashboardManager>(QueueRows.SignIn(host, provider));

                // Only the visits of the day asked for come back, so the next day's visit drops
                // out. The last two dates span today, the day the task is due.
                Mobile.ProviderDashboardSettings settings = dashboard.GetSettings(day, true, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
                Assert.False(settings.ViewAppointmentsByResources);
                Assert.Equal(new[] { early, late }, settings.Appointments.Select(a => a.UniqueId));
                Assert.True(settings.PaqAccessAllowed);
                Assert.Equal(1, settings.PaqAbnormalCount);
                // The abnormal lab comes first, then the two newest documents; the oldest document
                // is cut off at three items.
                Assert.Equal(new[] { "CBC True", "Referral True", "Memo True" }, settings.PaqPendingItems.Select(l => l.ItemName + " " + l.ViewAllowed));
                Assert.Equal("Call Lee", settings.Tasks.Single().Subject);
                Assert.True(settings.ViewAppointmentsAllowed);
                Assert.False(settings.AddAllergyAllowd);
            }
        }

        /// <summary>
        /// With the practice's and the user's resource view on, the mobile dashboard lists the day's bookings of
        /// the user's resources; without the appointments right (11) it lists none.
        /// </summary>
        [Fact]
        public void MobileDashboardListsResourceBookingsOnlyWithTheAppointmentsRight()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(GalraNo.Manager.Mobile.ProviderDashboard.ProviderDashboardManager)))
            {
                QueueRows.User(db, QueueRows.AllRights.Concat(new[] { 11 }).ToArray());
                Guid provider = QueueRows.Provider(db, "Avery"), person = QueueRows.Person(db, "Lee");
                Guid room = AppointmentRows.Resource(db, "Dr Avery", provider), place = AppointmentRows.Location(db), visit = AppointmentRows.Event(db, "Office visit");
                AppointmentRows.Booking(db, room, visit, person, place, "20240312", "0930", "Checkup");
                AppointmentRows.Booking(db, room, visit, person, place, "20240313", "0930", "Tomorrow");
                db.Execute("INSERT INTO practice_pref (practice_id, item_name, item_value) VALUES ('0001', 'ApptShowResources', 'Y')");
                // The user's own preferences turn on the resource view and pick the resource by
                // its id as text.
                db.Execute("INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value) VALUES ('00001', '0001', 7, 'View Appts By Resource', 'Y'), ('00001', '0001', 7, 'ApptResources', @room)", "@room", room.ToString());
                PreferenceCache.Refresh(true);
                var dashboard = host.Client<Mobile.IProviderDashboardManager>(QueueRows.SignIn(host, provider));

                // Only the booking of the day asked for is listed; the next day's booking is left
                // out.
                Mobile.ProviderDashboardSettings settings = dashboard.GetSettings(new DateTime(2024, 3, 12), false, DateTime.Today, DateTime.Today);
                Assert.True(settings.ViewAppointmentsByResources);
                Assert.Equal("Checkup", settings.Appointments.Single().Subject);

                // SQL substr counts from 1, so characters 1 to 11 are kept and character 12
                // becomes '0'. That is index 11 of the zero-based array QueueRows.User filled, the
                // right granted above; the rest from character 13 is kept.
                db.Execute("UPDATE group_perms SET info = substr(info, 1, 11) || '0' || substr(info, 13)");
                // Refreshes the cached lists so the changed rights are read.
                ListCache.Refresh();
                // The call is made on a fresh sign-in and client.
                settings = host.Client<Mobile.IProviderDashboardManager>(QueueRows.SignIn(host, provider)).GetSettings(new DateTime(2024, 3, 12), false, DateTime.Today, DateTime.Today);
                Assert.False(settings.ViewAppointmentsAllowed);
                // Without the right, Appointments is null, not an empty list.
                Assert.Null(settings.Appointments);
            }
        }
    }
}
