using System;
using GalraNo.iFX.Cache;
using GalraNo.Tests.ClinicalChartData;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;

namespace GalraNo.Tests.Chart
{
    /// <summary>Rows the chart tests insert (enterprise 00001, practice 0001, user 7 "ann").</summary>
    internal static class Rows
    {
        /// <summary>
        /// User 7 "ann" whose group may do everything at permission positions 0-13 (vital signs, the chart's
        /// views) and, when allowed, operation 891 (add an encounter); returns a signed-in session.
        /// </summary>
        public static string SignIn(TestDatabase db, TestHost host, bool mayAddEncounter = true)
        {
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, 'VVVVVVVVVVVVVV'), (7, 1, ''), (7, 2, @operations)",
                "@operations", new string('0', 891) + (mayAddEncounter ? "1" : "0"));
            TestHost.AddUser(db, 7, "ann", "pw", ChartRows.Practice);
            return host.SignIn("ann", "pw", ChartRows.Enterprise, ChartRows.Practice);
        }

        /// <summary>Vital signs are kept in vital_signs_ (the universal preference TemplateTable names it).</summary>
        public static void VitalSignsTemplate(TestDatabase db)
        {
            db.Execute("INSERT INTO preferences (preference_id, preference_name) VALUES (1, 'TemplateTable')");
            db.Execute("INSERT INTO preference_list (preference_id, user_id, preference_value) VALUES (1, -1, 'vital_signs_')");
            PreferenceCache.Refresh(true);
        }

        /// <summary>A clinical encounter of the person in practice 0001.</summary>
        public static Guid Encounter(TestDatabase db, Guid person, string timestamp, bool locked = false, Guid location = default(Guid))
        {
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO patient_encounter (enc_id, enterprise_id, practice_id, person_id, enc_nbr, enc_timestamp, enc_timestamp_tz, clinical_ind, billable_ind, optical_ind, lock_ind, location_id) " +
                "VALUES (@id, @e, @p, @person, 1, @at, 0, 'Y', 'N', 'N', @lock, @location)",
                "@id", id, "@e", ChartRows.Enterprise, "@p", ChartRows.Practice, "@person", person, "@at", timestamp, "@lock", locked ? "Y" : "N", "@location", location);
            return id;
        }

        /// <summary>Inserts a row of the person in practice 0001 (enterprise_id, practice_id, person_id and the given columns).</summary>
        public static void Insert(TestDatabase db, string table, Guid person, string columns, params object[] values)
        {
            var names = new object[values.Length * 2 + 6];
            string markers = "";
            for (int i = 0; i < values.Length; i++)
            {
                names[2 * i] = "@v" + i;
                names[2 * i + 1] = values[i];
                markers += ", @v" + i;
            }
            Array.Copy(new object[] { "@e", ChartRows.Enterprise, "@p", ChartRows.Practice, "@person", person }, 0, names, values.Length * 2, 6);
            db.Execute("INSERT INTO " + table + " (enterprise_id, practice_id, person_id, " + columns + ") VALUES (@e, @p, @person" + markers + ")", names);
        }
    }
}
