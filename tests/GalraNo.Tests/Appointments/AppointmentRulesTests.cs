/*
 * Pins the date-range, ordering and cancellation rules of three appointment queries. Each test
 * inserts rows through AppointmentRows into a TestDatabase and calls the data-access classes
 * directly, with no host. Each query object gets its session from Session() before any call, and
 * the database is disposed at the end of the test's using block. The Database collection keeps
 * these tests from running in parallel with other tests in that collection.
 */
using System;
using System.Linq;
using GalraNo.DataAccess.Appointments;
using GalraNo.DataAccess.Mobile.Appointments;
using GalraNo.Tests.Data;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Appointments
{
    /// <summary>The date-range and cancellation rules of the appointment queries, on the stand-in database.</summary>
    [Collection("Database")]
    public class AppointmentRulesTests
    {
        private static InProcSession Session()
        {
            // User 7, with the same enterprise and practice that AppointmentRows writes into the
            // inserted rows.
            return new InProcSession { EnterpriseId = AppointmentRows.Enterprise, PracticeId = AppointmentRows.Practice, UserId = 7 };
        }

        /// <summary>
        /// Provider visits (062): whole days from start to stop; without cancelled ones, only visits
        /// cancelled inside the range stay; deleted visits and other providers never show.
        /// </summary>
        [Fact]
        public void ProviderVisitsSpanWholeDaysAndDropCancelledOnes()
        {
            using (var db = new TestDatabase())
            {
                Guid ann = AppointmentRows.Provider(db, "Avery"), bo = AppointmentRows.Provider(db, "Blake");
                Guid person = AppointmentRows.Person(db, "Lee"), place = AppointmentRows.Location(db);
                var day = new DateTime(2024, 3, 11);
                // The first provider's visits at 8:00 on the first day and 23:30 on the last day
                // sit at the two edges of the widened range. Where a sixth argument is given, it
                // is when the visit was cancelled.
                Guid first = AppointmentRows.Visit(db, ann, person, place, day.AddHours(8));
                Guid late = AppointmentRows.Visit(db, ann, person, place, day.AddDays(2).AddHours(23.5));
                Guid cancelledInRange = AppointmentRows.Visit(db, ann, person, place, day.AddHours(9), day.AddDays(1));
                Guid cancelledBefore = AppointmentRows.Visit(db, ann, person, place, day.AddHours(10), day.AddDays(-5));
                // Marked "Y" as deleted, so it never shows, even though it falls inside the range.
                AppointmentRows.Visit(db, ann, person, place, day.AddHours(11), null, "Y");
                // Midnight after the last day of the range, so it falls just outside the widened
                // stop.
                AppointmentRows.Visit(db, ann, person, place, day.AddDays(3));
                AppointmentRows.Visit(db, bo, person, place, day.AddHours(12));
                var access = new AppointmentsDataAccessMobile { Session = Session() };

                // The start is 15:00 on the first day, yet the 8:00 visit comes back, because the
                // range is widened to whole days; the stop day likewise runs to its end and takes
                // in 23:30. With the fifth argument false, the visit cancelled five days before
                // the start drops out, while the one cancelled on the next day stays.
                var shown = access.GetProviderAppointmentsByRange(new[] { ann }, Guid.Empty, day.AddHours(15), day.AddDays(2), false, false);
                // Results come back in start-time order: 8:00, 9:00, then 23:30 on the last day.
                Assert.Equal(new[] { first, cancelledInRange, late }, shown.Select(a => a.UniqueId));
                Assert.Equal("Dr Avery", shown.First().ProviderDescription);
                Assert.Equal("F", shown.First().PersonGender);

                // With the fifth argument true, every cancelled visit returns, and the one
                // cancelled before the range slots in at 10:00.
                var all = access.GetProviderAppointmentsByRange(new[] { ann }, Guid.Empty, day, day.AddDays(2), true, false);
                Assert.Equal(new[] { first, cancelledInRange, cancelledBefore, late }, all.Select(a => a.UniqueId));
            }
        }

        /// <summary>
        /// Resource bookings (031): days compared as yyyyMMdd, newest day first; cancelled bookings only
        /// when asked for, type 'D' bookings never.
        /// </summary>
        [Fact]
        public void ResourceBookingsInRangeSkipCancelledAndTypeD()
        {
            using (var db = new TestDatabase())
            {
                Guid room = AppointmentRows.Resource(db, "Room 1"), other = AppointmentRows.Resource(db, "Room 2");
                Guid visit = AppointmentRows.Event(db, "Office visit");
                Guid person = AppointmentRows.Person(db, "Lee"), place = AppointmentRows.Location(db);
                // Days are yyyyMMdd strings and times are HHmm strings. The two bookings on the
                // last day are inserted afternoon first, so the morning-first result below comes
                // from the query's ordering and not from insert order.
                Guid early = AppointmentRows.Booking(db, room, visit, person, place, "20240311", "0900", "Checkup");
                Guid later = AppointmentRows.Booking(db, room, visit, person, place, "20240313", "1400", "Follow-up");
                Guid morning = AppointmentRows.Booking(db, room, visit, person, place, "20240313", "0800", "Labs");
                Guid cancelled = AppointmentRows.Booking(db, room, visit, person, place, "20240312", "1000", "Call", "Y");
                // Type 'D' booking, in range and not cancelled, which the query still leaves out.
                AppointmentRows.Booking(db, room, visit, person, place, "20240312", "1100", "Block", "N", "D");
                AppointmentRows.Booking(db, room, visit, person, place, "20240314", "0900", "Next week");
                AppointmentRows.Booking(db, other, visit, person, place, "20240312", "0900", "Elsewhere");
                var access = new AppointmentsDataAccess { Session = Session() };

                // The start's 18:00 is ignored when days are compared as yyyyMMdd, so the 9:00
                // booking on the first day still counts. The day after the stop, the cancelled
                // booking, the type-D booking and the other room's booking all fall away.
                var shown = access.GetAppointmentsInRange(new[] { room }, new DateTime(2024, 3, 11, 18, 0, 0), new DateTime(2024, 3, 13), false, false).ToList();
                // Days run newest first, but times run earliest first within a day: 08:00, then
                // 14:00 on the last day, then the first day.
                Assert.Equal(new[] { morning, later, early }, shown.Select(a => a.UniqueId));
                // Reason comes from the event, Subject from the booking's own text, and
                // ResourceDescription from the resource.
                Assert.Equal(new[] { "Office visit", "Labs", "Room 1" }, new[] { shown[0].Reason, shown[0].Subject, shown[0].ResourceDescription });

                // The last argument true brings the cancelled booking back, placed on its middle
                // day between the other two days.
                var all = access.GetAppointmentsInRange(new[] { room }, new DateTime(2024, 3, 11), new DateTime(2024, 3, 13), false, true);
                Assert.Equal(new[] { morning, later, cancelled, early }, all.Select(a => a.UniqueId));
                Assert.True(all.Single(a => a.UniqueId == cancelled).Cancelled);
            }
        }

        /// <summary>
        /// A patient's next and last bookings (031): the latest before now and the earliest from now on,
        /// with yyyyMMdd days compared as dates with GETDATE(); cancelled ones only when asked for.
        /// </summary>
        [Fact]
        public void NextAndLastBookingsAreTheNearestAroundNow()
        {
            using (var db = new TestDatabase())
            {
                Guid room = AppointmentRows.Resource(db, "Room 1"), visit = AppointmentRows.Event(db, "Office visit");
                Guid person = AppointmentRows.Person(db, "Lee"), other = AppointmentRows.Person(db, "Moss"), place = AppointmentRows.Location(db);
                // Days are relative to today, so the test holds on any run date; no booking is
                // placed on today itself.
                Func<int, string> day = offset => DateTime.Today.AddDays(offset).ToString("yyyyMMdd");
                AppointmentRows.Booking(db, room, visit, person, place, day(-10), "0900", "Old");
                Guid last = AppointmentRows.Booking(db, room, visit, person, place, day(-3), "0900", "Last");
                // This is the nearest past booking, but it is cancelled, so it only counts when
                // cancelled bookings are asked for.
                Guid cancelled = AppointmentRows.Booking(db, room, visit, person, place, day(-1), "0900", "Called off", "Y");
                Guid next = AppointmentRows.Booking(db, room, visit, person, place, day(2), "1000", "Next");
                AppointmentRows.Booking(db, room, visit, person, place, day(7), "1000", "Later");
                // Another patient's booking, nearer than the next one, which must not be picked.
                AppointmentRows.Booking(db, room, visit, other, place, day(1), "1000", "Someone else");
                var access = new AppointmentsDataAccess { Session = Session() };

                // OrderBy on id == next puts the past booking first (false sorts before true), so
                // the check does not depend on the order the query returns. Without cancelled
                // bookings, the last is three days back and the next is two days ahead; the older
                // and later bookings are skipped.
                Assert.Equal(new[] { last, next }, access.GetNextAndLastAppointments(new[] { room }, person, false, false).Select(a => a.UniqueId).OrderBy(id => id == next));
                // Allowing cancelled bookings, the one a day back replaces the three-day-old
                // booking as the last, while the next stays the same.
                Assert.Equal(new[] { cancelled, next }, access.GetNextAndLastAppointments(new[] { room }, person, false, true).Select(a => a.UniqueId).OrderBy(id => id == next));
            }
        }
    }
}
