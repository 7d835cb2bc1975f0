/*
 * Seeds the rows the person lookup and patient tests share and reads rows back as text. User
 * writes the enterprise, practice, duplicate-check preferences and user 7 with a rights string.
 * SignIn adds a provider linked to user 7 and logs in through the host, so it needs User's rows
 * first. Person adds a person and one patient row per practice given. Rows turns a query's result
 * into "a|b" strings that can be compared as arrays.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;

namespace GalraNo.Tests.Patients
{
    /// <summary>Rows the person lookup and patient tests insert: enterprise 00001, practice 0001, site 001, user 7 (ann).</summary>
    internal static class PatientRows
    {
        /// <summary>
        /// The same enterprise and practice ids that the portal rows use, so both sets of tests
        /// seed the same practice.
        /// </summary>
        public const string Enterprise = "00001", Practice = "0001";

        /// <summary>
        /// The practice (duplicates checked by demographics and SSN, 999999999 left out) and user 7 at privacy
        /// level 1, with the given rights at the add-patient position 19 ('6' add and update, '0' none).
        /// </summary>
        public static void User(TestDatabase db, char patientRights = '6')
        {
            db.Execute("INSERT INTO enterprise (enterprise_id, enterprise_name) VALUES (@e, 'Ent')", "@e", Enterprise);
            db.Execute("INSERT INTO practice (practice_id, enterprise_id, practice_name) VALUES (@p, @e, 'Clinic')", "@p", Practice, "@e", Enterprise);
            db.Execute("INSERT INTO local_site (site_id) VALUES ('001')");
            // Duplicate checking by demographics and by SSN is switched on, with one SSN excluded.
            // That SSN is written with dashes here, while Person stores SSNs without them.
            db.Execute("INSERT INTO practice_pref (practice_id, item_name, item_value) VALUES (@p, 'DupeDemoEnabled', 'Y'), (@p, 'DupeSSNEnabled', 'Y'), (@p, 'ExcludeFromSSNCheck', '999-99-9999')", "@p", Practice);
            TestHost.AddUser(db, 7, "ann", "pw", Practice);
            db.Execute("UPDATE user_mstr SET privacy_level = 1 WHERE user_id = 7");
            // "0V" plus 17 zeros is 19 characters, so the rights character lands at zero-based
            // index 19. For example, the default '6' gives "0V00000000000000000006".
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, @info)", "@info", "0V" + new string('0', 17) + patientRights);
            // Both caches are refreshed only after every insert above, so the reload sees the
            // finished rows.
            ListCache.Refresh();
            PreferenceCache.Refresh(true);
        }

        /// <summary>A session of ann signed in with Dr Avery, a provider of the practice.</summary>
        public static string SignIn(TestDatabase db, TestHost host)
        {
            Guid provider = Guid.NewGuid();
            // The provider gets a new Guid on each call, so SignIn may run more than once in one
            // database without key clashes.
            db.Execute("INSERT INTO provider_mstr (provider_id, last_name, first_name, description, delete_ind) VALUES (@id, 'Avery', 'Sam', 'Avery MD, Sam', 'N')", "@id", provider);
            db.Execute("INSERT INTO provider_practice_mstr (provider_id, practice_id, enterprise_id, delete_ind) VALUES (@id, @p, @e, 'N')", "@id", provider, "@p", Practice, "@e", Enterprise);
            db.Execute("INSERT INTO user_provider_xref (user_id, provider_id, practice_id, enterprise_id) VALUES (7, @id, @p, @e)", "@id", provider, "@p", Practice, "@e", Enterprise);
            // The list cache is refreshed again, after the provider rows are added.
            ListCache.Refresh();
            // Each call uses a fresh session key. The login and every later client built on this
            // key share that session.
            string session = Guid.NewGuid().ToString();
            // A refused login throws here, so a test fails at setup rather than at a later, less
            // clear assertion.
            if (!host.Client<IUserSecurityManager>(session).Login("ann", "pw", Enterprise, Practice, Guid.Empty, provider, "America/New_York"))
            {
                throw new InvalidOperationException("The sign-in of ann was refused.");
            }
            return session;
        }

        /// <summary>A person of the enterprise born 1980-02-15, a patient of each practice given at that privacy level.</summary>
        public static Guid Person(TestDatabase db, string lastName, string firstName, int privacyLevel = 0, string enterprise = Enterprise, params string[] practices)
        {
            // Every person gets the same birth date, sex and SSN; the duplicate-check tests rely
            // on this.
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO person (person_id, enterprise_id, last_name, first_name, date_of_birth, sex, ssn, enterprise_chart_ind) VALUES (@id, @e, @last, @first, '19800215', 'F', '123456789', 'N')",
                "@id", id, "@e", enterprise, "@last", lastName, "@first", firstName);
            // With no practices given, only the person row is written, which gives a person who is
            // not yet a patient.
            foreach (string practice in practices)
            {
                db.Execute("INSERT INTO patient (person_id, enterprise_id, practice_id, med_rec_nbr, privacy_level) VALUES (@id, @e, @p, '100', @level)",
                    "@id", id, "@e", enterprise, "@p", practice, "@level", privacyLevel);
            }
            return id;
        }

        /// <summary>The rows' text of a query, as "a|b" per row.</summary>
        public static string[] Rows(TestDatabase db, string sql, params object[] namesAndValues)
        {
            // Parameters come in name and value pairs. Length / 2 drops a trailing unpaired item:
            // ("@id", id) gives one parameter, and three items also give one.
            using (var client = db.Client())
            using (var table = new GalraNo.Data.SmartDataTable(sql, client, Enumerable.Range(0, namesAndValues.Length / 2)
                .Select(i => new GalraNo.Data.SmartParam((string)namesAndValues[2 * i], namesAndValues[2 * i + 1])).ToArray()))
            {
                // Each row becomes its columns' text in query order, joined by '|'.
                return table.Select(r => string.Join("|", table.DataTable.Columns.Cast<System.Data.DataColumn>().Select(c => r[c.ColumnName].GetString()))).ToArray();
            }
        }
    }
}
