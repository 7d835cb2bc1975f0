using System;
using System.Linq;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;

namespace GalraNo.Tests.Problems
{
    /// <summary>
    /// Rows the problem and diagnosis tests insert: practice 0001 of enterprise 00001 with diagnosis
    /// library <see cref="Library"/>, user 7 ("ann"), patient Lee with one open encounter.
    /// </summary>
    internal static class ProblemRows
    {
        public const string Enterprise = "00001", Practice = "0001";

        public static readonly Guid Library = new Guid("5b2b7c3e-0c41-4d8e-9d7a-1f3f2a6c9e01");

        /// <summary>
        /// User 7 with every diagnosis right (position 8 of the first permission string) and the
        /// right to add encounters (operation 891); the practice uses <see cref="Library"/>.
        /// </summary>
        public static void User(TestDatabase db)
        {
            TestHost.AddUser(db, 7, "ann", "enc-pw", Practice);
            char[] rights = new string('0', 20).ToCharArray(), operations = new string('0', 900).ToCharArray();
            rights[8] = 'V';
            operations[891] = 'V';
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, @e), (7, 1, ''), (7, 2, @o)", "@e", new string(rights), "@o", new string(operations));
            db.Execute("INSERT INTO practice_pref (practice_id, item_name, item_value) VALUES (@p, 'DiagnosisLibrary', @lib), (@p, 'DefaultDiagnosisCodeLibraryId', @lib), (@p, 'E_PatientDiagnosisRiskAdjustmentFactor', 'N')",
                "@p", Practice, "@lib", Library.ToString());
            ListCache.Refresh();
            PreferenceCache.Refresh(true);
        }

        /// <summary>Patient Lee of the practice, with an open clinical encounter (returned in encounter).</summary>
        public static Guid Patient(TestDatabase db, out Guid encounter)
        {
            Guid person = Guid.NewGuid();
            encounter = Guid.NewGuid();
            db.Execute("INSERT INTO person (person_id, enterprise_id, last_name, first_name, date_of_birth, sex, enterprise_chart_ind) VALUES (@id, @e, 'Lee', 'Ada', '19800215', 'F', 'N')",
                "@id", person, "@e", Enterprise);
            db.Execute("INSERT INTO patient (person_id, enterprise_id, practice_id, med_rec_nbr) VALUES (@id, @e, @p, 'MRN-1')", "@id", person, "@e", Enterprise, "@p", Practice);
            db.Execute("INSERT INTO patient_encounter (enterprise_id, practice_id, person_id, enc_id, enc_nbr, enc_timestamp, clinical_ind, billable_ind, created_by, create_timestamp, modified_by, modify_timestamp)"
                + " VALUES (@e, @p, @id, @enc, 1, '2024-03-12 09:00:00', 'Y', 'N', 7, '2024-03-12 09:00:00', 7, '2024-03-12 09:00:00')",
                "@e", Enterprise, "@p", Practice, "@id", person, "@enc", encounter);
            return person;
        }

        /// <summary>An ICD code, in the library under the given description.</summary>
        public static void Code(TestDatabase db, string icd, string description, string libraryDescription)
        {
            db.Execute("INSERT INTO icd9cm_code_mstr (icd9cm_code_id, description, risk_adjust_code_ind, eff_date, icd9cm_code_type) VALUES (@icd, @d, 'N', '2015-10-01 00:00:00', 'D')", "@icd", icd, "@d", description);
            db.Execute("INSERT INTO diagnosis_code_mstr (diagnosis_code_id, diagnosis_code_lib_id, icd9cm_code_id, description) VALUES (@icd, @lib, @icd, @d)", "@icd", icd, "@lib", Library, "@d", libraryDescription);
        }

        /// <summary>A SNOMED CT concept of the problem-list extract.</summary>
        public static void Concept(TestDatabase db, string conceptId, string term, string fullySpecifiedName)
        {
            db.Execute("INSERT INTO snomed_concept (concept_id, description, fully_specified_name) VALUES (@c, @t, @f)", "@c", conceptId, "@t", term, "@f", fullySpecifiedName);
            db.Execute("INSERT INTO extract_snomed_concept (conceptcode) VALUES (@c)", "@c", conceptId);
        }

        /// <summary>Signs ann in and opens the patient's chart, as the app does before these managers.</summary>
        public static string OpenChart(TestHost host, Guid person)
        {
            string session = host.SignIn("ann", "enc-pw", Enterprise, Practice);
            host.Client<IClinicalChartManager>(session).LoadChart(person);
            return session;
        }
    }
}
