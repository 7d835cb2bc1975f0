/*
 * Exercises the problem list in two ways: through the manager served by a TestHost, and, in three
 * of the four tests, through PatientProblemsDataAccess called directly with an in-process session.
 * Each test seeds rows through ProblemRows or raw SQL on its own TestDatabase. It then calls the
 * manager or the data access and checks either the returned records or the tables themselves.
 * Joined strings in the assertions compare several fields in a single check.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.PatientProblems;
using GalraNo.Contract.PatientProblems;
using GalraNo.DataAccess.PatientProblems;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.PatientProblems;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Problems
{
    /// <summary>A patient's problem list (003 over 082) over WCF, and the rules under it.</summary>
    [Collection("Database")]
    public class PatientProblemsTests
    {
        /// <summary>
        /// Builds a data access object bound to a session for the test practice. userId defaults to
        /// ann's 7, and passing another id lets a test read as a different user.
        /// </summary>
        private static PatientProblemsDataAccess Access(int userId = 7)
        {
            return new PatientProblemsDataAccess { Session = new InProcSession { EnterpriseId = ProblemRows.Enterprise, PracticeId = ProblemRows.Practice, UserId = userId, TimeZone = "America/New_York" } };
        }

        /// <summary>
        /// Builds a minimal problem record with a fresh Id, a fixed onset string and every
        /// indicator set to N; callers supply the person, concept and description.
        /// </summary>
        private static PatientProblemRecord Problem(Guid person, string conceptId, string description)
        {
            return new PatientProblemRecord
            {
                Id = Guid.NewGuid(), EnterpriseId = ProblemRows.Enterprise, PracticeId = ProblemRows.Practice, PersonId = person, ConceptId = conceptId,
                Description = description, DateOnset = "20240301", ProblemStatusId = "55561003", ChronicIndicator = "N", SecondaryConditionIndicator = "N", RecordedElsewhereIndicator = "N"
            };
        }

        /// <summary>
        /// Ann finds asthma among the extract's concepts, puts it on Lee's list (confirmed once), notes
        /// it and resolves it: the problem then carries today's date, her reason and her name.
        /// </summary>
        [Fact]
        public void ProblemIsAddedNotedAndResolved()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(PatientProblemsManager)))
            {
                ProblemRows.User(db);
                Guid encounter, person = ProblemRows.Patient(db, out encounter);
                ProblemRows.Concept(db, "195967001", "Asthma", "Asthma (disorder)");
                ProblemRows.Concept(db, "38341003", "Hypertension", "Hypertensive disorder, systemic arterial (disorder)");
                // The inhaler concept goes into snomed_concept only and not into the extract, so
                // the search for ASTH is expected to find asthma alone.
                db.Execute("INSERT INTO snomed_concept (concept_id, description, fully_specified_name) VALUES ('41549009', 'Asthma inhaler', 'Inhaler (physical object)')");
                // OpenChart signs ann in and loads Lee's chart; the manager works on the chart
                // opened for that session.
                var problems = host.Client<IPatientProblemsManager>(ProblemRows.OpenChart(host, person));

                // The upper-case query still matches "Asthma", and Single checks that nothing else
                // matched.
                Snomed found = problems.Search("ASTH").Single();
                PatientProblemRecord problem = Problem(person, found.ConceptId, found.Description);
                problems.Add(problem);

                PatientProblemSummaryMobile summary = problems.GetSummary();
                // The first summary after Add carries one confirmation, with action Added and the
                // problem's id.
                Assert.Equal("Added Asthma " + problem.Id, string.Join(";", summary.ConfirmationMessages.Select(m => m.ConfirmationAction + " " + m.ItemDescription + " " + m.ItemId)));
                Assert.Equal("195967001 Asthma 20240301 N", string.Join(";", summary.PatientProblems.Select(p => p.ConceptId + " " + p.Description + " " + p.DateOnset + " " + p.TrackedIndicator)));
                // A second summary carries none, so each confirmation is reported once and then
                // cleared.
                Assert.Empty(problems.GetSummary().ConfirmationMessages);

                // AddPatientProblemNote returns 1 for the single note added.
                Assert.Equal(1, problems.AddPatientProblemNote(new PatientProblemNote { NoteId = Guid.NewGuid(), ProblemId = problem.Id, Note = "Inhaler twice a week." }));
                PatientProblemNote note = problems.GetNotes(problem.Id).Single();
                // CreatedBy comes back as ann's user id 7 even though the note sent did not set
                // it.
                Assert.Equal("Inhaler twice a week. 7", note.Note + " " + note.CreatedBy);

                problems.Resolve(problem.Id, "Symptom free");
                PatientProblemRecord resolved = problems.GetSummary().PatientProblems.Single();
                // DateResolved is today's date formatted yyyyMMdd, so it is compared against
                // DateTime.Now. The status id is no longer the one Problem set.
                Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + " Symptom free ann 413322009", string.Join(" ", resolved.DateResolved, resolved.ResolvedReason, resolved.ResolvedByUserName, resolved.ProblemStatusId));
            }
        }

        /// <summary>Tracking a problem is each user's own: a second call stops it.</summary>
        [Fact]
        public void TrackingToggledPerUser()
        {
            using (var db = new TestDatabase())
            {
                ProblemRows.User(db);
                Guid encounter, person = ProblemRows.Patient(db, out encounter);
                ProblemRows.Concept(db, "195967001", "Asthma", "Asthma (disorder)");
                PatientProblemRecord problem = Problem(person, "195967001", "Asthma");
                Access().AddPatientProblem(problem);
                // Reads the indicator as the given user, so the tracking set by user 7 can be
                // compared with what user 8 sees.
                Func<int, string> tracked = user => Access(user).GetPatientProblems(person, false).Single().TrackedIndicator;

                // The first call turns tracking on for user 7 only, and the identical second call
                // turns it off again.
                Access().ManageTrackedProblems(7, problem.Id);
                Assert.Equal("Y N", tracked(7) + " " + tracked(8));
                Access().ManageTrackedProblems(7, problem.Id);
                Assert.Equal("N", tracked(7));
            }
        }

        /// <summary>
        /// A concept maps to the ICD codes whose map holds on the encounter date (today when none is
        /// given) and which the practice's library (practice_misc) holds.
        /// </summary>
        [Fact]
        public void SnomedMapsToTheIcdCodesOfTheDateAndLibrary()
        {
            using (var db = new TestDatabase())
            {
                ProblemRows.Code(db, "J45.909", "Unspecified asthma, uncomplicated", "Asthma");
                ProblemRows.Code(db, "J45.20", "Mild intermittent asthma, uncomplicated", "Mild asthma");
                db.Execute("INSERT INTO icd9cm_code_mstr (icd9cm_code_id, description) VALUES ('493.90', 'Asthma, unspecified')");
                db.Execute("UPDATE icd9cm_code_mstr SET nghcc_id = '112', ngrxhcc_id = '229' WHERE icd9cm_code_id = 'J45.909'");
                // Three map rows for one concept: the first ends where the second begins, the
                // third starts later, and empty strings leave an end open.
                db.Execute("INSERT INTO snomed_icd_map (concept_id, icd9cm_code_id, map_eff_date, map_exp_date) VALUES ('195967001', '493.90', '', '20151001'), ('195967001', 'J45.909', '20151001', ''), ('195967001', 'J45.20', '20240101', '')");
                Func<string, string> map = date => string.Join(";", Access().MapSnomedToICD("195967001", date).Select(c => c.ICD + " " + c.NgHccId + " " + c.DiagnosisLibraryId));

                // A date inside the first map's range gets only 493.90. It has no HCC id, which
                // leaves two spaces, and without a practice_misc row the library id is Guid.Empty.
                Assert.Equal("493.90  " + Guid.Empty, map("20140505"));
                // A date after the switch gets J45.909 with the HCC id set by the update above.
                Assert.Equal("J45.909 112 " + Guid.Empty, map("20200505"));
                // An empty date means today, when both later maps hold; J45.20 is listed first.
                Assert.Equal("J45.20  " + Guid.Empty + ";J45.909 112 " + Guid.Empty, map(""));
                // Once the practice names a library and J45.20 is removed from it, only J45.909
                // remains, now carrying the library id. A null date behaves like an empty one.
                db.Execute("INSERT INTO practice_misc (practice_id, diagnosis_code_lib_id) VALUES (@p, @lib)", "@p", ProblemRows.Practice, "@lib", ProblemRows.Library);
                db.Execute("DELETE FROM diagnosis_code_mstr WHERE icd9cm_code_id = 'J45.20'");
                Assert.Equal("J45.909 112 " + ProblemRows.Library, map(null));
            }
        }

        /// <summary>
        /// A diagnosis saved from a mapped problem takes the next priority of its encounter, and
        /// replaces the ICD code the patient's concept was last mapped to.
        /// </summary>
        [Fact]
        public void MappedDiagnosisTakesTheNextPriorityOfItsEncounter()
        {
            using (var db = new TestDatabase())
            {
                Guid encounter, person = ProblemRows.Patient(db, out encounter);
                // The encounter already has a diagnosis at priority 1, so the saved one is
                // expected to get 2.
                db.Execute("INSERT INTO patient_diagnosis (uniq_id, person_id, enc_id, icd9cm_code_id, encounter_dx_priority) VALUES (@id, @person, @enc, 'I10', 1)", "@id", Guid.NewGuid(), "@person", person, "@enc", encounter);
                // An older cross-reference maps the same concept to 493.90; the save is expected
                // to replace it.
                db.Execute("INSERT INTO patient_snomed_icd_xref (uniq_id, person_id, snomed_concept_id, icd_code) VALUES (@id, @person, '195967001', '493.90')", "@id", Guid.NewGuid(), "@person", person);
                var diagnosis = new GalraNo.Contract.ClinicalChart.PatientDiagnosis { UniqueId = Guid.NewGuid(), PersonId = person, EncounterId = encounter, IcdCodeId = "J45.909", Description = "Asthma", SnomedConceptId = "195967001" };

                // SaveMappedSnomedToICD takes a transaction id, so the test opens a transaction
                // around the call and commits it before checking the rows.
                using (var transaction = GalraNo.iFX.Data.SmartTransactionManager.Begin())
                {
                    Assert.Equal(1, Access().SaveMappedSnomedToICD(diagnosis, transaction.Id));
                    transaction.Commit();
                }

                using (var client = db.Client())
                {
                    Assert.Equal(2, client.ExecuteSmartValue("SELECT encounter_dx_priority FROM patient_diagnosis WHERE uniq_id = @id", new GalraNo.Data.SmartParam("@id", diagnosis.UniqueId)).GetInt32());
                    // group_concat over all of the person's cross-references returns only J45.909,
                    // which shows the old row was replaced rather than joined by a second one.
                    Assert.Equal("J45.909", client.ExecuteSmartValue("SELECT group_concat(icd_code) FROM patient_snomed_icd_xref WHERE person_id = @p", new GalraNo.Data.SmartParam("@p", person)).GetString());
                }
            }
        }
    }
}
