using System;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;

namespace GalraNo.Tests.Procedures
{
    /// <summary>
    /// Rows the procedure and charge tests insert: practice 0001 of enterprise 00001 whose procedure,
    /// diagnosis and service item libraries are <see cref="Library"/>; user 7 ("ann") working as
    /// provider Dr Cole at Main clinic (place of service 11, no facility); patient Lee with an open
    /// encounter there.
    /// </summary>
    internal static class ProcedureRows
    {
        public const string Enterprise = "00001", Practice = "0001";

        public static readonly Guid Library = new Guid("8d0c6a52-3e55-4f0e-a3b1-6c2f5b7d9e10"),
            Provider = new Guid("1f6a0c7e-2b4d-4c59-9e8a-7d3b5c1e0f22"), Location = new Guid("a4c2e6f8-1b3d-4e5f-8a7b-9c0d1e2f3a44");

        /// <summary>
        /// The practice, its provider and location, and user 7 with every right at the procedure and
        /// clinical document positions (10, 12) and the right to add encounters (operation 891).
        /// </summary>
        public static void User(TestDatabase db)
        {
            TestHost.AddUser(db, 7, "ann", "proc-pw", Practice);
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, '0000000000V0V'), (7, 1, ''), (7, 2, @o)", "@o", new string('0', 891) + "V");
            foreach (string key in new[] { "DEFAULT_PROCEDURE_LIB_ID", "DEFAULT_ICD_LIB_ID", "ProcCodeSvcItemLibId", "DefaultServiceLibId" })
            {
                db.Execute("INSERT INTO practice_pref (practice_id, item_name, item_value) VALUES (@p, @k, @lib)", "@p", Practice, "@k", key, "@lib", Library.ToString());
            }
            db.Execute("INSERT INTO provider_mstr (provider_id, description, delete_ind) VALUES (@id, 'Dr Cole', 'N')", "@id", Provider);
            db.Execute("INSERT INTO location_mstr (location_id, location_name, delete_ind, place_of_service) VALUES (@id, 'Main clinic', 'N', '11')", "@id", Location);
            db.Execute("INSERT INTO code_tables (code_type, code, description, delete_ind, attribute_1) VALUES ('place_serv', '11', 'Office', 'N', 'N'), ('place_serv', '22', 'Outpatient hospital', 'N', 'Y')");
            ListCache.Refresh();
            PreferenceCache.Refresh(true);
        }

        /// <summary>Patient Lee of the practice, with an open, not yet billable encounter at Main clinic (returned in encounter).</summary>
        public static Guid Patient(TestDatabase db, out Guid encounter)
        {
            Guid person = Guid.NewGuid();
            encounter = Guid.NewGuid();
            db.Execute("INSERT INTO person (person_id, enterprise_id, last_name, first_name, date_of_birth, sex, enterprise_chart_ind) VALUES (@id, @e, 'Lee', 'Ada', '19800215', 'F', 'N')",
                "@id", person, "@e", Enterprise);
            db.Execute("INSERT INTO patient (person_id, enterprise_id, practice_id, med_rec_nbr) VALUES (@id, @e, @p, 'MRN-1')", "@id", person, "@e", Enterprise, "@p", Practice);
            db.Execute("INSERT INTO patient_encounter (enterprise_id, practice_id, person_id, enc_id, enc_nbr, enc_timestamp, enc_timestamp_tz, rendering_provider_id, location_id, clinical_ind, billable_ind, lock_ind, billable_timestamp,"
                + " created_by, create_timestamp, modified_by, modify_timestamp) VALUES (@e, @p, @id, @enc, 1, '2024-03-12 09:00:00', 0, @prov, @loc, 'Y', 'N', 'N', '2024-03-12 09:00:00', 7, '2024-03-12 09:00:00', 7, '2024-03-12 09:00:00')",
                "@e", Enterprise, "@p", Practice, "@id", person, "@enc", encounter, "@prov", Provider, "@loc", Location);
            return person;
        }

        /// <summary>A service item of the library effective from 2024 through 2030, priced for an office and for a facility.</summary>
        public static void Item(TestDatabase db, string id, string description, decimal price, decimal facilityPrice, string exceptionDetail = null)
        {
            db.Execute("INSERT INTO service_item_mstr (service_item_lib_id, service_item_id, description, cpt4_code_id, current_price, current_price_facility, def_quantity, sim_exception_detail_id, eff_date, exp_date, delete_ind)"
                + " VALUES (@lib, @id, @d, @id, @price, @fac, 1, @x, '20240101', '20301231', 'N')", "@lib", Library, "@id", id, "@d", description, "@price", price, "@fac", facilityPrice, "@x", exceptionDetail);
        }

        /// <summary>Signs ann in as Dr Cole at Main clinic and opens the patient's chart, as the app does before these managers.</summary>
        public static string OpenChart(TestHost host, Guid person)
        {
            string session = Guid.NewGuid().ToString();
            host.Client<IUserSecurityManager>(session).Login("ann", "proc-pw", Enterprise, Practice, Location, Provider, "America/New_York");
            host.Client<IClinicalChartManager>(session).LoadChart(person);
            return session;
        }
    }
}
