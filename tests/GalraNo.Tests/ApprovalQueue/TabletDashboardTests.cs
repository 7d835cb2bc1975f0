/*
 * Tests the tablet provider dashboard manager through a TestHost client. Each test seeds a fresh
 * TestDatabase, signs in as the provider and checks what GetSummary returns for 12 March 2024. The
 * first test seeds queue items, a task and a resource booking and checks action items and
 * appointments. The second seeds provider visits and checks which are listed for each value of
 * GetSummary's boolean.
 */
using System;
using System.Linq;
using GalraNo.Contract.Tablet.ProviderDashboard;
using GalraNo.iFX.Cache;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Appointments;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.ApprovalQueue
{
    /// <summary>The tablet provider dashboard (102) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class TabletDashboardTests
    {
        /// <summary>
        /// The summary counts the provider's pending queue items and open tasks as action items, newest
        /// first, and the day's bookings of the provider's resource.
        /// </summary>
        [Fact]
        public void TabletDashboardCountsQueueItemsTasksAndAppointments()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(GalraNo.Manager.Tablet.ProviderDashboard.ProviderDashboardManager)))
            {
                // Rights are AllRights with 11 appended. Concat builds a new array, so the shared
                // AllRights is left unchanged for other tests.
                QueueRows.User(db, QueueRows.AllRights.Concat(new[] { 11 }).ToArray());
                Guid provider = QueueRows.Provider(db, "Avery"), person = QueueRows.Person(db, "Lee");
                // The letter is dated 10:00 on the 12th and the lab 9:00 on the 11th; these times
                // fix the expected order of action items.
                QueueRows.Document(db, provider, person, "Letter", new DateTime(2024, 3, 12, 10, 0, 0));
                QueueRows.Lab(db, provider, person, "CBC", new DateTime(2024, 3, 11, 9, 0, 0), "H");
                // An open task for user 7: not completed ('0'), not deleted, due 12:00 on the 12th
                // and created on the 10th.
                db.Execute("INSERT INTO user_todo_list (enterprise_id, practice_id, user_id, task_id, task_priority, task_due_date, task_subj, task_desc, task_assgn, task_completed, task_deleted, read_flag, created_by, modified_by, create_timestamp, modify_timestamp) " +
                           "VALUES ('00001', '0001', 7, @id, 2, '2024-03-12 12:00:00', 'Call Lee', 'Call Lee about CBC', '', '0', 'N', 'N', 7, 7, '2024-03-10 08:00:00', '2024-03-10 08:00:00')", "@id", Guid.NewGuid());
                // Scheduling by resource is switched on for the practice and for user 7. The
                // preference cache is then refreshed so the dashboard reads these new rows.
                db.Execute("INSERT INTO practice_pref (practice_id, item_name, item_value) VALUES ('0001', 'AllowSchedulingByResource', 'Y')");
                db.Execute("INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value) VALUES ('00001', '0001', 7, 'View Appts By Resource', 'Y')");
                PreferenceCache.Refresh(true);
                // The resource is tied to the provider, and one booking on it is made for 20240312
                // at 0930 with the subject Checkup.
                Guid room = AppointmentRows.Resource(db, "Dr Avery", provider), place = AppointmentRows.Location(db);
                AppointmentRows.Booking(db, room, AppointmentRows.Event(db, "Office visit"), person, place, "20240312", "0930", "Checkup");
                var dashboard = host.Client<IProviderDashboardManager>(QueueRows.SignIn(host, provider));

                ProviderDashboardSummary summary = dashboard.GetSummary(new DateTime(2024, 3, 12), true);
                // The order matches newest first by these times: task due 12:00 on the 12th,
                // letter 10:00 on the 12th, lab 9:00 on the 11th. The lab's description is the
                // asserted "High: 4", not its name.
                Assert.Equal(new[] { "Call Lee about CBC", "Letter", "High: 4" }, summary.ActionItems.Select(a => a.Description));
                Assert.True(summary.ActionItems.Select(a => a.ActionItemType).SequenceEqual(new[] { ActionItemType.ClinicalTask, ActionItemType.PaqDocument, ActionItemType.PaqLabOrder }));
                // Exactly one appointment is returned: the booking on the provider's resource.
                Assert.Equal("Checkup", summary.Appointments.Single().Subject);
            }
        }

        /// <summary>
        /// In provider view the summary lists the signed-in provider's visits of the day, or with
        /// onlyAppointmentsForCurrentProvider off those of the providers the user's ApptProviders preference names.
        /// </summary>
        [Fact]
        public void TabletDashboardListsProviderVisitsOfTheDay()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(GalraNo.Manager.Tablet.ProviderDashboard.ProviderDashboardManager)))
            {
                QueueRows.User(db, QueueRows.AllRights.Concat(new[] { 11 }).ToArray());
                Guid avery = QueueRows.Provider(db, "Avery"), blake = QueueRows.Provider(db, "Blake", false), person = QueueRows.Person(db, "Lee");
                Guid place = AppointmentRows.Location(db);
                var day = new DateTime(2024, 3, 12);
                // Avery's two same-day visits are inserted late first, so the assert checks
                // ordering by time rather than by insertion.
                Guid late = AppointmentRows.Visit(db, avery, person, place, day.AddHours(15)), early = AppointmentRows.Visit(db, avery, person, place, day.AddHours(9));
                // A visit on the next day, which must not appear in the summary for the 12th.
                AppointmentRows.Visit(db, avery, person, place, day.AddDays(1).AddHours(9));
                Guid blakes = AppointmentRows.Visit(db, blake, person, place, day.AddHours(10));
                // ApptProviders names Blake by the Guid's string form. Only this preference
                // decides the list when the flag is false.
                db.Execute("INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value) VALUES ('00001', '0001', 7, 'ApptProviders', @blake)", "@blake", blake.ToString());
                var dashboard = host.Client<IProviderDashboardManager>(QueueRows.SignIn(host, avery));

                // With true: Avery's visits of the day only, 9:00 before 15:00, without the next
                // day's visit or Blake's.
                Assert.Equal(new[] { early, late }, dashboard.GetSummary(day, true).Appointments.Select(a => a.UniqueId));
                // With false: only Blake's visit. Avery's own visits drop out because the
                // preference names only Blake.
                Assert.Equal(new[] { blakes }, dashboard.GetSummary(day, false).Appointments.Select(a => a.UniqueId));
            }
        }
    }
}
