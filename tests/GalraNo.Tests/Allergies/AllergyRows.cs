/*
 * Seeds the rows the allergy tests share and signs in through the hosted security manager. Master
 * inserts allergy types, the allergy master and the drug tables that tie a combination drug and a
 * medication to their ingredients and allergy groups. User inserts the user, its rights, the
 * enterprise, the provider and the location. The tests call Master and User, then Patient,
 * optionally Augmentin, then SignIn, and OpenChart last because it reads the session SignIn
 * created.
 */
using System;
using System.Linq;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.UserSecurity;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server.SessionManagement;

namespace GalraNo.Tests.Allergies
{
    /// <summary>
    /// Rows the allergy tests insert: user 7 ("ann", allergy rights) of practice 0001 (enterprise
    /// 00001) signed in as provider Avery at the Main St clinic; patient Lee with one clinical
    /// encounter; the allergy master: ingredients penicillin G (hic 100) and amoxicillin (hic 200)
    /// of allergy group 10, the combination drug "Augmentin" (concept 900: amoxicillin and
    /// clavulanate), and the non-drug allergies peanuts and pollen (deleted).
    /// </summary>
    internal static class AllergyRows
    {
        public const string Enterprise = "00001", Practice = "0001";
        /// <summary>
        /// Random ids fixed for the test run: User inserts them as provider and location rows,
        /// SignIn passes them to Login, and AllergiesTests.Request stamps Location on each allergy.
        /// </summary>
        public static readonly Guid Provider = Guid.NewGuid(), Location = Guid.NewGuid();

        public static void Master(TestDatabase db)
        {
            // Types 1, 2 and 5 are drug ingredient, drug product and other; every master row below
            // refers to one of these ids.
            db.Execute("INSERT INTO allergy_type_mstr (allergy_type_id, description, legacy_type_id, legacy_description) VALUES (1, 'Drug ingredient', 1, 'Drug'), (2, 'Drug product', 2, 'Drug product'), (5, 'Other', 5, 'Other')");
            db.Execute("INSERT INTO drug_allergy_mstr (drug_allergy_id, allergy_type_id, description) VALUES (100, 1, 'Penicillin G'), (200, 1, 'Amoxicillin'), (900, 2, 'Augmentin')");
            // Pollen (P2) is the only master row with delete_ind 'Y', which the search test
            // expects to be left out.
            db.Execute("INSERT INTO allergy_mstr (allergy_id, allergy_type_id, description, delete_ind) VALUES ('100', 1, 'Penicillin G', 'N'), ('200', 1, 'Amoxicillin', 'N'), ('300', 1, 'Clavulanate', 'N'), " +
                "('P1', 5, 'Peanuts', 'N'), ('P2', 5, 'Pollen', 'Y')");
            // Combination path: concept 900 points to ingredient list 500, which lists ingredients
            // 200 and 300, named amoxicillin and clavulanate; these become its base ingredients.
            db.Execute("INSERT INTO medication_ingredient_xref (concept_id, allergy_type_id, hic_list_seqno) VALUES (900, 1, 500)");
            db.Execute("INSERT INTO ingredient_list_xref (list_seqno, ingredient_code_seqno) VALUES (500, 200), (500, 300)");
            db.Execute("INSERT INTO ingredient_code_mstr (seqno, description, ingredient_code_root) VALUES (200, 'Amoxicillin', 200), (300, 'Clavulanate', 300)");
            db.Execute("INSERT INTO hictbl (hic_seqn, hic_root, hic_desc) VALUES (100, 100, 'Penicillin G'), (200, 200, 'Amoxicillin'), (300, 300, 'Clavulanate')");
            // HICL 500 maps to the same two ingredients; the medication Augmentin inserts carries
            // hicl_seqno 500, which links it to amoxicillin.
            db.Execute("INSERT INTO hiclseqnohic (hicl_seqno, hic_seqn) VALUES (500, 200), (500, 300)");
            // Penicillin G (100) and amoxicillin (200) share allergy group 10, so a penicillin G
            // allergy reaches the amoxicillin in that medication; clavulanate (300) is alone in
            // group 30.
            db.Execute("INSERT INTO dammstr (hic_seqn, dam_agcsp, dam_agccs) VALUES (100, 10, 20), (200, 10, 21), (300, 30, 31)");
            db.Execute("INSERT INTO damagcdesc (dam_agcsp, dam_agcspd) VALUES (10, 'Penicillins'), (30, 'Beta-lactamase inhibitors')");
            db.Execute("INSERT INTO damacsdesc (dam_agccs, dam_agccsd) VALUES (20, 'Penicillin G class'), (21, 'Aminopenicillins'), (31, 'Clavulanates')");
            // Refreshed only after every master row is in, so lists loaded from then on include
            // them.
            ListCache.Refresh();
        }

        /// <summary>User 7 with every right on allergies (position 7) and mobile use (13), a provider and a location.</summary>
        public static void User(TestDatabase db)
        {
            TestHost.AddUser(db, 7, "ann", "pw", Practice);
            // Twenty '0' rights, with zero-based positions 7 and 13 set to 'V', giving
            // 0000000V00000V000000, stored as group 7's row at seq_no 0.
            char[] rights = Enumerable.Repeat('0', 20).ToArray();
            rights[7] = rights[13] = 'V';
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, @info)", "@info", new string(rights));
            db.Execute("INSERT INTO enterprise (enterprise_id, enterprise_name, delete_ind) VALUES (@enterprise, 'Clinics', 'N')", "@enterprise", Enterprise);
            db.Execute("INSERT INTO enterprise_pref (enterprise_id, item_name, item_value) VALUES (@enterprise, 'AllowScreenAlerts', 'Y')", "@enterprise", Enterprise);
            db.Execute("INSERT INTO provider_mstr (provider_id, first_name, last_name, description, delete_ind) VALUES (@id, 'Sam', 'Avery', 'Avery, Sam', 'N')", "@id", Provider);
            db.Execute("INSERT INTO location_mstr (location_id, location_name, delete_ind) VALUES (@id, 'Main St clinic', 'N')", "@id", Location);
            ListCache.Refresh();
            PreferenceCache.Refresh(true);
        }

        public static string SignIn(TestHost host)
        {
            // The session id is a new Guid chosen here; Login binds it to ann at the given
            // location and provider, and the returned string keys every later client and
            // OpenChart.
            string session = Guid.NewGuid().ToString();
            if (!host.Client<IUserSecurityManager>(session).Login("ann", "pw", Enterprise, Practice, Location, Provider, "America/New_York"))
            {
                throw new InvalidOperationException("The sign-in of ann was refused.");
            }
            return session;
        }

        /// <summary>Person Lee, a patient of the practice, with a clinical encounter; returns (person, encounter).</summary>
        public static Tuple<Guid, Guid> Patient(TestDatabase db)
        {
            Guid person = Guid.NewGuid(), encounter = Guid.NewGuid();
            db.Execute("INSERT INTO person (person_id, enterprise_id, last_name, first_name, date_of_birth, sex, enterprise_chart_ind) VALUES (@id, @enterprise, 'Lee', 'Pat', '19800214', 'F', 'N')",
                "@id", person, "@enterprise", Enterprise);
            db.Execute("INSERT INTO patient (person_id, enterprise_id, practice_id, med_rec_nbr) VALUES (@id, @enterprise, @practice, 'MRN-1')",
                "@id", person, "@enterprise", Enterprise, "@practice", Practice);
            // The encounter is clinical, not billable and unlocked, rendered by the seeded
            // provider at the seeded location.
            db.Execute("INSERT INTO patient_encounter (enterprise_id, practice_id, person_id, enc_id, enc_timestamp, rendering_provider_id, location_id, clinical_ind, billable_ind, lock_ind) " +
                "VALUES (@enterprise, @practice, @person, @enc, '2024-03-12 09:00:00', @provider, @location, 'Y', 'N', 'N')",
                "@enterprise", Enterprise, "@practice", Practice, "@person", person, "@enc", encounter, "@provider", Provider, "@location", Location);
            // Item1 is the person and Item2 the encounter, the order in which Request takes them.
            return Tuple.Create(person, encounter);
        }

        /// <summary>A current medication of the person: amoxicillin/clavulanate (HICL 500).</summary>
        public static void Augmentin(TestDatabase db, Guid person)
        {
            // hicl_seqno 500 ties this medication to the HICL 500 rows Master inserts, and the
            // patient_medication row below shares its ndc_id and gcn_seqno.
            db.Execute("INSERT INTO fdb_medication (ndc_id, gcn_seqno, hicl_seqno, generic_name, brand_name) VALUES ('00029608012', 2001, 500, 'amoxicillin/clavulanate', 'Augmentin')");
            db.Execute("INSERT INTO patient_medication (uniq_id, enterprise_id, practice_id, person_id, ndc_id, gcn_seqno, medication_name, start_date, date_stopped, selected_generic_ind, reprndc_ind) " +
                "VALUES (@id, @enterprise, @practice, @person, '00029608012', 2001, 'Augmentin 500 mg', '20240301', '', 'N', 'N')",
                "@id", Guid.NewGuid(), "@enterprise", Enterprise, "@practice", Practice, "@person", person);
        }

        /// <summary>Opens the person's chart in the session, as the clinical chart manager's LoadChart does.</summary>
        public static void OpenChart(string sessionId, Guid person)
        {
            // Fetches the session SignIn created, so SignIn must run first; the chart and the
            // person are stored in the session's clinical and mobile contexts.
            Session session = SessionManager.Get(sessionId);
            // The chart is loaded for user "7" in enterprise 00001 and practice 0001, the same
            // user and codes the sign-in uses.
            session.GetContext<ClinicalContext>().Chart = new ClinicalChartDataAccess().Load(person, Enterprise, Practice, "7");
            session.GetContext<MobileContext>().PersonId = person;
        }
    }
}
