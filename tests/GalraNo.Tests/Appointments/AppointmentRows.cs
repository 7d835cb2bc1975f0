/*
 * Inserts the rows the appointment tests need, one helper per table, each returning the new row's
 * random id so callers can link rows. A provider, person and location feed a history visit. A
 * resource, event, person and location feed a scheduler booking. Rows that carry a practice use
 * 0001.
 */
using System;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;

namespace GalraNo.Tests.Appointments
{
    /// <summary>Rows the appointment tests insert: practice 0001 of enterprise 00001.</summary>
    internal static class AppointmentRows
    {
        public const string Enterprise = "00001", Practice = "0001";

        /// <summary>User 7 ("ann", password "enc-pw"), allowed to view appointments (position 11).</summary>
        public static void User(TestDatabase db)
        {
            TestHost.AddUser(db, 7, "ann", "enc-pw", Practice);
            // The rights string is twelve characters with '1' only at zero-based position 11, the
            // last one.
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, '000000000001')");
            ListCache.Refresh();
        }

        /// <summary>
        /// Adds the provider with description 'Dr ' plus the last name, for example 'Dr Avery',
        /// links it to practice 0001 as attending, then refreshes ListCache so lists loaded
        /// afterwards include it.
        /// </summary>
        public static Guid Provider(TestDatabase db, string lastName)
        {
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO provider_mstr (provider_id, last_name, first_name, degree, description, delete_ind) VALUES (@id, @last, 'Sam', 'MD', @desc, 'N')",
                "@id", id, "@last", lastName, "@desc", "Dr " + lastName);
            db.Execute("INSERT INTO provider_practice_mstr (provider_id, practice_id, enterprise_id, attending_ind, delete_ind) VALUES (@id, @practice, @enterprise, 'Y', 'N')",
                "@id", id, "@practice", Practice, "@enterprise", Enterprise);
            ListCache.Refresh();
            return id;
        }

        public static Guid Person(TestDatabase db, string lastName)
        {
            Guid id = Guid.NewGuid();
            // Only a person row is added, with first name 'Pat'; no enterprise, practice or
            // patient row goes with it.
            db.Execute("INSERT INTO person (person_id, last_name, first_name, date_of_birth, sex) VALUES (@id, @last, 'Pat', '19700101', 'F')", "@id", id, "@last", lastName);
            return id;
        }

        public static Guid Location(TestDatabase db)
        {
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO location_mstr (location_id, location_name) VALUES (@id, 'Main Street')", "@id", id);
            return id;
        }

        /// <summary>A visit in the practice-management history (pat_apt_hist).</summary>
        public static Guid Visit(TestDatabase db, Guid provider, Guid person, Guid location, DateTime at, DateTime? cancelled = null, string deleted = "N")
        {
            // Status is always 'Arrived'; cancelled stays null and deleted stays 'N' unless the
            // caller passes other values.
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO pat_apt_hist (pat_apt_hist_id, enterprise_id, practice_id, person_id, provider_id, location_id, appointment_date, date_cancelled, status, delete_ind) " +
                       "VALUES (@id, @enterprise, @practice, @person, @provider, @location, @at, @cancelled, 'Arrived', @deleted)",
                "@id", id, "@enterprise", Enterprise, "@practice", Practice, "@person", person, "@provider", provider, "@location", location,
                "@at", at, "@cancelled", cancelled, "@deleted", deleted);
            return id;
        }

        /// <summary>A scheduling resource; a provider's own when provider is given.</summary>
        public static Guid Resource(TestDatabase db, string description, Guid? provider = null)
        {
            // phys_id holds the given provider id, or null when no provider is passed.
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO resources (resource_id, practice_id, description, phys_id, delete_ind) VALUES (@id, @practice, @desc, @provider, 'N')",
                "@id", id, "@practice", Practice, "@desc", description, "@provider", provider);
            return id;
        }

        public static Guid Event(TestDatabase db, string name)
        {
            Guid id = Guid.NewGuid();
            // The returned event_id is what Booking takes as evnt.
            db.Execute("INSERT INTO events (event_id, practice_id, event, delete_ind) VALUES (@id, @practice, @name, 'N')", "@id", id, "@practice", Practice, "@name", name);
            return id;
        }

        /// <summary>A booking in the scheduler on one resource; day 'yyyyMMdd', begin 'HHmm'.</summary>
        public static Guid Booking(TestDatabase db, Guid resource, Guid evnt, Guid person, Guid location, string day, string begin,
            string subject, string cancelled = "N", string type = null)
        {
            // The end time equals the begin time with duration 15; appt_type stays null unless
            // given, and cancelled defaults to 'N'.
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO appointments (appt_id, practice_id, appt_date, begintime, endtime, duration, event_id, person_id, location_id, description, workflow_status, appt_type, cancel_ind, delete_ind) " +
                       "VALUES (@id, @practice, @day, @begin, @begin, 15, @event, @person, @location, @subject, 'Booked', @type, @cancelled, 'N')",
                "@id", id, "@practice", Practice, "@day", day, "@begin", begin, "@event", evnt, "@person", person, "@location", location,
                "@subject", subject, "@type", type, "@cancelled", cancelled);
            // A booking is two rows sharing appt_id: the appointment, and this member row that
            // places it on the resource for the same day and practice.
            db.Execute("INSERT INTO appointment_members (appt_id, appt_date, practice_id, resource_id, delete_ind) VALUES (@id, @day, @practice, @resource, 'N')",
                "@id", id, "@day", day, "@practice", Practice, "@resource", resource);
            return id;
        }
    }
}
