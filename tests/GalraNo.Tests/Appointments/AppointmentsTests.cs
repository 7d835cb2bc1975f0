/*
 * Drives the mobile and tablet appointment managers the way a client would. A TestHost serves the
 * security manager together with one appointments manager, SignIn opens a session, and clients
 * built with that session id call the manager. AppointmentRows.User adds the sign-in user before
 * the other rows go in. The mobile test shows the settings overriding the resource the caller asks
 * for; the tablet test checks that the provider's visit range is widened to whole days.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;
using Mobile = GalraNo.Contract.Mobile.Appointments;
using Tablet = GalraNo.Contract.Tablet.Appointments;

namespace GalraNo.Tests.Appointments
{
    /// <summary>
    /// The provider's appointments over WCF through the real host framework: the mobile manager (069),
    /// whose licence check stays in force (no key is on file), and the tablet manager (132).
    /// </summary>
    [Collection("Database")]
    public class AppointmentsTests
    {
        private static string SignIn(TestHost host, Guid provider)
        {
            // Each call makes a fresh id, so each sign-in gets its own session. Clients built with
            // this id afterwards act as the signed-in user and provider.
            string session = Guid.NewGuid().ToString();
            // A refused login fails the test here rather than at a later manager call.
            Assert.True(host.Client<IUserSecurityManager>(session).Login("ann", "enc-pw", AppointmentRows.Enterprise, AppointmentRows.Practice, Guid.Empty, provider, "America/New_York"));
            return session;
        }

        /// <summary>
        /// Unlicensed, the mobile settings force the resource view of the signed-in provider only: asking
        /// for another provider's resource gives the provider's own bookings of the day.
        /// </summary>
        [Fact]
        public void UnlicensedMobileUserGetsOwnDayWhenAskingForAnother()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(GalraNo.Manager.Mobile.Appointments.AppointmentsManager)))
            {
                AppointmentRows.User(db);
                Guid ann = AppointmentRows.Provider(db, "Avery"), bo = AppointmentRows.Provider(db, "Blake");
                // Each resource is passed its own provider.
                Guid annRoom = AppointmentRows.Resource(db, "Dr Avery", ann), boRoom = AppointmentRows.Resource(db, "Dr Blake", bo);
                Guid visit = AppointmentRows.Event(db, "Office visit");
                Guid person = AppointmentRows.Person(db, "Lee"), place = AppointmentRows.Location(db);
                // A cancelled booking later on the same day, inserted first. The summary still
                // lists it after the 09:15 booking, since cancelled bookings are shown.
                AppointmentRows.Booking(db, annRoom, visit, person, place, "20240312", "1130", "Follow-up", "Y");
                AppointmentRows.Booking(db, annRoom, visit, person, place, "20240312", "0915", "Checkup");
                AppointmentRows.Booking(db, annRoom, visit, person, place, "20240313", "0900", "Tomorrow");
                // A booking on the other provider's resource. The summary is asked for exactly
                // this resource, yet never returns it.
                AppointmentRows.Booking(db, boRoom, visit, person, place, "20240312", "1000", "Not hers");
                var appointments = host.Client<Mobile.IAppointmentsManager>(SignIn(host, ann));

                var settings = appointments.GetSettings();
                // The test relies on these settings: view by resource, limited to the current
                // provider, with cancelled bookings shown.
                Assert.True(settings.CanViewAppointments && settings.ViewByResources && settings.OnlyForCurrentProvider && settings.ShowCancelled);

                // Only the other provider's resource is requested, but the result holds the
                // signed-in provider's own bookings of that day; the next day's booking also drops
                // out.
                var summary = appointments.GetAppointmentSummary(new DateTime(2024, 3, 12), false, new[] { boRoom });
                Assert.True(summary.ViewAllowed);
                Assert.Equal("Avery", summary.CurrentProvider.LastName);
                // Bookings in time order, each with its status text.
                Assert.Equal(new[] { "2024-03-12 09:15 Checkup Booked", "2024-03-12 11:30 Follow-up Cancelled" },
                    summary.Appointments.Select(a => string.Format("{0:yyyy-MM-dd HH:mm} {1} {2}", a.ApptDate, a.Subject, a.Status)));
            }
        }

        /// <summary>The tablet summary: the signed-in provider's visits over whole days of the range.</summary>
        [Fact]
        public void TabletSummaryListsProviderVisitsInRange()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(GalraNo.Manager.Tablet.Appointments.AppointmentsManager)))
            {
                AppointmentRows.User(db);
                Guid ann = AppointmentRows.Provider(db, "Avery"), bo = AppointmentRows.Provider(db, "Blake");
                Guid person = AppointmentRows.Person(db, "Lee"), place = AppointmentRows.Location(db);
                var day = new DateTime(2024, 3, 11);
                Guid first = AppointmentRows.Visit(db, ann, person, place, day.AddHours(8));
                Guid last = AppointmentRows.Visit(db, ann, person, place, day.AddDays(2).AddHours(17));
                AppointmentRows.Visit(db, ann, person, place, day.AddDays(3).AddHours(8));
                AppointmentRows.Visit(db, bo, person, place, day.AddHours(9));
                var tablet = host.Client<Tablet.IAppointmentsManager>(SignIn(host, ann));

                // A start at noon still takes in the 8:00 visit, and the stop takes in 17:00 on
                // the last day. The visit on the day after and the other provider's visit drop
                // out.
                var summary = tablet.GetAppointmentSummary(day.AddHours(12), day.AddDays(2), true);
                Assert.True(summary.ViewAllowed);
                Assert.Equal(new[] { first, last }, summary.Appointments.Select(a => a.UniqueId));
                Assert.Equal(new[] { "Lee", "Main Street", "F" }, new[] { summary.Appointments.First().PersonLastName, summary.Appointments.First().Location, summary.Appointments.First().PersonGender });
            }
        }
    }
}
