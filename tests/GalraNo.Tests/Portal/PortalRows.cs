/*
 * Seeds the portal renewal data for the portal tests: an enabled portal practice, a prescription
 * category and one routing rule to a given principal. It also adds persons, chart medications, and
 * renewal requests with one pending item per medication. Each add returns its new Guid id as a
 * string so tests can compare ids. Request writes the portal practice and category ids that Portal
 * inserts.
 */
using System;
using GalraNo.Tests.Data;

namespace GalraNo.Tests.Portal
{
    /// <summary>
    /// Rows the portal tests insert: practice 0001 (enterprise 00001) enrolled in the portal, whose
    /// renewal category "Medication renewal" a rule named "Refills" routes to a principal.
    /// </summary>
    internal static class PortalRows
    {
        /// <summary>
        /// The enterprise and practice match PatientRows. The portal ids are fixed strings, so the
        /// rules and requests can refer to them without lookups.
        /// </summary>
        public const string Enterprise = "00001", Practice = "0001", PortalPractice = "portal-0001", Renewals = "category-renewals";

        /// <summary>
        /// By default the rule routes to user 7. The routing test passes "TaskGroup" and "1" to
        /// route to a group instead.
        /// </summary>
        public static void Portal(TestDatabase db, string principalType = "User", string principalId = "7")
        {
            db.Execute("INSERT INTO portal_practice (portal_practice_id, enterprise_id, practice_id, enabled_ind) VALUES (@portal, @enterprise, @practice, 'Y')",
                "@portal", PortalPractice, "@enterprise", Enterprise, "@practice", Practice);
            db.Execute("INSERT INTO portal_category (category_id, portal_practice_id, category_type, category_name) VALUES (@category, @portal, 'Prescription', 'Medication renewal')",
                "@category", Renewals, "@portal", PortalPractice);
            // A single rule with the fixed id 'rule-1', so Portal can run only once per database.
            db.Execute("INSERT INTO portal_routing_rule (rule_id, portal_practice_id, category_id, rule_name, principal_type, principal_id) VALUES ('rule-1', @portal, @category, 'Refills', @type, @id)",
                "@portal", PortalPractice, "@category", Renewals, "@type", principalType, "@id", principalId);
        }

        public static string Person(TestDatabase db, string lastName)
        {
            string id = Guid.NewGuid().ToString();
            // Unlike PatientRows.Person, no enterprise is written. The first name, birth date,
            // address and phone are the same for every person.
            db.Execute("INSERT INTO person (person_id, last_name, first_name, date_of_birth, address_line_1, city, state, zip, home_phone) VALUES (@id, @last, 'Pat', '19800214', '1 Elm St', 'Dover', 'DE', '19901', '3025550100')",
                "@id", id, "@last", lastName);
            return id;
        }

        /// <summary>A chart medication of the person, prescribed by a provider named Avery.</summary>
        public static string Medication(TestDatabase db, string person, string name)
        {
            string id = Guid.NewGuid().ToString(), provider = Guid.NewGuid().ToString();
            // Each medication gets its own new provider row.
            db.Execute("INSERT INTO provider_mstr (provider_id, first_name, last_name, delete_ind) VALUES (@id, 'Sam', 'Avery', 'N')", "@id", provider);
            // Rows are tied to the practice constant and marked not deleted. Sig, start date and
            // refills are fixed values.
            db.Execute("INSERT INTO patient_medication (uniq_id, person_id, practice_id, provider_id, medication_name, sig_desc, start_date, date_stopped, rx_refills, delete_ind)"
                + " VALUES (@id, @person, @practice, @provider, @name, 'Take 1 tablet daily', '20240105', '', '2', 'N')",
                "@id", id, "@person", person, "@practice", Practice, "@provider", provider, "@name", name);
            return id;
        }

        /// <summary>An unread, unanswered request of the person, on the portal, to renew the medications.</summary>
        public static string Request(TestDatabase db, string person, DateTime requested, params string[] medications)
        {
            string id = Guid.NewGuid().ToString();
            // request_date comes from the caller, so tests can set the order of requests. The
            // reason text is stored exactly as written, entity included.
            db.Execute("INSERT INTO portal_renewal_request (request_id, portal_practice_id, person_id, category_id, request_reason, request_date, delete_ind)"
                + " VALUES (@id, @portal, @person, @category, 'Running low &amp; travelling', @requested, 'N')",
                "@id", id, "@portal", PortalPractice, "@person", person, "@category", Renewals, "@requested", requested);
            foreach (string medication in medications)
            {
                // One pending item per medication id. A request given no medications has no items.
                db.Execute("INSERT INTO portal_renewal_item (item_id, request_id, medication_id, item_status, delete_ind) VALUES (@item, @id, @medication, 'Pending', 'N')",
                    "@item", Guid.NewGuid().ToString(), "@id", id, "@medication", medication);
            }
            return id;
        }
    }
}
