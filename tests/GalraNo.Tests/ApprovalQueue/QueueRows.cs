/*
 * Builds the rows that the queue and dashboard tests need, all under one fixed enterprise and
 * practice. These are a user with a rights string, providers with the queue switched on, patients,
 * documents awaiting sign-off, and lab orders with results. User and Provider refresh ListCache
 * after writing, and Provider also refreshes PreferenceCache, so later calls see the new rows.
 * SignIn opens a session as user 7 for a given provider, and each insert helper returns the new
 * row's Guid for tests to match against listings.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;

namespace GalraNo.Tests.ApprovalQueue
{
    /// <summary>Rows the approval queue tests insert: practice 0001 of enterprise 00001, user 7 ("ann").</summary>
    internal static class QueueRows
    {
        /// <summary>
        /// These values match the '00001' and '0001' literals written directly into the SQL of the
        /// tests.
        /// </summary>
        public const string Enterprise = "00001", Practice = "0001";

        /// <summary>Mobile use (13), every mobile queue action (20-36), image and lab views (4, 5), unassigned documents (663).</summary>
        public static readonly int[] AllRights = new[] { 4, 5, 13, 663 }.Concat(Enumerable.Range(20, 17)).ToArray();

        /// <summary>User 7 with all rights ('V') at the given positions of the position string.</summary>
        public static void User(TestDatabase db, params int[] positions)
        {
            TestHost.AddUser(db, 7, "ann", "enc-pw", Practice);
            // 700 characters of '0'. A position of 700 or more throws IndexOutOfRangeException,
            // and a repeated position just sets the same 'V' again.
            char[] rights = Enumerable.Repeat('0', 700).ToArray();
            foreach (int position in positions)
            {
                rights[position] = 'V';
            }
            // The group_id is 7, the same number as the user id, and the whole rights string goes
            // into the single row with seq_no 0.
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, @info)", "@info", new string(rights));
            // Refreshed so the next sign-in reads these rights.
            ListCache.Refresh();
        }

        /// <summary>A provider of the practice whose queue is on; linked to user 7 when linked.</summary>
        public static Guid Provider(TestDatabase db, string lastName, bool linked = true)
        {
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO provider_mstr (provider_id, last_name, first_name, degree, delete_ind) VALUES (@id, @last, 'Sam', 'MD', 'N')", "@id", id, "@last", lastName);
            // The practice link sets both the attending flag and the queue flag to 'Y'.
            db.Execute("INSERT INTO provider_practice_mstr (provider_id, practice_id, enterprise_id, attending_ind, enable_paq_ind, delete_ind) VALUES (@id, @practice, @enterprise, 'Y', 'Y', 'N')",
                "@id", id, "@practice", Practice, "@enterprise", Enterprise);
            if (linked)
            {
                db.Execute("INSERT INTO user_provider_xref (user_id, provider_id, practice_id, enterprise_id) VALUES (7, @id, @practice, @enterprise)",
                    "@id", id, "@practice", Practice, "@enterprise", Enterprise);
            }
            // The table is cleared first, so calling Provider more than once still leaves exactly
            // one pair of queue switches.
            db.Execute("DELETE FROM system_information");
            db.Execute("INSERT INTO system_information (item_name, item_value) VALUES ('AllowProviderApprovalQueue', 'Y'), ('ProviderApprovalQueue', 'Y')");
            ListCache.Refresh();
            // Both caches are refreshed so later calls see the new provider and switches.
            PreferenceCache.Refresh(true);
            return id;
        }

        /// <summary>A session of user 7 signed in as the provider.</summary>
        public static string SignIn(TestHost host, Guid provider)
        {
            string session = Guid.NewGuid().ToString();
            // A refused login throws, which stops the test before any queue call.
            if (!host.Client<IUserSecurityManager>(session).Login("ann", "enc-pw", Enterprise, Practice, Guid.Empty, provider, "America/New_York"))
            {
                throw new InvalidOperationException("The sign-in of ann was refused.");
            }
            return session;
        }

        public static Guid Person(TestDatabase db, string lastName)
        {
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO person (person_id, last_name, first_name) VALUES (@id, @last, 'Pat')", "@id", id, "@last", lastName);
            return id;
        }

        /// <summary>A document waiting on the provider's sign-off ('P'), or in another sign-off status.</summary>
        public static Guid Document(TestDatabase db, Guid provider, Guid person, string name, DateTime modified, string status = "P")
        {
            Guid id = Guid.NewGuid();
            // Each document gets a new encounter id and a file named after the document with .rtf.
            // Its create and modify stamps both take the given time.
            db.Execute("INSERT INTO patient_documents (enterprise_id, practice_id, person_id, enc_id, document_id, document_desc, document_file, file_format, signoff_status, paq_provider_id, app_created_by, created_by, modified_by, create_timestamp, modify_timestamp) " +
                       "VALUES (@enterprise, @practice, @person, @enc, @id, @name, @file, 'rtf', @status, @provider, 'TEMPLATES', 7, 7, @modified, @modified)",
                "@enterprise", Enterprise, "@practice", Practice, "@person", person, "@enc", Guid.NewGuid(), "@id", id, "@name", name,
                "@file", name + ".rtf", "@status", status, "@provider", provider, "@modified", modified);
            return id;
        }

        /// <summary>A lab order of the provider with a result per abnormal flag given ("" for a normal one); labs go to the queue.</summary>
        public static Guid Lab(TestDatabase db, Guid provider, Guid person, string test, DateTime modified, params string[] flags)
        {
            Guid id = Guid.NewGuid(), panel = Guid.NewGuid();
            db.Execute("INSERT INTO lab_nor (order_num, enterprise_id, practice_id, person_id, enc_id, test_desc, ordering_provider, ngn_status, delete_ind, create_timestamp, modify_timestamp) " +
                       "VALUES (@id, @enterprise, @practice, @person, @enc, @test, @provider, 'Complete', 'N', @modified, @modified)",
                "@id", id, "@enterprise", Enterprise, "@practice", Practice, "@person", person, "@enc", Guid.NewGuid(), "@test", test, "@provider", provider, "@modified", modified);
            // One result panel ties the order to its results.
            db.Execute("INSERT INTO lab_results_obr_p (unique_obr_num, ngn_order_num, delete_ind) VALUES (@panel, @id, 'N')", "@panel", panel, "@id", id);
            foreach (string flag in flags)
            {
                // One result row per flag; with no flags, the order has no results at all.
                db.Execute("INSERT INTO lab_results_obx (unique_obr_num, abnorm_flags, delete_ind) VALUES (@panel, @flag, 'N')", "@panel", panel, "@flag", flag);
            }
            // Execute returns the number of rows changed. When no 'P' row exists for the practice,
            // the update changes nothing and both map rows are inserted. Once a 'P' row exists,
            // later labs rewrite it with the same value and insert nothing.
            if (db.Execute("UPDATE signoff_map SET item_name = 'O' WHERE practice_id = @practice AND item_type = 'P'", "@practice", Practice) == 0)
            {
                db.Execute("INSERT INTO signoff_map (practice_id, item_type, item_name) VALUES (@practice, 'L', 'Labs'), (@practice, 'P', 'O')", "@practice", Practice);
            }
            return id;
        }
    }
}
