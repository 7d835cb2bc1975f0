/*
 * Tests the clinical chart manager over WCF through a TestHost. The first test seeds one patient
 * with allergies, diagnoses, a lab order, a problem, a medication and an alert, each with rows
 * that must and must not count, then checks the counts LoadChart returns. The second signs in two
 * users and checks the active_modules rows that EditMode and ReadOnlyMode leave. Rows.Insert
 * writes each patient row under the chart's enterprise and practice, tying it to the patient
 * ChartRows.Patient created.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.ClinicalChartData;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Chart
{
    /// <summary>Opening a patient's chart (055) over WCF, and its edit-mode record between users (081's active modules).</summary>
    [Collection("Database")]
    public class ChartTests
    {
        [Fact]
        public void SummaryCountsWhatTheChartHolds()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager)))
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                // The second encounter is locked, so it is listed among all encounters but not
                // among the active ones.
                Guid open = Rows.Encounter(db, person, "2024-03-01 09:00:00"), closed = Rows.Encounter(db, person, "2024-02-01 09:00:00", true);
                // Counted: the unresolved allergy of a chart encounter; not: no-known-allergies (type 6) nor a resolved one.
                db.Execute("INSERT INTO allergy_mstr (allergy_id, allergy_type_id, description) VALUES ('A2', 2, 'Penicillin'), ('A6', 6, 'No known allergies')");
                // Each tuple is encounter, allergy type and resolved date. The allergy id is built
                // as "A" plus the type so it matches the allergy_mstr rows above.
                foreach (var allergy in new[] { Tuple.Create(open, 2, ""), Tuple.Create(open, 6, ""), Tuple.Create(closed, 2, "20240215") })
                {
                    Rows.Insert(db, "patient_allergy", person, "uniq_id, enc_id, allergy_id, allergy_type_id, date_resolved",
                        Guid.NewGuid(), allergy.Item1, "A" + allergy.Item2, allergy.Item2, allergy.Item3);
                }
                // Unresolved diagnoses count once per code.
                db.Execute("INSERT INTO icd9cm_code_mstr (icd9cm_code_id, description) VALUES ('J45.909', 'Asthma'), ('I10', 'Hypertension')");
                // Worked case: J45.909 unresolved twice and I10 resolved gives an unresolved
                // diagnosis count of 1.
                foreach (var diagnosis in new[] { Tuple.Create("J45.909", ""), Tuple.Create("J45.909", ""), Tuple.Create("I10", "20240210") })
                {
                    Rows.Insert(db, "patient_diagnosis", person, "uniq_id, enc_id, icd9cm_code_id, date_resolved", Guid.NewGuid(), open, diagnosis.Item1, diagnosis.Item2);
                }
                // One lab order on the open encounter, not deleted, which the test expects to give
                // an order count of 1.
                Rows.Insert(db, "lab_nor", person, "order_num, enc_id, ufo_num, order_type, delete_ind, signoff_comments_ind, documents_ind, created_by, modified_by, create_timestamp",
                    Guid.NewGuid(), open, "LAB-1", "L", "N", "N", "N", 7, 7, "2024-03-01 09:10:00");
                // Adds the concept code that the problem row below refers to in concept_id.
                db.Execute("INSERT INTO extract_snomed_concept (conceptcode) VALUES ('195967001')");
                Rows.Insert(db, "patient_problems", person, "uniq_id, concept_id, description, delete_ind, created_by, modified_by", Guid.NewGuid(), "195967001", "Asthma", "N", 7, 7);
                // A medication started on 20240301 with no stop date given, expected to count as
                // active.
                Rows.Insert(db, "patient_medication", person, "uniq_id, enc_id, medication_name, start_date", Guid.NewGuid(), open, "Albuterol", "20240301");
                Guid alertType = Guid.NewGuid();
                db.Execute("INSERT INTO ehr_alerttypes_mstr (alerttype_id, alerttype_description, order_nbr) VALUES (@t, 'Clinical', 1)", "@t", alertType);
                // An undeleted alert with disruptive_ind 'Y', of the Clinical alert type created
                // just above.
                db.Execute("INSERT INTO patient_alerts_ehr (alert_id, practice_id, person_id, source_type, user_description, delete_ind, disruptive_ind) VALUES (@id, @p, @person, @t, 'Fall risk', 'N', 'Y')",
                    "@id", Guid.NewGuid(), "@p", ChartRows.Practice, "@person", person, "@t", alertType);
                var chart = host.Client<IClinicalChartManager>(Rows.SignIn(db, host));

                var summary = chart.LoadChart(person);
                Assert.Equal("Lee", summary.Demographics.LastName);
                // Only the unlocked encounter is active. All encounters come back newer first:
                // March before February.
                Assert.Equal(new[] { open }, summary.ActiveEncounters.Select(e => e.EncounterId));
                Assert.Equal(new[] { open, closed }, summary.AllEncounters.Select(e => e.EncounterId));
                // The six counts are compared as one array, so a failure shows which position
                // differs.
                Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, new[] { summary.UnresolvedAllergiesCount, summary.UnresolvedDiagnosisCount, summary.ProblemsCount,
                    summary.ActiveMedicationsCount, summary.OrdersCount, summary.AlertsCount });
                Assert.True(summary.HasAcknowledgeAlerts && summary.ViewAllergiesAllowed && summary.ViewMedicationsAllowed);
                // GetSummary takes no person, yet returns the one just loaded: the session keeps
                // the chart opened by LoadChart.
                Assert.Equal(person, chart.GetSummary().PersonId);
            }
        }

        /// <summary>
        /// Each user who opens the chart for editing (over WCF) leaves a row naming the user, the session and the
        /// product, and is told true; closing it to read-only mode leaves the rows (no person, no row, told false).
        /// </summary>
        [Fact]
        public void EditModeRecordsEachUserAndReadOnlyModeKeepsTheRecord()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager)))
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                string annSession = Rows.SignIn(db, host);
                TestHost.AddUser(db, 8, "bob", "pw", ChartRows.Practice);
                // A second user, 8 "bob", in the same practice with a separate session, so each
                // user leaves their own row.
                string bobSession = host.SignIn("bob", "pw", ChartRows.Enterprise, ChartRows.Practice);
                IClinicalChartManager ann = host.Client<IClinicalChartManager>(annSession), bob = host.Client<IClinicalChartManager>(bobSession);
                // Formats each active_modules row of the person as user:session:module and joins
                // them with spaces. The inner ORDER BY user_id puts ann (7) before bob (8).
                Func<string> rows = () => db.Client().ExecuteSmartValue(
                    "SELECT GROUP_CONCAT(user_id || ':' || workstation_id || ':' || module_id, ' ') FROM (SELECT * FROM active_modules WHERE person_id = @p ORDER BY user_id)",
                    new GalraNo.Data.SmartParam("@p", person)).GetString();

                Assert.True(ann.EditMode(person));
                Assert.True(bob.EditMode(person));
                // Guid.Empty is refused with false and adds no row; the expected string below
                // still holds exactly two entries.
                Assert.False(ann.EditMode(Guid.Empty));
                string both = "7:" + annSession + ":Mobile 8:" + bobSession + ":Mobile";
                Assert.Equal(both, rows());
                // ReadOnlyMode returns false, and both users' rows are still present afterwards.
                Assert.False(ann.ReadOnlyMode(person));
                Assert.Equal(both, rows());
            }
        }
    }
}
