/*
 * Tests vital-sign storage in four ways. The first test goes through a hosted service. It seeds a
 * patient and an encounter, signs in, and loads the patient's chart into the session before making
 * any vitals call. It then adds a measurement and reads it back. The second and third tests call
 * PatientVitalSignsDataAccess directly with an in-process session, and check the written rows with
 * raw SQL. The last test builds a PatientVitalSignsEngine over a session header whose contexts
 * carry a clinical chart. It then asks that engine for patient details at several ages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Persons;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.PatientVitalSigns;
using VitalSigns = GalraNo.Contract.PatientVitalSigns.PatientVitalSigns;
using GalraNo.DataAccess.PatientVitalSigns;
using GalraNo.Engine.PatientVitalSigns;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.PatientVitalSigns;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.ClinicalChartData;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Chart
{
    /// <summary>Vital signs (022 with 015 and 109) over WCF, and the rules they rest on.</summary>
    [Collection("Database")]
    public class VitalSignsTests
    {
        /// <summary>
        /// A full round trip: sign-in, chart loading and the vitals calls all share one session
        /// token from Rows.SignIn.
        /// </summary>
        [Fact]
        public void VitalSignsAddedAtAnEncounterAreReadBackWithTheirBmi()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(PatientVitalSignsManager)))
            {
                Rows.VitalSignsTemplate(db);
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                Guid encounter = Rows.Encounter(db, person, "2024-03-01 09:00:00");
                string session = Rows.SignIn(db, host);
                // The chart is loaded under this session before the vitals client is created and
                // used.
                host.Client<IClinicalChartManager>(session).LoadChart(person);
                var vitals = host.Client<IPatientVitalSignsManager>(session);

                // The test expects Add to return null. The height is 5 ft 7 in together with
                // 170.18 cm, and the weight is 150 lb 8 oz together with 68.27 kg. The caller
                // supplies the BMI, and it comes back unchanged.
                Assert.Null(vitals.Add(new PatientVitalSignsAddRequest
                {
                    PatientVitalSigns = new VitalSigns
                    {
                        EncounterId = encounter, MeasurementDate = new DateTime(2024, 3, 1, 9, 30, 0), Height_Ft = 5, Height_In = 7, Height_Cm = 170.18,
                        Weight_Lb = 150, Weight_Oz = 8, Weight_Kg = 68.27, BMI = 23.6, SystolicBloodPressure = "120", DiastolicBloodPressure = "80"
                    }
                }));
                // Single also asserts that the person has exactly one vital-signs row.
                var saved = vitals.GetVitalSigns(person, false).Single();
                Assert.Equal(encounter, saved.EncounterId);
                Assert.Equal(23.6, saved.BMI);
                // 5 ft × 12 + 7 in = 67, computed on save from feet and inches rather than taken
                // from the request.
                Assert.Equal(67, saved.Height_In_Graph);
                Assert.Equal("120", saved.SystolicBloodPressure);
                // The time of day is kept as short time text, read back only when it is written "h:mm AM/PM" (a 12-hour culture).
                Assert.Equal(new DateTime(2024, 3, 1), saved.MeasurementDate.Date);
                // The carried-forward height is keyed by unit name, and "CentiMeters" holds the
                // centimetre value that was added.
                Assert.Equal(170.18, vitals.GetCarriedForwardHeight(person)["CentiMeters"]);
            }
        }

        /// <summary>
        /// The graph columns are computed on save: height in inches from feet and inches (0 when neither is
        /// given), pounds with the ounces as sixteenths; a measurement saved again under its sequence number
        /// replaces its row.
        /// </summary>
        [Fact]
        public void GraphUnitsAreComputedAndASavedMeasurementIsReplaced()
        {
            using (var db = new TestDatabase())
            {
                Rows.VitalSignsTemplate(db);
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice), encounter = Rows.Encounter(db, person, "2024-03-01 09:00:00");
                // No host here. The data access gets the same enterprise, practice and user 7 that
                // ChartRows inserts.
                var access = new PatientVitalSignsDataAccess { Session = ChartRows.Session() };
                // The SequenceNumber stays the same across both Add calls, which is what makes the
                // second call replace the first row.
                var vitals = new VitalSigns { SequenceNumber = Guid.NewGuid(), PersonId = person, EncounterId = encounter, EnterpriseId = ChartRows.Enterprise, PracticeId = ChartRows.Practice,
                    MeasurementDate = new DateTime(2024, 3, 1), Height_Ft = 5, Height_In = 7.5, Weight_Lb = 150, Weight_Oz = 8, BMI = 23.1 };
                // GROUP_CONCAT joins every row with commas, so a leftover first row would show up
                // as a second comma-separated entry.
                Func<string> graph = () => db.Client().ExecuteSmartValue("SELECT GROUP_CONCAT(ht_in_graph || '/' || wt_lb_graph || '/' || BMI_calc) FROM vital_signs_").GetString();

                access.Add(vitals, Guid.Empty);
                // 5 × 12 + 7.5 = 67.5 inches, and 150 + 8/16 = 150.5 pounds. The BMI is stored as
                // given.
                Assert.Equal("67.5/150.5/23.1", graph());
                // Feet, inches and ounces are cleared and only centimetres are set. The graph
                // height therefore becomes 0.0, because it ignores centimetres, and the weight
                // becomes 151 + 0/16 = 151.0.
                vitals.Height_Ft = vitals.Height_In = vitals.Weight_Oz = null;
                vitals.Height_Cm = 171;
                vitals.Weight_Lb = 151;
                access.Add(vitals, Guid.Empty);
                // A single value means the row was replaced rather than a second one added.
                Assert.Equal("0.0/151.0/23.1", graph());
            }
        }

        /// <summary>
        /// Gestational weeks and the last menstrual period are kept once per encounter: a later save of the
        /// encounter changes them; the period is first stored yyyyMMdd and read MM/dd/yyyy.
        /// </summary>
        [Fact]
        public void GestationalWeeksAndPeriodAreKeptPerEncounter()
        {
            using (var db = new TestDatabase())
            {
                Rows.VitalSignsTemplate(db);
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice), encounter = Rows.Encounter(db, person, "2024-03-01 09:00:00");
                var access = new PatientVitalSignsDataAccess { Session = ChartRows.Session() };
                // Every save gets a new sequence number but the same encounter, with the period
                // written MM/dd/yyyy.
                Action<int> save = weeks => access.Add(new VitalSigns { SequenceNumber = Guid.NewGuid(), PersonId = person, EncounterId = encounter,
                    EnterpriseId = ChartRows.Enterprise, PracticeId = ChartRows.Practice, MeasurementDate = new DateTime(2024, 3, 1), GestationalAge = weeks, LMP = "07/20/2023" }, Guid.Empty);

                save(32);
                // The first save stores the period in ros_gyn_ as yyyyMMdd.
                Assert.Equal("20230720", db.Client().ExecuteSmartValue("SELECT LMP FROM ros_gyn_").GetString());
                save(33);
                // Although the second save used a new sequence number, the weeks now read 33. The
                // value is tied to the encounter, not to the measurement.
                Assert.Equal(33, access.GetGestationalWeeks(encounter, person));
                // An encounter with nothing saved yields 0, not an error.
                Assert.Equal(0, access.GetGestationalWeeks(Guid.NewGuid(), person));
                // The stored yyyyMMdd value is read back in the MM/dd/yyyy form it was entered in.
                Assert.Equal("07/20/2023", access.GetLMP(encounter, person));
            }
        }
        /// <summary>
        /// The age group follows the stored pediatric age (up to 2 infant, up to that age child); an active
        /// diagnosis coded 250.x marks the patient diabetic, a resolved one does not.
        /// </summary>
        [Fact]
        public void PatientTypeFollowsThePediatricAgeAndDiabetesTheActiveDiagnoses()
        {
            using (var db = new TestDatabase())
            {
                // The pediatric age is stored as text with its unit, and here it sets the child
                // limit at 12.
                db.Execute("INSERT INTO ngkbm_config_ (txt_peds_age, create_timestamp) VALUES ('12 years', '2024-01-01 00:00:00')");
                // Each call builds a chart with a female person and one diagnosis coded 250.00. A
                // null resolved date is passed as DateTime.MinValue, meaning not resolved.
                Func<int, string, PatientDetails> details = (age, resolved) =>
                {
                    var chart = new ClinicalChart { Person = new Person { Sex = "F" }, Diagnosis = new[] { new PatientDiagnosis { IcdCodeId = "250.00", DateResolved = resolved == null ? DateTime.MinValue : DateTime.Parse(resolved) } } };
                    // The chart travels in the session header's contexts, keyed by the full name
                    // of the ClinicalContext type.
                    var header = new InProcSessionHeader { EnterpriseId = ChartRows.Enterprise, PracticeId = ChartRows.Practice, UserId = 7,
                        Contexts = new Dictionary<string, object> { { typeof(ClinicalContext).FullName, new ClinicalContext(null) { Chart = chart } } } };
                    // The age is passed in directly rather than derived from a birth date, and the
                    // person id is new on every call.
                    return new PatientVitalSignsEngine { Session = new InProcSession(header), ServiceContainer = RootServiceContainer.Instance }.GetPatientDetails(Guid.NewGuid(), age);
                };

                // Age 2 falls in the infant band (up to 2), age 12 in the child band (up to the
                // configured 12), and age 13 is adult.
                Assert.Equal(new[] { PatientTypes.Infant, PatientTypes.Child, PatientTypes.Adult }, new[] { 2, 12, 13 }.Select(age => details(age, "2020-01-01").PatientType).ToArray());
                // The 250.00 diagnosis has a resolved date, so the patient is not diabetic.
                Assert.False(details(40, "2020-01-01").IsDiabetic);
                var active = details(40, null);
                Assert.True(active.IsDiabetic);
                // The gender comes from the Sex of the chart's person.
                Assert.Equal("F", active.PatientGender);
            }
        }
    }
}
