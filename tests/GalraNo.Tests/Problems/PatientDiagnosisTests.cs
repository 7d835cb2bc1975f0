/*
 * Tests that a diagnosis added to a patient's encounter brings back drug-condition warnings, a
 * summary and audit rows, and that the diagnosis master search stays within one library. Each test
 * opens a fresh TestDatabase and a TestHost that serves the four managers, then seeds rows. It
 * then gets a client bound either to a signed-in session or to an opened chart. The tests check
 * each call's return value, and read audit rows straight from the database. All tests share the
 * "Database" collection, so xUnit runs them one after another, never in parallel.
 */
using System;
using System.Linq;
using GalraNo.Contract.DiagnosisMaster;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.DiagnosisMaster;
using GalraNo.Manager.Mobile.PatientDiagnosis;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Problems
{
    /// <summary>A patient's diagnoses (086 over 081 and 106) and the diagnosis master (033) over WCF.</summary>
    [Collection("Database")]
    public class PatientDiagnosisTests
    {
        /// <summary>
        /// These are the manager types that every test's host serves. Sign-in and chart opening
        /// must work before the diagnosis and master clients can be used.
        /// </summary>
        private static readonly Type[] Managers = { typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(PatientDiagnosisManager), typeof(DiagnosisMasterManager) };

        /// <summary>
        /// Builds an add request in which the one code fills both IcdCodeId and DiagnosisCodeId. It
        /// is marked as not risk-adjusting and as chronic. The chronic flag "Y" is what the summary
        /// test later reads back as Chronic True.
        /// </summary>
        private static PatientDiagnosisAddRequest Request(Guid encounter, string icd, string description, string userDescription)
        {
            return new PatientDiagnosisAddRequest
            {
                PatientDiagnosis = new PatientDiagnosisMobile
                {
                    EncounterId = encounter, IcdCodeId = icd, DiagnosisCodeId = icd, Description = description, UserDescription = userDescription,
                    RiskAdjustCodeIndicator = "N", DateDiagnosed = new DateTime(2024, 3, 12), ChronicInd = "Y"
                }
            };
        }

        /// <summary>
        /// Ann adds asthma to Lee's open encounter: no medication conflicts with it, the summary lists
        /// it as unresolved and chronic and confirms the addition once.
        /// </summary>
        [Fact]
        public void DiagnosisIsAddedAndSummarized()
        {
            // The using blocks unwind innermost first, so the host is disposed before the database
            // it reads.
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                ProblemRows.User(db);
                // The person id is the return value and the encounter id comes back through the
                // out parameter.
                Guid encounter, person = ProblemRows.Patient(db, out encounter);
                ProblemRows.Code(db, "J45.909", "Unspecified asthma, uncomplicated", "Asthma");
                // The client is bound to the session returned by opening the patient's chart, so
                // Add and GetSummary act on that patient without naming it.
                var diagnoses = host.Client<IPatientDiagnosisManager>(ProblemRows.OpenChart(host, person));

                // Add returns the drug interaction problems it found; an empty result means
                // nothing the patient takes conflicts with the code.
                Assert.Empty(diagnoses.Add(Request(encounter, "J45.909", "Unspecified asthma, uncomplicated", "Asthma")));

                PatientDiagnosisSummary summary = diagnoses.GetSummary();
                PatientDiagnosisListing listed = summary.UnresolvedDiagnosis.Single();
                // The fields are joined into one string so that description, code and chronic flag
                // are checked in a single assertion. The listing shows the user description, not
                // the long description.
                Assert.Equal("Asthma J45.909 True", listed.Description + " " + listed.IcdCodeId + " " + listed.Chronic);
                Assert.Empty(summary.ResolvedDiagnosis);
                // The only confirmation message is an Add for the new diagnosis, and its ItemId
                // equals the listing's UniqueId.
                Assert.Equal("Add Asthma " + listed.UniqueId, string.Join(";", summary.ConfirmationMessages.Select(m => m.ConfirmationAction + " " + m.ItemDescription + " " + m.ItemId)));
                // A second summary has no confirmation messages, so each confirmation is reported
                // by one GetSummary call and then no longer returned.
                Assert.Empty(diagnoses.GetSummary().ConfirmationMessages);
            }
        }

        /// <summary>
        /// A diagnosis that Lee's current warfarin is contraindicated in comes back as a drug-condition
        /// warning; the override is audited under one audit id, and so is a cancelled diagnosis.
        /// </summary>
        [Fact]
        public void ContraindicatedDiagnosisIsWarnedAndAudited()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                ProblemRows.User(db);
                Guid encounter, person = ProblemRows.Patient(db, out encounter);
                ProblemRows.Code(db, "K92.2", "Gastrointestinal hemorrhage, unspecified", "GI bleed");
                // These rows chain the code to related id 300, 300 to entry 40, 40 to gcn_seqno
                // 2500, and 2500 to a drug row and a medication the patient takes. That chain is
                // what makes the added diagnosis conflict.
                db.Execute("INSERT INTO rfmlisr1 (search_icd_cd, icd_cd_type, related_dxid, fml_clin_code, fml_nav_code) VALUES ('K92.2', '02', 300, '03', 1)");
                db.Execute("INSERT INTO rfmldx0 (dxid, dxid_desc56) VALUES (300, 'gastrointestinal hemorrhage')");
                db.Execute("INSERT INTO rddcmma1 (ddxcn, dxid, ddxcn_sl) VALUES (40, 300, 1)");
                db.Execute("INSERT INTO rddcmg0 (ddxcn, gcn_seqno) VALUES (40, 2500)");
                db.Execute("INSERT INTO fdb_medication (ndc_id, gcn_seqno, generic_indicator, generic_name, brand_name) VALUES ('00056017270', 2500, 'N', 'warfarin', 'Coumadin')");
                db.Execute("INSERT INTO patient_medication (uniq_id, enterprise_id, practice_id, person_id, ndc_id, gcn_seqno, medication_name, date_stopped) VALUES (@id, @e, @p, @person, '00056017270', 2500, 'Coumadin 5 mg', '')",
                    "@id", Guid.NewGuid(), "@e", ProblemRows.Enterprise, "@p", ProblemRows.Practice, "@person", person);
                var diagnoses = host.Client<IPatientDiagnosisManager>(ProblemRows.OpenChart(host, person));

                // Single() both takes the warning and asserts that exactly one was returned.
                DrugInteractionProblem warning = diagnoses.Add(Request(encounter, "K92.2", "Gastrointestinal hemorrhage, unspecified", "GI bleed")).Single();
                Assert.Equal(new object[] { WarningType.DrugCondition, "Coumadin Rx", 1 }, new object[] { warning.WarningType, warning.CauseText, warning.SeverityLevel });
                Assert.Contains("Gastrointestinal hemorrhage, unspecified exists.", warning.WarningDetail);

                // The override text is set on the client's copy of the warning before it is sent
                // back to be audited.
                warning.OverrideText = "Monitored weekly";
                DURAuditInformation audit = diagnoses.CreateDURAudit(new[] { warning });
                Guid cancelled = diagnoses.CreateDURDiagnosisCancelAudit("K92.2", "Entered in error");
                using (var client = db.Client())
                {
                    // Reads one audit's event data and override text, joined by a space with the
                    // SQL || operator.
                    Func<Guid, string> events = id => client.ExecuteSmartValue("SELECT event_data || ' ' || override_text FROM dur_audit WHERE audit_id = @id", new GalraNo.Data.SmartParam("@id", id)).GetString();
                    // AuditMask holds the integer value of the warning type, and only the
                    // drug-condition type is audited here.
                    Assert.Equal((int)WarningType.DrugCondition, audit.AuditMask);
                    // The event data holds the drug's brand name from the seeded row, followed
                    // here by the override text.
                    Assert.Equal("Coumadin Monitored weekly", events(audit.AuditId));
                    // The cancel audit is only checked to start with the cancelled code, so any
                    // reason text it holds is not pinned down.
                    Assert.StartsWith("K92.2", events(cancelled));
                }
            }
        }

        /// <summary>
        /// The diagnosis master search looks in the practice's library only, codes and descriptions
        /// that start with the phrase first, or only those when asked; an unknown phrase finds nothing.
        /// </summary>
        [Fact]
        public void DiagnosisMasterSearchesThePracticeLibrary()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                ProblemRows.User(db);
                ProblemRows.Code(db, "J45.909", "Unspecified asthma, uncomplicated", "Asthma");
                ProblemRows.Code(db, "J45.20", "Mild intermittent asthma, uncomplicated", "Mild intermittent asthma");
                // The same code is added to another, random library. Because it must not show up
                // in the results, the search is proven to stay within the practice's library.
                db.Execute("INSERT INTO diagnosis_code_mstr (diagnosis_code_id, diagnosis_code_lib_id, icd9cm_code_id, description) VALUES ('J45.909', @other, 'J45.909', 'Asthma (other library)')", "@other", Guid.NewGuid());
                // The master client needs only a signed-in session, not an opened chart.
                var master = host.Client<IDiagnosisMasterManager>(host.SignIn("ann", "enc-pw", ProblemRows.Enterprise, ProblemRows.Practice));

                var found = master.Search("asthma", false).ToList();
                // Both codes match "asthma". "Asthma" starts with the phrase and ranks 1, while
                // "Mild intermittent asthma" only contains it and ranks 2.
                Assert.Equal("Asthma J45.909 1 20151001;Mild intermittent asthma J45.20 2 20151001", string.Join(";", found.Select(d => d.UserDescription + " " + d.IcdCodeId + " " + d.Rank + " " + d.EffectiveDate.ToString("yyyyMMdd"))));
                // With the starts-with flag set to true, only the rank 1 entry remains.
                Assert.Equal(new[] { "Asthma" }, master.Search("asthma", true).Select(d => d.UserDescription));
                // No seeded code or description contains "fracture", so the result is an empty
                // sequence.
                Assert.Empty(master.Search("fracture", false));
            }
        }
    }
}
