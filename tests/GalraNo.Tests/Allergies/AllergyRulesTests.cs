using System;
using System.Linq;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Data;
using GalraNo.Manager.Mobile.PatientAllergy;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Allergies
{
    /// <summary>The rules a patient's allergies rest on: the drug review of a new allergy, its audit, duplicates and combination drugs.</summary>
    [Collection("Database")]
    public class AllergyRulesTests
    {
        private static IPatientAllergyManager Allergies(TestDatabase db, TestHost host, out Tuple<Guid, Guid> patient, bool takesAugmentin = false)
        {
            AllergyRows.Master(db);
            AllergyRows.User(db);
            patient = AllergyRows.Patient(db);
            if (takesAugmentin)
            {
                AllergyRows.Augmentin(db, patient.Item1);
            }
            string session = AllergyRows.SignIn(host);
            AllergyRows.OpenChart(session, patient.Item1);
            return host.Client<IPatientAllergyManager>(session);
        }

        /// <summary>
        /// A new allergy to penicillin G, of the allergy group of the amoxicillin in the Augmentin the
        /// patient takes, raises the class 2 allergy-to-drug warning the review computes.
        /// </summary>
        [Fact]
        public void AllergyToADrugThePatientTakesRaisesTheReviewWarning()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(PatientAllergyManager)))
            {
                var allergies = Allergies(db, host, out var patient, takesAugmentin: true);

                PatientAllergyAddResultMobile added = allergies.Add(AllergiesTests.Request(patient.Item1, patient.Item2, "100", 1, "Penicillin G"));

                Assert.True(added.SuccessFlag);
                DrugInteractionProblem problem = Assert.Single(added.DrugInteractionProblems);
                Assert.Equal(WarningType.DrugAllergy + " 2 Amoxicillin", problem.WarningType + " " + problem.SeverityLevel + " " + problem.Cause);
                Assert.Equal("Allergy to Drug Interaction - Amoxicillin", problem.Warning);
                Assert.Equal("A current medication of the patient interacts with the allergy Amoxicillin.", problem.Description);
            }
        }

        /// <summary>
        /// The user's override of the warning is audited with its reason under the audit id handed
        /// back; cancelling the allergy in the review is audited under the patient's id; the override
        /// reasons offered are the provider's in use, in order.
        /// </summary>
        [Fact]
        public void OverrideAndCancelOfTheReviewAreAudited()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(PatientAllergyManager)))
            {
                var allergies = Allergies(db, host, out var patient, takesAugmentin: true);
                db.Execute("INSERT INTO dur_audit_override_xref (provider_id, sort_order, comments, in_use_ind) VALUES (@p, 2, 'Monitored', 'Y'), (@p, 1, 'Tolerated before', 'Y'), (@p, 3, 'Old', 'N')",
                    "@p", AllergyRows.Provider);
                DrugInteractionProblem problem = allergies.Add(AllergiesTests.Request(patient.Item1, patient.Item2, "100", 1, "Penicillin G")).DrugInteractionProblems.Single();
                Assert.Equal(new[] { "Tolerated before", "Monitored" }, allergies.GetAuditOverrideList());

                problem.OverrideText = "Tolerated before";
                DURAuditInformation audit = allergies.CreateDURAudit(new[] { problem });
                Guid cancel = allergies.CreateDURAllergyCancelAudit("100", "Chose another drug");

                Assert.Equal((int)WarningType.DrugAllergy, audit.AuditMask);
                Assert.Equal(patient.Item1, cancel);
                using (var client = db.Client())
                using (var rows = new SmartDataTable("SELECT audit_id, event_type_id, event_data, override_text FROM dur_audit ORDER BY create_timestamp, event_type_id", client))
                {
                    Assert.Equal(2, rows.Count);
                    Assert.Equal(new[] { audit.AuditId.ToString(), (int)EventType.DrugAllergy + " Amoxicillin Tolerated before" },
                        new[] { rows[0]["audit_id"].GetString(), rows[0]["event_type_id"].GetString() + " " + rows[0]["event_data"].GetString() + " " + rows[0]["override_text"].GetString() });
                    Assert.Equal(new[] { cancel.ToString(), (int)EventType.DURCancelled + " 100 Chose another drug" },
                        new[] { rows[1]["audit_id"].GetString(), rows[1]["event_type_id"].GetString() + " " + rows[1]["event_data"].GetString() + " " + rows[1]["override_text"].GetString() });
                }
            }
        }

        /// <summary>
        /// A combination drug is charted as one allergy per base ingredient; one of them added again
        /// is refused as a duplicate.
        /// </summary>
        [Fact]
        public void CombinationDrugAddsItsIngredientsAndDuplicatesAreRefused()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(PatientAllergyManager)))
            {
                var allergies = Allergies(db, host, out var patient);

                Assert.True(allergies.Add(AllergiesTests.Request(patient.Item1, patient.Item2, "900", 2, "Augmentin")).SuccessFlag);
                Assert.Equal(new[] { "Amoxicillin", "Clavulanate" }, allergies.GetSummary().Allergies.Select(a => a.Description).OrderBy(d => d));

                PatientAllergyAddResultMobile again = allergies.Add(AllergiesTests.Request(patient.Item1, patient.Item2, "200", 1, "Amoxicillin"));
                Assert.Equal("False Duplicate Allergy - Amoxicillin", again.SuccessFlag + " " + again.ResponseMessage);
                Assert.Equal(2, allergies.GetSummary().Allergies.Count());
            }
        }
    }
}
