/*
 * Tests the clinical chart, patient, person, encounter, allergy and diagnosis data access classes
 * directly against a fresh TestDatabase per test, with no service host in between. Rows are seeded
 * through ChartRows helpers or raw SQL inserts. Each data access object takes a session from
 * ChartRows.Session, optionally for a given practice, and that session decides which practice its
 * reads and writes use. The list and preference caches are refreshed after seeding the rows they
 * hold, so the code under test sees them. Several checks contrast a practice chart or session with
 * an enterprise chart or another practice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.DataAccess.Persons;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.ClinicalChartData
{
    /// <summary>The clinical chart data access (081, with 028 and the person rules) on the stand-in database.</summary>
    [Collection("Database")]
    public class ClinicalChartDataAccessTests
    {
        /// <summary>
        /// Loads one patient with a practice chart and another with an enterprise chart, each
        /// having patient rows in two practices, and checks the chart flag, the demographics and
        /// which patient rows come back.
        /// </summary>
        [Fact]
        public void LoadsPatientWithDemographicsInChartScope()
        {
            using (var db = new TestDatabase())
            {
                // The boolean picks a practice or enterprise chart; the practices listed after it
                // each get a patient row for the person.
                Guid practiceChart = ChartRows.Patient(db, "Lee", false, ChartRows.Practice, ChartRows.OtherPractice);
                Guid enterpriseChart = ChartRows.Patient(db, "Kim", true, ChartRows.Practice, ChartRows.OtherPractice);
                var access = new ClinicalChartDataAccess();

                // Both charts load with the same enterprise, practice and "7" arguments, so only
                // the person's chart flag differs between the two loads.
                var chart = access.Load(practiceChart, ChartRows.Enterprise, ChartRows.Practice, "7");
                Assert.False(chart.EnterpriseChart);
                Assert.Equal("Lee", chart.Person.LastName);
                Assert.Equal(new DateTime(1980, 2, 15), chart.Person.DateOfBirth);
                var patient = Assert.Single(chart.Patients);
                Assert.Equal("MRN-0001", patient.MedRecNumber);
                // With no problem rows seeded, the patient row is expected to report "N" for no
                // active problems.
                Assert.Equal("N", patient.NoActiveProblems);

                // An enterprise chart reads the patient rows of every practice of the enterprise.
                chart = access.Load(enterpriseChart, ChartRows.Enterprise, ChartRows.Practice, "7");
                Assert.True(chart.EnterpriseChart);
                // The expected ids show ChartRows.Practice as "0001" and ChartRows.OtherPractice
                // as "0002"; the practice chart above returned a single row for "0001".
                Assert.Equal(new[] { "0001", "0002" }, chart.Patients.Select(p => p.PracticeId).OrderBy(p => p));
                // The overload that takes only a person id is expected to throw for an empty id,
                // not return an empty chart.
                Assert.Throws<InvalidOperationException>(() => access.Load(Guid.Empty));
            }
        }

        /// <summary>A practice chart lists only its practice's problems; an enterprise chart those of every practice.</summary>
        [Fact]
        public void ProblemsAreReadInChartScope()
        {
            using (var db = new TestDatabase())
            {
                // Inserted once before the loop because both passes write problem rows with this
                // concept code.
                db.Execute("INSERT INTO extract_snomed_concept (conceptcode) VALUES ('195967001')");
                // Each pass makes a new person, so the two problem rows of the first pass never
                // appear in the second.
                foreach (bool enterpriseChart in new[] { false, true })
                {
                    Guid person = ChartRows.Patient(db, "Lee", enterpriseChart, ChartRows.Practice, ChartRows.OtherPractice);
                    foreach (string practice in new[] { ChartRows.Practice, ChartRows.OtherPractice })
                    {
                        // One problem per practice: two rows per person, which lets the assertion
                        // tell practice scope from enterprise scope.
                        db.Execute("INSERT INTO patient_problems (uniq_id, enterprise_id, practice_id, person_id, concept_id, description, delete_ind, created_by, modified_by) " +
                            "VALUES (@id, @e, @p, @person, '195967001', 'Asthma', 'N', 7, 7)", "@id", Guid.NewGuid(), "@e", ChartRows.Enterprise, "@p", practice, "@person", person);
                    }
                    // For the practice chart only "0001" is expected; for the enterprise chart
                    // both "0001" and "0002" are.
                    Assert.Equal(enterpriseChart ? new[] { "0001", "0002" } : new[] { "0001" },
                        new ClinicalChartDataAccess().Load(person, ChartRows.Enterprise, ChartRows.Practice, "7").PatientProblems.Select(p => p.PracticeId).OrderBy(p => p));
                }
            }
        }

        /// <summary>Refreshing the problems section reads the problems alone, not the reports or the emails.</summary>
        [Fact]
        public void ProblemsSectionLoadsOnlyTheProblems()
        {
            using (var db = new TestDatabase())
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                db.Execute("INSERT INTO extract_snomed_concept (conceptcode) VALUES ('195967001')");
                db.Execute("INSERT INTO patient_problems (uniq_id, enterprise_id, practice_id, person_id, concept_id, description, delete_ind, created_by, modified_by) " +
                    "VALUES (@id, @e, @p, @person, '195967001', 'Asthma', 'N', 7, 7)", "@id", Guid.NewGuid(), "@e", ChartRows.Enterprise, "@p", ChartRows.Practice, "@person", person);
                // Passes a bare chart holding only the ids, plus the section to refresh, instead
                // of calling Load.
                var chart = new ClinicalChartDataAccess().GetClinicalChart(
                    new GalraNo.Contract.ClinicalChart.ClinicalChart { PersonId = person, EnterpriseId = ChartRows.Enterprise, PracticeId = ChartRows.Practice }, ChartSection.PatientProblems);
                Assert.Single(chart.PatientProblems);
                // Null rather than empty shows that the reports and emails were never read, not
                // that none were found.
                Assert.Null(chart.Reports);
                Assert.Null(chart.Emails);
            }
        }

        /// <summary>An enterprise chart lists the orders of every practice of its enterprise, and none of another enterprise.</summary>
        [Fact]
        public void EnterpriseChartOrdersStayInTheEnterprise()
        {
            using (var db = new TestDatabase())
            {
                Guid person = ChartRows.Patient(db, "Lee", true, ChartRows.Practice, ChartRows.OtherPractice);
                // The third pair names an enterprise other than ChartRows.Enterprise, so its order
                // must be left out of the count.
                foreach (string[] scope in new[] { new[] { ChartRows.Enterprise, ChartRows.Practice }, new[] { ChartRows.Enterprise, ChartRows.OtherPractice }, new[] { "00002", "0003" } })
                {
                    // Each order gets a fresh encounter id; apart from scope, all three rows are
                    // identical.
                    db.Execute("INSERT INTO lab_nor (order_num, enterprise_id, practice_id, person_id, enc_id, ufo_num, delete_ind, order_type, created_by, modified_by, signoff_comments_ind, documents_ind, create_timestamp) " +
                        "VALUES (@id, @e, @p, @person, @enc, 'LAB-1', 'N', 'L', 7, 7, 'N', 'N', '2024-03-01 09:00:00')", "@id", Guid.NewGuid(), "@e", scope[0], "@p", scope[1], "@person", person, "@enc", Guid.NewGuid());
                }
                // Three orders exist, but only the two in ChartRows.Enterprise are expected,
                // whatever their practice.
                Assert.Equal(new[] { "0001", "0002" },
                    new ClinicalChartDataAccess().Load(person, ChartRows.Enterprise, ChartRows.Practice, "7").Orders.Select(o => o.PracticeID).OrderBy(p => p));
            }
        }

        /// <summary>
        /// Adds two patients through PatientDataAccess, expects record numbers 1 and 2 in order of
        /// adding, then updates one person's last name through PersonDataAccess and reads it back.
        /// </summary>
        [Fact]
        public void AddsPatientsWithTheirOwnRecordNumbers()
        {
            using (var db = new TestDatabase())
            {
                // The enterprise, practice and local site rows come first, and ListCache.Refresh
                // after them lets the data access find them in its cached lists.
                db.Execute("INSERT INTO enterprise (enterprise_id, enterprise_name) VALUES (@e, 'Ent')", "@e", ChartRows.Enterprise);
                db.Execute("INSERT INTO practice (practice_id, enterprise_id, practice_name) VALUES (@p, @e, 'Clinic')", "@p", ChartRows.Practice, "@e", ChartRows.Enterprise);
                db.Execute("INSERT INTO local_site (site_id) VALUES ('001')");
                ListCache.Refresh();
                var access = new PatientDataAccess { Session = ChartRows.Session() };
                // Every patient shares the same first name, birth date and sex; only the last name
                // changes, and a null last name is expected to raise ArgumentException.
                Func<string, Guid> add = last => access.Add(new PatientAddRequest
                {
                    Person = new GalraNo.Contract.Persons.Person { FirstName = "Bo", LastName = last, DateOfBirth = new DateTime(1990, 1, 2), Sex = "M" },
                    Patient = new Patient()
                }, Guid.Empty);

                Guid first = add("Ray"), second = add("Roe");
                // Get returns patient rows keyed by practice id; the session's practice carries
                // the record number assigned at add.
                Assert.Equal("1", access.Get(first, false, Guid.Empty)[ChartRows.Practice].MedRecNumber);
                Assert.Equal("2", access.Get(second, false, Guid.Empty)[ChartRows.Practice].MedRecNumber);
                var persons = new PersonDataAccess(new Session());
                var person = persons.Get(second, Guid.Empty);
                Assert.Equal("Roe", person.LastName);
                Assert.Equal(new DateTime(1990, 1, 2), person.DateOfBirth);
                person.LastName = "Rowe";
                // Update returns true on success, and the reread proves the new last name was
                // stored.
                Assert.True(persons.Update(person, 7, Guid.Empty));
                Assert.Equal("Rowe", persons.Get(second, Guid.Empty).LastName);
                Assert.Throws<ArgumentException>(() => add(null));
            }
        }

        /// <summary>
        /// Adds two encounters in one practice and one in another, expects numbering to restart per
        /// practice, then locks the first and reads the lock back in the history.
        /// </summary>
        [Fact]
        public void NumbersEncountersPerPracticeAndReadsTheirLock()
        {
            using (var db = new TestDatabase())
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                // Each add uses a session for the encounter's own practice;
                // AddPatientEncounterOnlyIndicator is set on the add settings.
                Func<string, PatientEncounter> add = practice => new EncounterHistoryDataAccess { Session = ChartRows.Session(practice) }.Add(
                    new PatientEncounter { EncounterId = Guid.NewGuid(), PersonId = person, EnterpriseId = ChartRows.Enterprise, PracticeId = practice, ClinicalIndicator = true },
                    new EncounterAddSettings { AddPatientEncounterOnlyIndicator = true }, Guid.Empty);

                PatientEncounter first = add(ChartRows.Practice), second = add(ChartRows.Practice), other = add(ChartRows.OtherPractice);
                // Numbers count per practice: 1 and 2 in ChartRows.Practice, and 1 again in the
                // other practice.
                Assert.Equal(new[] { 1, 2, 1 }, new[] { first.EncounterNumber, second.EncounterNumber, other.EncounterNumber });

                var access = new EncounterHistoryDataAccess { Session = ChartRows.Session() };
                Assert.True(access.Lock(first.EncounterId, person).Succeeded);
                var history = access.GetHistory(person, false);
                // Three encounters exist, but the history of a default-practice session holds only
                // the two in its practice.
                Assert.Equal(2, history.Count);
                Assert.True(history[first.EncounterId].LockedIndicator);
                // Locking one encounter is expected to leave its sibling unlocked.
                Assert.False(history[second.EncounterId].LockedIndicator);
            }
        }

        /// <summary>
        /// Adds an allergy with three reactions and expects the description from the master, the
        /// reactions joined with their severity labels, and no rows for a session of another
        /// practice.
        /// </summary>
        [Fact]
        public void AllergyIsReadBackWithItsReactionsBySeverity()
        {
            using (var db = new TestDatabase())
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                db.Execute("INSERT INTO allergy_mstr (allergy_id, allergy_type_id, description) VALUES ('A1', 2, 'Penicillin')");
                // Severity codes map to labels through code_tables; the empty code of the third
                // reaction has no entry.
                db.Execute("INSERT INTO code_tables (code_type, code, description) VALUES ('allergy_severity', '7', 'Severe'), ('allergy_severity', '3', 'Mild')");
                var access = new PatientAllergyDataAccess { Session = ChartRows.Session() };
                Guid id = Guid.NewGuid();
                // The reaction and severity lists are parallel: Hives goes with "7", Rash with
                // "3", Itch with "".
                access.Add(new PatientAllergy
                {
                    UniqueId = id, PersonId = person, EnterpriseId = ChartRows.Enterprise, PracticeId = ChartRows.Practice, AllergyId = "A1", LegacyTypeId = 2,
                    RxnDescList = new List<string> { "Hives", "Rash", "Itch" }, RxnSeverityCodeList = new List<string> { "7", "3", "" }
                }, Guid.Empty);

                var allergy = access.Get(person, false, Guid.Empty)[id];
                Assert.Equal("Penicillin", allergy.Description);
                // Given Hives/7, Rash/3, Itch/"" in that order, the test expects Rash (code 3)
                // first, then Hives (code 7), then Itch with no parenthesised label.
                Assert.Equal("Rash (Mild);Hives (Severe);Itch", allergy.RxnDesc);
                // No onset date was set, so it reads back as DateTime.MinValue.
                Assert.Equal(DateTime.MinValue, allergy.DateOnset);
                Assert.Empty(new PatientAllergyDataAccess { Session = ChartRows.Session(ChartRows.OtherPractice) }.Get(person, false, Guid.Empty));
            }
        }

        /// <summary>
        /// Adds a diagnosis that names the other practice and expects it stored under the session's
        /// practice, with descriptions from the master tables, creator 7 and the practice's default
        /// code library.
        /// </summary>
        [Fact]
        public void DiagnosisIsWrittenInTheSessionPracticeAndReadBack()
        {
            using (var db = new TestDatabase())
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                Guid library = Guid.NewGuid(), status = Guid.NewGuid();
                db.Execute("INSERT INTO practice_pref (practice_id, item_name, item_value) VALUES (@p, 'DefaultDiagnosisCodeLibraryId', @lib)", "@p", ChartRows.Practice, "@lib", library.ToString());
                db.Execute("INSERT INTO icd9cm_code_mstr (icd9cm_code_id, description) VALUES ('J45.909', 'Asthma, uncomplicated')");
                db.Execute("INSERT INTO diagnosis_status_mstr (status_id, description) VALUES (@s, 'Active')", "@s", status);
                // Refreshed after the practice_pref insert so the default diagnosis code library
                // preference is visible to the add.
                PreferenceCache.Refresh(true);
                var access = new PatientDiagnosisDataAccess { Session = ChartRows.Session() };
                Guid id = Guid.NewGuid();
                // PracticeId names the other practice and no creator is set, yet the assertions
                // below expect the session's practice and creator.
                access.Add(new PatientDiagnosis { UniqueId = id, PersonId = person, PracticeId = ChartRows.OtherPractice, IcdCodeId = "J45.909", DiagnosisCodeId = "J45.909", UserDescription = "Asthma", StatusId = status }, Guid.Empty);

                var diagnosis = access.Get(person, false, Guid.Empty)[id];
                Assert.Equal(ChartRows.Practice, diagnosis.PracticeId);
                Assert.Equal("Asthma, uncomplicated", diagnosis.Description);
                Assert.Equal("Active", diagnosis.StatusDescription);
                Assert.Equal(7, diagnosis.CreatedBy);
                // The library id is read straight from the table because the returned diagnosis
                // does not carry it; it must equal the practice preference's value.
                Assert.Equal(library.ToString(), db.Client().ExecuteSmartValue("SELECT diagnosis_code_lib_id FROM patient_diagnosis WHERE uniq_id = @id", new GalraNo.Data.SmartParam("@id", id)).GetString());
            }
        }
    }
}
