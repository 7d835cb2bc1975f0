/*
 * Checks how MedicationMasterEngine turns a search hit into a prescribable medication and how it
 * tests a sig's daily dose against a maximum. Each test opens a TestDatabase and inserts the rows
 * the engine reads before calling it. The dosing tests share one rmmadma1 row for GCN 2001, which
 * sets a maximum of 4 capsules. ValidateDosing returns a message when the daily dose is over that
 * maximum and null when it is not.
 */
using GalraNo.Contract.MedicationMaster;
using GalraNo.Engine.MedicationMaster;
using GalraNo.Tests.Data;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Engines
{
    /// <summary>The medication master's rules a prescription rests on (MedicationMasterEngine over its data access).</summary>
    [Collection("Database")]
    public class MedicationMasterTests
    {
        /// <summary>
        /// A new engine for each call, with an in-process session for enterprise 00001, practice
        /// 0001 and user 5, and the root service container.
        /// </summary>
        private static MedicationMasterEngine Engine()
        {
            return new MedicationMasterEngine
            {
                Session = new InProcSession { EnterpriseId = "00001", PracticeId = "0001", UserId = 5 },
                ServiceContainer = RootServiceContainer.Instance
            };
        }

        /// <summary>
        /// A search hit without an NDC takes the NDC of its medid and the medication's prescribing
        /// defaults; a medication not generic-ok is dispensed as written.
        /// </summary>
        [Fact]
        public void SearchHitBecomesAMedicationWithItsDefaults()
        {
            using (var db = new TestDatabase())
            {
                db.Execute("INSERT INTO version (product_id, version, delete_ind, create_timestamp) VALUES ('PKG', '5.8.0.0', 'N', '2020-01-01 00:00:00')");
                // Links NDC 00093310901 to medid 1234 and GCN 2001, and holds the brand and
                // generic names the asserts read back.
                db.Execute("INSERT INTO fdb_medication (ndc_id, medid, gcn_seqno, brand_name, generic_name) VALUES ('00093310901', 1234, 2001, 'Amoxil', 'amoxicillin')");
                db.Execute("INSERT INTO fdb_med_single (ndc_id, medid, gcn_seqno) VALUES ('00093310901', 1234, 2001)");
                // Defaults are keyed by the medid (id 1234). Generic-ok 'N' is what makes
                // GenericOkInd false and DispenseAsWritten true.
                db.Execute("INSERT INTO medication_defaults (id, default_qty, default_refills, default_sig, default_generic_ok) VALUES (1234, '30', '2', 'Take 1 capsule 3 times a day', 'N')");

                // The hit has no NdcId, so the expected NDC can only come from the rows for medid
                // 1234.
                var medication = Engine().GetMedicationFromSearchResult(new MedicationMasterSearchResult
                {
                    MedId = 1234, GcnSeqNo = 2001, HiclSeqNo = 500, MedStrength = "500", MedStrengthUom = "mg", MedRouteDesc = "oral", MedDosageFormDesc = "capsule"
                });

                Assert.Equal("00093310901", medication.NdcId);
                Assert.Equal("Amoxil / amoxicillin", medication.BrandName + " / " + medication.GenericName);
                // Strength "500" is joined to unit "mg" in upper case as "500MG", and Dosage is
                // the numeric 500.
                Assert.Equal("500MG", medication.Dose);
                Assert.Equal(500.0, medication.Dosage);
                // Sig, quantity and refills are joined so that one assert covers all three
                // defaults.
                Assert.Equal("Take 1 capsule 3 times a day, 30, 2", medication.SigDescription + ", " + medication.Quantity + ", " + medication.Refills);
                Assert.False(medication.GenericOkInd);
                Assert.True(medication.DispenseAsWritten);
            }
        }

        /// <summary>An adult's daily dose (2 capsules every 8 hours = 6) above the adult maximum is warned about.</summary>
        [Fact]
        public void DailyDoseAboveTheAdultMaximumIsWarned()
        {
            using (var db = new TestDatabase())
            {
                db.Execute("INSERT INTO rmmadma1 (gcn_seqno, mma_mnd, mma_mndu, mma_mxd) VALUES (2001, 1, 'capsule', 4)");
                // Age 40 is at least pediatric 18 and under geriatric 65, so the adult limits
                // apply.
                var criteria = new DosingCriteria { GcnSeqNo = 2001, PatientAgeInYears = 40, PediatricAgeInYears = 18, GeriatricAgeInYears = 65 };
                var sig = new CustomDosageOrder { Dosage = 2, DosageUnit = "capsule", IntervalType = Interval.Interval, Interval = "8", IntervalUnit = CustomDosageOrderIntervalUnit.HOUR };

                // Every 8 hours gives 24 / 8 = 3 doses a day, and 3 × 2 = 6 capsules, which is
                // above the maximum of 4.
                Assert.Equal("6 capsule > > 4 capsule", Engine().ValidateDosing(System.Guid.NewGuid(), criteria, sig));
                // Every 12 hours gives 2 doses a day, and 2 × 2 = 4 capsules, which equals the
                // maximum and is not warned about.
                sig.Interval = "12";
                Assert.Null(Engine().ValidateDosing(System.Guid.NewGuid(), criteria, sig));
            }
        }

        /// <summary>2 capsules once a day (a frequency with no interval) and 15 capsules every 2 weeks stay under the adult maximum of 4.</summary>
        [Fact]
        public void OnceADayAndEveryTwoWeeksAreCountedPerDay()
        {
            using (var db = new TestDatabase())
            {
                db.Execute("INSERT INTO rmmadma1 (gcn_seqno, mma_mnd, mma_mndu, mma_mxd) VALUES (2001, 1, 'capsule', 4)");
                var criteria = new DosingCriteria { GcnSeqNo = 2001, PatientAgeInYears = 40, PediatricAgeInYears = 18, GeriatricAgeInYears = 65 };

                // A frequency of 1 a day counts once per day: 2 × 1 = 2 capsules, under 4.
                Assert.Null(Engine().ValidateDosing(System.Guid.NewGuid(), criteria, new CustomDosageOrder { Dosage = 2, DosageUnit = "capsule", IntervalType = Interval.Frequency, Interval = "1", IntervalUnit = CustomDosageOrderIntervalUnit.DAY }));
                // 15 capsules over 2 weeks is 15 / 14 ≈ 1.07 capsules a day, under 4.
                Assert.Null(Engine().ValidateDosing(System.Guid.NewGuid(), criteria, new CustomDosageOrder { Dosage = 15, DosageUnit = "capsule", IntervalType = Interval.Interval, Interval = "2", IntervalUnit = CustomDosageOrderIntervalUnit.WEEK }));
            }
        }
    }
}
