/*
 * Builds the shared rows the medication tests rely on and signs the user in the way the mobile app
 * does. The user setup inserts permissions, preferences, the provider, the location and the
 * amoxicillin drug rows. It then refreshes ListCache and PreferenceCache so later reads see those
 * rows. The search rows update the drug row inserted there, and the chart opener signs in the user
 * created there, so the user setup must run before both. Patients, encounters and prescriptions
 * all take the shared Enterprise, Practice, Provider and Location values, which keeps every row
 * joined to the same practice, clinic and doctor.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;

namespace GalraNo.Tests.Medications
{
    /// <summary>
    /// Rows the medication tests insert: user 7 ("ann") of practice 0001 (enterprise 00001) with
    /// every right on medications (position 9), adding encounters and faxing (operations 891, 36),
    /// signed in as provider Avery at the Main St clinic; patient Lee with one open encounter; the
    /// drug amoxicillin 500 mg capsule (medid 1234, GCN 2001, ingredient list 500).
    /// </summary>
    internal static class MedicationRows
    {
        /// <summary>
        /// Amoxicillin is the NDC shared by the drug rows, the prescriptions and the app-side
        /// medication, so they join on ndc_id.
        /// </summary>
        public const string Enterprise = "00001", Practice = "0001", Amoxicillin = "00093310901";
        /// <summary>
        /// These GUIDs are created once per process and reused by every test, and the rows each
        /// test inserts take these same values.
        /// </summary>
        public static readonly Guid Provider = Guid.NewGuid(), Location = Guid.NewGuid();

        public static void User(TestDatabase db)
        {
            TestHost.AddUser(db, 7, "ann", "pw", Practice);
            // Two permission strings of '0' characters, 20 and 900 long, so that indices 13 and
            // 891 fall inside them; only the positions set below differ.
            char[] rights = new string('0', 20).ToCharArray(), operations = new string('0', 900).ToCharArray();
            rights[9] = rights[13] = 'V';
            operations[891] = operations[36] = 'V';
            // Rows by seq_no: 0 holds the rights string, 1 is empty and 2 holds the operations
            // string, all under group 7, the same number as the user.
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, @r), (7, 1, ''), (7, 2, @o)", "@r", new string(rights), "@o", new string(operations));
            db.Execute("INSERT INTO enterprise_pref (enterprise_id, item_name, item_value) VALUES (@e, 'AllowScreenAlerts', 'Y')", "@e", Enterprise);
            db.Execute("INSERT INTO practice_pref (practice_id, item_name, item_value) VALUES (@p, 'SimpleSigListPref', 'N')", "@p", Practice);
            db.Execute("INSERT INTO local_site (site_id) VALUES ('001')");
            db.Execute("INSERT INTO practice_defaults (practice_id, item_name, item_value) VALUES (@p, 'AutoChart', 'Y')", "@p", Practice);
            db.Execute("INSERT INTO practice_location_xref (practice_id, location_id) VALUES (@p, @l)", "@p", Practice, "@l", Location);
            db.Execute("INSERT INTO provider_mstr (provider_id, first_name, last_name, description, delete_ind) VALUES (@id, 'Sam', 'Avery', 'Avery, Sam', 'N')", "@id", Provider);
            db.Execute("INSERT INTO provider_practice_mstr (provider_id, practice_id, enterprise_id, delete_ind) VALUES (@id, @p, @e, 'N')", "@id", Provider, "@p", Practice, "@e", Enterprise);
            db.Execute("INSERT INTO enterprise (enterprise_id, enterprise_name, delete_ind) VALUES (@e, 'Clinics', 'N')", "@e", Enterprise);
            db.Execute("INSERT INTO version (product_id, version, delete_ind, create_timestamp) VALUES ('PKG', '5.8.0.0', 'N', '2020-01-01 00:00:00')");
            db.Execute("INSERT INTO location_mstr (location_id, location_name, delete_ind) VALUES (@id, 'Main St clinic', 'N')", "@id", Location);
            // The drug row keyed by the Amoxicillin NDC, with medid 1234 and GCN 2001; the
            // fdb_med_single row after it repeats the drug with DEA class '0'.
            db.Execute("INSERT INTO fdb_medication (ndc_id, medid, gcn_seqno, hicl_seqno, brand_name, generic_name, dose, dose_form_desc, route_desc, available_ind) " +
                "VALUES (@ndc, 1234, 2001, 500, 'Amoxil', 'amoxicillin', '500MG', 'capsule', 'oral', 'Y')", "@ndc", Amoxicillin);
            db.Execute("INSERT INTO fdb_med_single (ndc_id, medid, gcn_seqno, brand_name, generic_name, dea_id) VALUES (@ndc, 1234, 2001, 'Amoxil', 'amoxicillin', '0')", "@ndc", Amoxicillin);
            // Both caches are refreshed after all the inserts so later lookups of lists and
            // preferences see these rows.
            ListCache.Refresh();
            PreferenceCache.Refresh(true);
        }

        /// <summary>Patient Lee of the practice, with an open clinical encounter (returned in encounter).</summary>
        public static Guid Patient(TestDatabase db, out Guid encounter)
        {
            Guid person = Guid.NewGuid();
            encounter = Guid.NewGuid();
            // The person is not an enterprise chart; the patient row that follows ties the person
            // to the practice.
            db.Execute("INSERT INTO person (person_id, enterprise_id, last_name, first_name, date_of_birth, sex, enterprise_chart_ind) VALUES (@id, @e, 'Lee', 'Ada', '19800215', 'F', 'N')",
                "@id", person, "@e", Enterprise);
            db.Execute("INSERT INTO patient (person_id, enterprise_id, practice_id, med_rec_nbr) VALUES (@id, @e, @p, 'MRN-1')", "@id", person, "@e", Enterprise, "@p", Practice);
            // The encounter is clinical, not billable and unlocked, and carries the provider and
            // location that OpenChart signs in with.
            db.Execute("INSERT INTO patient_encounter (enterprise_id, practice_id, person_id, enc_id, enc_nbr, enc_timestamp, rendering_provider_id, location_id, clinical_ind, billable_ind, lock_ind, created_by, create_timestamp, modified_by, modify_timestamp)"
                + " VALUES (@e, @p, @id, @enc, 1, '2024-03-12 09:00:00', @provider, @location, 'Y', 'N', 'N', 7, '2024-03-12 09:00:00', 7, '2024-03-12 09:00:00')",
                "@e", Enterprise, "@p", Practice, "@id", person, "@enc", encounter, "@provider", Provider, "@location", Location);
            return person;
        }

        /// <summary>A prescription of amoxicillin for the person in the encounter, from the start date to the stop date (none when null).</summary>
        public static Guid Prescription(TestDatabase db, Guid person, Guid encounter, string start, string stop)
        {
            Guid id = Guid.NewGuid();
            // renew_parent_id is the prescription's own id, and the create and modify times take
            // the start date. A null stop is written as an empty string, not NULL.
            db.Execute("INSERT INTO patient_medication (uniq_id, renew_parent_id, enterprise_id, practice_id, person_id, enc_id, provider_id, location_id, ndc_id, medid, gcn_seqno, medication_name, " +
                "start_date, date_stopped, sig_desc, rx_quanity, rx_refills, org_refills, generic_ok_ind, selected_generic_ind, reprndc_ind, prescribed_else_ind, created_by, create_timestamp, modified_by, modify_timestamp) " +
                "VALUES (@id, @id, @e, @p, @person, @enc, @provider, @location, @ndc, 1234, 2001, 'Amoxil 500 mg capsule', @start, @stop, 'Take 1 capsule 3 times a day', '30', '0', '0', 'Y', 'N', 'N', 'N', 7, @start, 7, @start)",
                "@id", id, "@e", Enterprise, "@p", Practice, "@person", person, "@enc", encounter, "@provider", Provider, "@location", Location, "@ndc", Amoxicillin, "@start", start, "@stop", stop ?? "");
            return id;
        }

        /// <summary>
        /// Amoxicillin in the name search (500 mg, medid 1234, and 250 mg, medid 1235, oral
        /// capsules), its default direction 77 ("take 1 capsule by oral route every 8 hours for 10
        /// days", the practice using these full directions) and the units of quantities (capsules, the capsule form's unit) and of own directions.
        /// </summary>
        public static void Search(TestDatabase db)
        {
            // Sets the dose form of the drug row User inserted to CAP, so it joins the dose-form
            // xref below; without User this update changes no row.
            db.Execute("UPDATE fdb_medication SET dose_form_id = 'CAP' WHERE ndc_id = @ndc", "@ndc", Amoxicillin);
            // Both strengths share med_name_id 10, so one name matches two entries. The 250 mg
            // strength has its own GCN, 2002, but the same ingredient list, 500, in gcnseqnotbl.
            db.Execute("INSERT INTO fdb_med_name_search_mstr (med_name_id, med_name, medid, medid_desc, med_strength, med_strength_uom, med_strength_numeric, gcn_seqno, generic_medid, med_route_id, med_dosage_form_id, med_dosage_form_desc) " +
                "VALUES (10, 'amoxicillin', 1234, 'amoxicillin 500 mg capsule', '500', 'mg', 500, 2001, 0, 1, 5, 'capsule'), (10, 'amoxicillin', 1235, 'amoxicillin 250 mg capsule', '250', 'mg', 250, 2002, 0, 1, 5, 'capsule')");
            db.Execute("INSERT INTO fdb_med_single (ndc_id, medid, gcn_seqno, brand_name, generic_name, dea_id, route_desc) VALUES ('00093310801', 1235, 2002, 'Amoxil', 'amoxicillin', '0', 'oral')");
            db.Execute("INSERT INTO fdb_med_route_mstr (med_route_id, med_route_desc) VALUES (1, 'oral')");
            db.Execute("INSERT INTO gcnseqnotbl (gcn_seqno, hicl_seqno, hic3) VALUES (2001, 500, 'W1A'), (2002, 500, 'W1A')");
            db.Execute("INSERT INTO fdb_med_dosage_order_def (poeostrid, admin_direction, route_description_code, route, dosage_form_amount_low, dosage_form_amount_high, dosage_form_amount_unit_low, " +
                "dosage_low, dosage_unit_low, frequency_low, interval_low, interval_unit_low, duration_low, duration_unit_low, text_code) VALUES (77, 'take', 2, 'oral', '1', '0', 'capsule', 500, 'mg', 0, 8, 'hour', 10, 'day', 0)");
            // The default direction is linked to GCN 2001 only, so the 250 mg strength has none.
            db.Execute("INSERT INTO fdb_med_dosage_default_xref (gcn_seqno, poeosetid) VALUES (2001, 77)");
            db.Execute("INSERT INTO practice_misc (practice_id, use_simple_sig_ind) VALUES (@p, 'N')", "@p", Practice);
            // Capsule and Tablet qualifiers are both available, but only dose form CAP is mapped,
            // to qualifier 1.
            db.Execute("INSERT INTO fdb_ncpdp_potency_mstr (quantity_qualifier_id, quantity_qualifier_code, quantity_qualifier_desc, available_ind) VALUES (1, 'C48480', 'Capsule', 'Y'), (2, 'C48542', 'Tablet', 'Y')");
            db.Execute("INSERT INTO fdb_dose_form_qq_xref (dose_form_id, quantity_qualifier_id) VALUES ('CAP', 1)");
            db.Execute("INSERT INTO fdb_ncpdp_qq_mstr (quantity_qualifier_code, quantity_qualifier_desc, available_ind) VALUES ('C48480', 'capsule', 'Y')");
        }

        /// <summary>Amoxicillin as the app sends it for the patient, started today for ten days.</summary>
        public static PatientMedicationMobile Amoxil(Guid person, Guid encounter)
        {
            // StopDate is today plus 9 days, which with today gives ten days. The ids tie this
            // medication to the rows User and Patient insert.
            return new PatientMedicationMobile
            {
                UniqueId = Guid.NewGuid(), PersonId = person, EncounterId = encounter, EnterpriseId = Enterprise, PracticeId = Practice, ProviderId = Provider, LocationId = Location,
                NDC_ID = Amoxicillin, MedIdFromPatientMedication = 1234, GCN_SeqNo = 2001, HICLSeqNo = 500, MedicationName = "Amoxil 500 mg capsule", BrandName = "Amoxil", GenericName = "amoxicillin",
                StartDate = DateTime.Today, StopDate = DateTime.Today.AddDays(9), SigDescription = "Take 1 capsule 3 times a day", RXQuantity = "30", RXRefills = "1"
            };
        }

        /// <summary>Signs ann in at the clinic as Avery and opens the patient's chart, as the app does.</summary>
        public static string OpenChart(TestHost host, Guid person)
        {
            // A fresh session id; both clients below use it, so LoadChart runs in the session that
            // Login fills.
            string session = Guid.NewGuid().ToString();
            // A refused sign-in throws here, so a test fails at sign-in rather than later at the
            // chart.
            if (!host.Client<GalraNo.Contract.Mobile.UserSecurity.IUserSecurityManager>(session).Login("ann", "pw", Enterprise, Practice, Location, Provider, "America/New_York"))
            {
                throw new InvalidOperationException("The sign-in of ann was refused.");
            }
            // Leaves the person's chart open in this session for the calls the test makes next.
            host.Client<IClinicalChartManager>(session).LoadChart(person);
            return session;
        }
    }
}
