/*
 * Exercises the drug utilization review for a 40-year-old patient being prescribed amoxicillin,
 * with each test on a fresh TestDatabase. Each test first inserts its drug reference rows,
 * preferences and patient rows with TestDatabase.Execute, and only then builds the engine through
 * Engine. Engine refreshes the list and preference caches and binds the engine to an in-process
 * session whose clinical context holds a chart made by Chart and Med. Some tests run the whole
 * review and others call one check at a time. A test that inserts a user_pref row and calls
 * GetDURPreferences again sees the new level on the next check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Contract.EHR;
using GalraNo.Engine.DrugUtilizationReview;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Engines
{
    /// <summary>
    /// The drug utilization review a prescription goes through (DrugUtilizationReviewEngine over its
    /// data access), on the stand-in database: amoxicillin (HICL 500, GCN 2001) for a patient allergic
    /// to penicillin G, an ingredient of the same allergy group.
    /// </summary>
    [Collection("Database")]
    public class DrugUtilizationReviewTests
    {
        /// <summary>
        /// One person id is shared by the chart, the criteria and the patient_allergy and
        /// patient_medication rows, so the checks can link them; a fresh database in each test
        /// keeps one test's rows out of another.
        /// </summary>
        private static readonly Guid Patient = Guid.NewGuid();

        /// <summary>
        /// Each test calls this after its setup inserts, so the refreshed caches come from that
        /// test's database. The header's enterprise 00001, practice 0001 and user 5 match the keys
        /// of the enterprise_pref and user_pref rows the tests insert. The chart reaches the engine
        /// only through the context entry keyed by ClinicalContext's full type name.
        /// </summary>
        private static DrugUtilizationReviewEngine Engine(ClinicalChart chart)
        {
            ListCache.Refresh();
            PreferenceCache.Refresh(false);
            var header = new InProcSessionHeader
            {
                EnterpriseId = "00001", PracticeId = "0001", UserId = 5,
                Contexts = new Dictionary<string, object> { { typeof(ClinicalContext).FullName, new ClinicalContext(null) { Chart = chart } } }
            };
            return new DrugUtilizationReviewEngine { Session = new InProcSession(header), ServiceContainer = RootServiceContainer.Instance };
        }

        private static ClinicalChart Chart(params PatientMedication[] medications)
        {
            // Allergies and diagnoses are empty arrays, so any allergy the review reports comes
            // from patient_allergy rows in the database, not from the chart.
            return new ClinicalChart { PersonId = Patient, Medications = medications, Allergies = new PatientAllergy[0], Diagnosis = new PatientDiagnosis[0] };
        }

        /// <summary>A chart medication as the chart holds a new prescription: its own renewal chain.</summary>
        private static PatientMedication Med(int hicl, int gcn, string name, DateTime stopDate)
        {
            var id = Guid.NewGuid();
            // The NDC is "0009331" followed by the GCN, so GCN 2002 gives 00093312002. A
            // DateTime.MinValue stop date marks a medication as still current, while yesterday's
            // date marks it stopped, as the duplicate and UDM tests show.
            return new PatientMedication { UniqueId = id, RenewParentId = id, HICLSeqNo = hicl, GCN_SeqNo = gcn, NDC_ID = "0009331" + gcn, GenericName = name, IsGenericSelected = true, StopDate = stopDate };
        }

        private static DURCriteria Amoxicillin()
        {
            // HICL 500 and GCN 2001 are the keys the reference rows are inserted under. Every call
            // makes a new UniqueId, and RenewParentId stays unset unless a test assigns it.
            return new DURCriteria
            {
                PersonId = Patient, UniqueId = Guid.NewGuid(), NdcId = "00093310901", GcnSeqNo = 2001, HiclSeqNo = 500,
                BrandName = "Amoxil", GenericName = "amoxicillin", GenericIndicator = true, PatientAgeInDays = 14600, PatientAgeInYears = 40
            };
        }

        /// <summary>
        /// Amoxicillin (ingredient 200) and penicillin G (ingredient 100) share dam_agcsp 10 but
        /// differ in dam_agccs (20 against 21). The patient is allergic only to 100, so any match
        /// to amoxicillin must come through the shared group. The interaction test inserts its own
        /// AllowScreenAlerts row because it skips this helper.
        /// </summary>
        private static void AddDrugsAndAllergy(TestDatabase db)
        {
            db.Execute("INSERT INTO enterprise_pref (enterprise_id, item_name, item_value) VALUES ('00001', 'AllowScreenAlerts', 'Y')");
            db.Execute("INSERT INTO hiclseqnohic (hicl_seqno, hic_seqn) VALUES (500, 200)");
            db.Execute("INSERT INTO hictbl (hic_seqn, hic_root, hic_desc) VALUES (200, 200, 'Amoxicillin'), (100, 100, 'Penicillin G')");
            db.Execute("INSERT INTO dammstr (hic_seqn, dam_agcsp, dam_agccs) VALUES (200, 10, 20), (100, 10, 21)");
            db.Execute("INSERT INTO allergy_mstr (allergy_id, allergy_type_id, description) VALUES ('200', 1, 'Amoxicillin'), ('100', 1, 'Penicillin G')");
            // This row sets no intolerance_ind and no reaction, so the warning says "allergy" and
            // the description reads "Reaction: unspecified".
            db.Execute("INSERT INTO patient_allergy (uniq_id, enterprise_id, practice_id, person_id, allergy_id, allergy_type_id) VALUES (@id, '00001', '0001', @person, '100', 1)",
                "@id", Guid.NewGuid(), "@person", Patient);
        }

        /// <summary>
        /// A review reports the allergy-group match (class 2) and the chart's current medication of the
        /// same ingredient list as duplicate therapy; a stopped one and another drug are no duplicates.
        /// </summary>
        [Fact]
        public void ReviewFindsAllergyGroupMatchAndDuplicateTherapy()
        {
            using (var db = new TestDatabase())
            {
                AddDrugsAndAllergy(db);
                // The current entry's GCN 2002 differs from the prescribed 2001, so the duplicate
                // is found through the shared HICL 500, not through the GCN.
                var current = Med(500, 2002, "amoxicillin 250", DateTime.MinValue);
                var stopped = Med(500, 2001, "amoxicillin 500", DateTime.Today.AddDays(-1));
                var other = Med(600, 3001, "warfarin", DateTime.MinValue);

                // With no interaction, pediatric or UDM rows in the database, only the allergy and
                // duplicate problems come back, in that order.
                var problems = Engine(Chart(current, stopped, other)).PerformDrugUtilizationReview(Amoxicillin()).ToList();

                Assert.Equal(new[] { WarningType.DrugAllergy, WarningType.DrugDuplicate }, problems.Select(p => p.WarningType).ToArray());
                // Class 2 is reported because the allergy is to penicillin G, a different
                // ingredient in the same group; Cause carries its allergy id '100'.
                Assert.Equal(2, problems[0].SeverityLevel);
                Assert.Equal("100", problems[0].Cause);
                Assert.Equal("Patient has a recorded allergy to Penicillin G.", problems[0].Warning);
                Assert.Equal("Allergy: Penicillin G : Reaction: unspecified", problems[0].Description);
                Assert.Equal("amoxicillin 250", problems[1].CauseText);
                Assert.Equal("The patient already takes a medication with the same ingredients as amoxicillin.", problems[1].WarningDetail);
            }
        }

        /// <summary>An allergy to the drug's own ingredient is class 1; the user's level 1 keeps only class 1.</summary>
        [Fact]
        public void AllergyClassesAboveTheUsersLevelAreDropped()
        {
            using (var db = new TestDatabase())
            {
                AddDrugsAndAllergy(db);
                // This adds an intolerance to amoxicillin's own ingredient 200 beside the helper's
                // penicillin G allergy, so the check yields one class 1 and one class 2 problem.
                db.Execute("INSERT INTO patient_allergy (uniq_id, enterprise_id, practice_id, person_id, allergy_id, allergy_type_id, intolerance_ind) VALUES (@id, '00001', '0001', @person, '200', 1, 'Y')",
                    "@id", Guid.NewGuid(), "@person", Patient);
                var engine = Engine(Chart());
                // OrderBy is used because only the set of levels is asserted, not the order the
                // check returns them in.
                Assert.Equal(new[] { 1, 2 }, engine.PerformDrugToAllergyCheck(Amoxicillin(), engine.GetDURPreferences()).Select(p => p.SeverityLevel).OrderBy(l => l));

                // Level '1' for user 5 drops the class 2 penicillin problem, and the same engine
                // sees the row because GetDURPreferences is called again.
                db.Execute("INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value) VALUES ('00001', '0001', 5, 'MED_ALLERGY_INTERACTION_LEVEL', '1')");
                var problem = Assert.Single(engine.PerformDrugToAllergyCheck(Amoxicillin(), engine.GetDURPreferences()));
                Assert.Equal("Patient has a recorded intolerance to Amoxicillin.", problem.Warning);
            }
        }

        /// <summary>
        /// A renewal of the same prescription is no duplicate; a drug with no ingredient list can't be
        /// checked and gets the one "not enough information" problem.
        /// </summary>
        [Fact]
        public void DuplicateTherapySkipsRenewalsAndUncheckableDrugs()
        {
            using (var db = new TestDatabase())
            {
                var criteria = Amoxicillin();
                // The chart's medication uses this id as both its UniqueId and its RenewParentId,
                // which makes it the chain being renewed; it has the same HICL 500 and NDC, yet it
                // is not reported.
                criteria.RenewParentId = Guid.NewGuid();
                var renewed = new PatientMedication { UniqueId = criteria.RenewParentId, RenewParentId = criteria.RenewParentId, HICLSeqNo = 500, NDC_ID = "00093310901" };
                var engine = Engine(Chart(renewed));
                var prefs = engine.GetDURPreferences();
                Assert.Empty(engine.PerformDuplicateMedicationCheck(criteria, prefs));

                // With HICL 0, the check returns a single problem saying it cannot check the drug,
                // instead of returning an empty result.
                criteria.HiclSeqNo = 0;
                Assert.Equal("Not enough information to check this drug for duplicate therapy.", Assert.Single(engine.PerformDuplicateMedicationCheck(criteria, prefs)).Description);
            }
        }

        /// <summary>A current UDM with no stop date raises the UDM alert; one stopped yesterday doesn't.</summary>
        [Fact]
        public void CurrentUdmWithoutAStopDateRaisesTheUdmAlert()
        {
            using (var db = new TestDatabase())
            {
                var current = Med(0, 0, "house cough syrup", DateTime.MinValue);
                // The UDM NDC ids replace the numeric ones Med builds; the first entry has no stop
                // date, and the second stopped yesterday.
                current.NDC_ID = "UDM0001";
                var stopped = Med(0, 0, "house eye drops", DateTime.Today.AddDays(-1));
                stopped.NDC_ID = "UDM0002";
                var engine = Engine(Chart(current, stopped));

                // Only the current UDM is reported, and it is named by CauseText; this check needs
                // no reference rows, so the test inserts none.
                Assert.Equal("house cough syrup", Assert.Single(engine.PerformUDMCheck(Amoxicillin(), engine.GetDURPreferences())).CauseText);
            }
        }

        /// <summary>
        /// A current medication on the other side of an interaction pair (codes c and 32000 - c) gives a
        /// drug-to-drug problem worded from the clinical effect; the user's level 1 drops a level 2 one.
        /// </summary>
        [Fact]
        public void DrugInteractionsFollowThePairedCodesAndTheUsersLevel()
        {
            using (var db = new TestDatabase())
            {
                db.Execute("INSERT INTO enterprise_pref (enterprise_id, item_name, item_value) VALUES ('00001', 'AllowScreenAlerts', 'Y')");
                db.Execute("INSERT INTO fdb_medication (ndc_id, gcn_seqno, hicl_seqno, generic_name, brand_name) VALUES ('00056017270', 3001, 600, 'warfarin', 'Coumadin')");
                // Warfarin reaches the check through patient_medication in the database, since the
                // chart here is empty.
                db.Execute("INSERT INTO patient_medication (uniq_id, enterprise_id, practice_id, person_id, ndc_id, gcn_seqno, selected_generic_ind, reprndc_ind) VALUES (@id, '00001', '0001', @person, '00056017270', 3001, 'Y', 'N')",
                    "@id", Guid.NewGuid(), "@person", Patient);
                // Code 10 goes with amoxicillin's GCN 2001 and code 31990 with warfarin's GCN
                // 3001; 32000 - 10 = 31990, so the two codes form a pair.
                db.Execute("INSERT INTO drug_inter_codes (di_code, gcn_seqno) VALUES (10, 2001), (31990, 3001)");
                // Both codes are level 2. Per the asserts, the Warning takes the paired code's
                // description "Warfarin/Amoxicillin" with the INL effect of code 10, and only INL
                // has text in radimef0.
                db.Execute("INSERT INTO drug_inter_master (di_code, di_desc, sig_lvl, mono_id, clinical_effect) VALUES (10, 'Amoxicillin/Warfarin', 2, 0, 'INL'), (31990, 'Warfarin/Amoxicillin', 2, 0, 'INF')");
                db.Execute("INSERT INTO radimef0 (adi_efftc, adi_efftxt) VALUES ('INL', 'may increase the effect of the latter drug')");
                var engine = Engine(Chart());

                var problem = Assert.Single(engine.PerformDrugToDrugCheck(Amoxicillin(), engine.GetDURPreferences()));
                Assert.Equal(WarningType.DrugDrug, problem.WarningType);
                Assert.Equal("warfarin", problem.CauseText);
                Assert.Equal("Warfarin/Amoxicillin (INL), severity level 2", problem.Warning);
                // Level 2 is worded "Severe interaction", and the text ends with CRLF; the double
                // space before Warfarin is part of the expected text.
                Assert.Equal("Severe interaction. Amoxicillin - may increase the effect of  Warfarin.\r\n", problem.WarningDetail);

                db.Execute("INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value) VALUES ('00001', '0001', 5, 'MED_INTERACTION_LEVEL', '1')");
                // MED_INTERACTION_LEVEL '1' drops this level 2 interaction once the preferences
                // are read again.
                Assert.Empty(engine.PerformDrugToDrugCheck(Amoxicillin(), engine.GetDURPreferences()));
            }
        }

        /// <summary>A pediatric precaution applies within its age range in days and reads its range in months.</summary>
        [Fact]
        public void PediatricPrecautionAppliesWithinItsAgeRange()
        {
            using (var db = new TestDatabase())
            {
                // Precaution 7 covers ages 0 to 360 days at level 2, and rpedigc0 ties it to GCN
                // 2001, the prescribed drug.
                db.Execute("INSERT INTO rpedima0 (pedi_code, pedi_desc, pedi_sl, pedi_minag, pedi_maxag, pedi_prctn) VALUES (7, 'Infants', 2, 0, 360, 'Safety not established under 1 year.')");
                db.Execute("INSERT INTO rpedigc0 (pedi_code, gcn_seqno) VALUES (7, 2001)");
                var engine = Engine(Chart());
                var infant = Amoxicillin();
                infant.PatientAgeInDays = 200;

                var problem = Assert.Single(engine.PerformPediatricPrecautionsCheck(infant, engine.GetDURPreferences()));
                // The 360-day maximum shows as 12 months in the warning.
                Assert.Equal("Use with extreme caution in patients aged 0 to 12 months.", problem.Warning);
                Assert.Equal("Safety not established under 1 year.", problem.WarningDetail);
                // 361 days is one past the 360-day maximum, so nothing is reported, whereas 200
                // days fell inside the range.
                infant.PatientAgeInDays = 361;
                Assert.Empty(engine.PerformPediatricPrecautionsCheck(infant, engine.GetDURPreferences()));
            }
        }

        /// <summary>The audit mask sums the problems' warning types; each problem is one dur_audit event.</summary>
        [Fact]
        public void AuditRecordsEachProblemUnderOneAuditId()
        {
            using (var db = new TestDatabase())
            {
                var problems = new[]
                {
                    new DrugInteractionProblem { WarningType = WarningType.DrugAllergy, EventType = EventType.DrugAllergy, Cause = "100", Warning = "allergy", OverrideText = "Tolerated before" },
                    new DrugInteractionProblem { WarningType = WarningType.DrugDuplicate, EventType = EventType.DrugDuplicate, Cause = "2002" }
                };

                // The problems are built directly, so no review runs; only the writing of the
                // audit is tested.
                var audit = Engine(Chart()).CreateDURAudit(problems, Guid.Empty);

                // 6 is the sum of the DrugAllergy and DrugDuplicate warning-type values.
                Assert.Equal(6, audit.AuditMask);
                using (var client = db.Client())
                using (var rows = new GalraNo.Data.SmartDataTable("SELECT event_type_id, event_data, override_text FROM dur_audit WHERE audit_id = @id ORDER BY event_type_id", client,
                    new GalraNo.Data.SmartParam("@id", audit.AuditId)))
                {
                    Assert.Equal(2, rows.Count);
                    // Rows are ordered by event_type_id, which is 2 and 3 from the problems'
                    // EventType. event_data holds Cause and override_text holds OverrideText,
                    // which is empty for the duplicate problem, hence the trailing space.
                    Assert.Equal("2 100 Tolerated before", rows[0]["event_type_id"].GetString() + " " + rows[0]["event_data"].GetString() + " " + rows[0]["override_text"].GetString());
                    Assert.Equal("3 2002 ", rows[1]["event_type_id"].GetString() + " " + rows[1]["event_data"].GetString() + " " + rows[1]["override_text"].GetString());
                }
            }
        }
    }
}
