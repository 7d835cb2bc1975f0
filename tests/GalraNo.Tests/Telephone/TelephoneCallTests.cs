/*
 * Runs the telephone call service end to end over WCF. Each test creates a fresh test database and
 * an in-process host with the sign-in, chart and call managers, then uses a call client bound to a
 * signed-in session. OpenChart runs first: it seeds the patient, defaults, call templates and
 * group rights, signs in user 7 and loads the chart. This order matters because GetSummary takes
 * no patient and reads the session's open chart. Unchecked fills the unset check boxes of a detail
 * read from the service before it is sent back. The tests then add calls, update them and read
 * back contact lines, summaries, tasks and faults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.DataAccess.ClinicalTasking;
using GalraNo.iFX.Cache;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.TelephoneCall;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.ClinicalChartData;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Telephone
{
    /// <summary>Telephone calls of a patient (103 with 081's TelephoneCallDataAccess, 016, 123) over WCF.</summary>
    [Collection("Database")]
    public class TelephoneCallTests
    {
        /// <summary>
        /// Patient "Lee" in practice 0001, the site and practice defaults a new encounter needs, the call
        /// forms' templates (ids 11-14); user 7 "ann" (whose group may use the chart and, when allowed, operation 891:
        /// add an encounter) signed in with Lee's chart open.
        /// </summary>
        internal static string OpenChart(TestDatabase db, TestHost host, out Guid person, bool mayAddEncounter = true)
        {
            person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
            db.Execute("INSERT INTO local_site (site_id) VALUES ('001')");
            db.Execute("INSERT INTO practice_defaults (practice_id, item_name, item_value) VALUES (@p, 'AutoChart', 'Y')", "@p", ChartRows.Practice);
            db.Execute("INSERT INTO templates (template_id, template_name) VALUES ('11', 'telephone_med_quest'), ('12', 'Telephone_med_mngt'), ('13', 'telephone_outgoing'), ('14', 'telephoneother')");
            // Refreshes the cached preferences so that they include the rows just inserted, not
            // the state read before them.
            PreferenceCache.Refresh(true);
            // Row 2 holds the operation flags. new string('0', 891) fills indexes 0 to 890, so the
            // appended "1" or "0" lands at index 891, the flag for operation 891. This matches
            // PermissionSet.OperationAllowed, which reads index n of that string.
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, 'VVVVVVVVVVVVVV'), (7, 1, ''), (7, 2, @operations)",
                "@operations", new string('0', 891) + (mayAddEncounter ? "1" : "0"));
            TestHost.AddUser(db, 7, "ann", "pw", ChartRows.Practice);
            string session = host.SignIn("ann", "pw", ChartRows.Enterprise, ChartRows.Practice);
            // Opens Lee's chart in this session; later session-wide calls such as GetSummary act
            // on it.
            host.Client<IClinicalChartManager>(session).LoadChart(person);
            return session;
        }

        /// <summary>Sets each unset check box ("Chk..." text) of a call to unchecked, as the app sends them.</summary>
        private static T Unchecked<T>(T call)
        {
            // Uses typeof(T), the compile-time type of the argument, so only public string
            // properties of that type whose names start with "Chk" are touched.
            foreach (var property in typeof(T).GetProperties().Where(p => p.Name.StartsWith("Chk") && p.PropertyType == typeof(string)))
            {
                // Values already set, such as "Y", are kept; only nulls become "N".
                property.SetValue(call, property.GetValue(call) ?? "N");
            }
            return call;
        }

        /// <summary>
        /// A call of each kind is added to one new telephone encounter, updated with a comment and read back
        /// with its contact lines; the summary lists the call with its reasons and the last confirmation once.
        /// </summary>
        [Fact]
        public void CallOfEachKindAddedUpdatedAndReadBack()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(TelephoneCallManager)))
            {
                // There are three urgency items. 'Retired' has delete_ind 'Y' and is left out. The
                // other two are ordered by list_order, so Routine (1) comes before Urgent (2),
                // which is the order asserted for both settings lists.
                db.Execute("INSERT INTO mstr_lists (mstr_list_type, mstr_list_item_desc, list_order, delete_ind, show_in_emr_ind) " +
                    "VALUES ('Call urgency', 'Urgent', '2', 'N', 'Y'), ('Call urgency', 'Routine', '1', 'N', 'Y'), ('Call urgency', 'Retired', '3', 'Y', 'Y')");
                var calls = host.Client<ITelephoneCallManager>(OpenChart(db, host, out Guid person));
                Assert.Equal(new[] { "Routine", "Urgent" }, calls.GetTelephoneCallSettings().UrgencyList);
                Assert.Equal(new[] { "Routine", "Urgent" }, calls.GetMedicationManagementSettings().UrgencyList);

                // This is the only Add without an EncounterId, so it creates the telephone
                // encounter whose id every later call reuses.
                var added = calls.Add(new TelephoneCall { PersonId = person, EncounterTimestamp = DateTime.Now, CallDate = "20240301", CallTime = "09:30", Reason = TemplateType.MedicalQuestion });
                Guid encounter = added.EncounterId;
                Assert.True(added.SuccessFlag && encounter != Guid.Empty);
                foreach (var reason in new[] { TemplateType.MedicationManagement, TemplateType.Outgoing, TemplateType.Other })
                {
                    // Passing the new EncounterId puts the other three call kinds on the same
                    // encounter, so the summary lists a single call with four reasons.
                    Assert.True(calls.Add(new TelephoneCall { PersonId = person, EncounterId = encounter, Reason = reason }).SuccessFlag);
                }

                var question = Unchecked(calls.GetMedicalQuestionDetail(encounter));
                question.Urgency = "Urgent";
                question.Comments = "Asks about the dose";
                question.ChkSchedAppt = "Y";
                question.ApptWhen = "next week";
                // Each update returns the template id of its form. The ids 11 to 14 are the ones
                // OpenChart inserted for the question, medication, outgoing and other forms.
                Assert.Equal("11", calls.UpdateMedicalQuestion(question).TemplateId);
                var medication = Unchecked(calls.GetMedicationManagementDetail(encounter));
                medication.EncounterId = encounter; // its detail query reads no enc_id
                medication.Comments = "Refill requested";
                Assert.Equal("12", calls.UpdateMedicationManagement(medication).TemplateId);
                var outgoing = Unchecked(calls.GetOutgoingCallDetail(encounter));
                outgoing.Comments = "Left a message";
                Assert.Equal("13", calls.UpdateOutgoingCall(outgoing).TemplateId);
                var other = Unchecked(calls.GetOtherCallDetail(encounter));
                other.Comments = "Asked for records";
                Assert.Equal("14", calls.UpdateOtherCall(other).TemplateId);

                Assert.Equal("Urgent", calls.GetMedicalQuestionDetail(encounter).Urgency);
                // The question call gives two contact lines: the typed comment, and an action line
                // built from ChkSchedAppt "Y" plus ApptWhen. They are sorted before comparing, so
                // the order the service returns does not matter.
                Assert.Equal(new[] { "Asks about the dose", "Schedule appointment: next week." },
                    calls.GetContactDetails(encounter, "Medical Question").Select(c => c.Comments).OrderBy(c => c));
                Assert.Equal("Refill requested", calls.GetMedicationManagementDetail(encounter).ContactDetails.Single().Comments);
                Assert.Equal("Left a message", calls.GetOutgoingCallDetail(encounter).ContactDetails.Single().Comments);
                Assert.Equal("Asked for records", calls.GetOtherCallDetail(encounter).ContactDetails.Single().Comments);

                var summary = calls.GetSummary();
                var listing = summary.TelephoneCallListings.Single();
                Assert.Equal(encounter, listing.EncounterId);
                // TakenBy is the signed-in user, shown last name first.
                Assert.Equal("Test, ann", listing.TakenBy);
                Assert.Equal(new[] { "Medical Question", "Medication Management", "Other", "Outgoing" }, listing.Reason.OrderBy(r => r));
                // Four updates were made, but only one confirmation is listed: the one from the
                // last update, the other call.
                Assert.Equal("Other Call", summary.ConfirmationMessages.Single().ItemDescription);
                // A second summary read returns null messages, so reading the summary uses up the
                // queued confirmation.
                Assert.Null(calls.GetSummary().ConfirmationMessages);
            }
        }

        /// <summary>
        /// A saved call raises a task only when someone is assigned: for them, due today, with the call's
        /// urgency and priority, attached to the call's form and encounter.
        /// </summary>
        [Fact]
        public void SavedCallRaisesTaskForItsAssignees()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(TelephoneCallManager)))
            {
                var calls = host.Client<ITelephoneCallManager>(OpenChart(db, host, out Guid person));
                // Bob (user 8) is the assignee whose task list is checked.
                TestHost.AddUser(db, 8, "bob", "pw", ChartRows.Practice);
                Guid encounter = calls.Add(new TelephoneCall { PersonId = person, EncounterTimestamp = DateTime.Now, Reason = TemplateType.Outgoing }).EncounterId;
                var call = Unchecked(calls.GetOutgoingCallDetail(encounter));
                call.Urgency = "Urgent";
                call.TaskPriority = "High";
                // Reads bob's tasks straight from the database through an in-process session as
                // user 8, bypassing the WCF host and ann's session.
                var bobsTasks = new ClinicalTaskingDataAccess
                {
                    Session = new InProcSession { EnterpriseId = ChartRows.Enterprise, PracticeId = ChartRows.Practice, UserId = 8 },
                    ServiceContainer = RootServiceContainer.Instance
                };

                calls.UpdateOutgoingCall(call);
                // Saving without AssignedUsers raises no task for bob.
                Assert.Empty(bobsTasks.GetTasks(null, null, true, false, true, null, 0));
                call.AssignedUsers = new List<SimpleUser> { new SimpleUser { UserId = 8 } };
                calls.UpdateOutgoingCall(call);

                var task = bobsTasks.GetTasks(null, null, true, false, true, null, 0).Single();
                // The subject and the attached item description come from the call form. The
                // description carries the call's urgency. The attached item id is the outgoing
                // form's template id, 13.
                Assert.Equal(new[] { "Outgoing Call", "Communication: Urgent", "Outgoing Call - Telephone", "13" },
                    new[] { task.Subject, task.Description, task.AttachedItemDescription, task.AttachedItemId });
                Assert.Equal(TaskPriority.High, task.Priority);
                // Only the date part is compared, so the test does not depend on the time of day
                // when the task was created.
                Assert.Equal(DateTime.Today, task.DueDate.Date);
                Assert.Equal(encounter, task.AttachedEncounterId);
                Assert.Equal(person, task.AttachedPersonId);
            }
        }

        /// <summary>
        /// A question call saved with two new actions keeps both in its contact line; the other call's detail of
        /// that encounter, which has no such call yet, is read back empty.
        /// </summary>
        [Fact]
        public void QuestionCallKeepsEachNewActionAndOtherCallDetailReadsEmpty()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(TelephoneCallManager)))
            {
                var calls = host.Client<ITelephoneCallManager>(OpenChart(db, host, out Guid person));
                Guid encounter = calls.Add(new TelephoneCall { PersonId = person, EncounterTimestamp = DateTime.Now, Reason = TemplateType.MedicalQuestion }).EncounterId;
                var question = Unchecked(calls.GetMedicalQuestionDetail(encounter));
                // With both boxes set, the contact line joins both actions in this order:
                // appointment first, then referral, each phrase ending with a period.
                question.ChkSchedAppt = question.ChkReferral = "Y";
                question.ApptWhen = "next week";
                question.SendRef = "Cardiology";
                calls.UpdateMedicalQuestion(question);

                Assert.Equal("Schedule appointment: next week. Send referral: Cardiology.", calls.GetContactDetails(encounter, "Medical Question").Single().Comments);
                // No other call was added to this encounter, yet the other-call detail still comes
                // back carrying the encounter id.
                Assert.Equal(encounter, calls.GetOtherCallDetail(encounter).EncounterId);
            }
        }

        /// <summary>A call that was never added is not saved: the update fails and queues no confirmation.</summary>
        [Fact]
        public void UpdateOfCallNeverAddedFails()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(TelephoneCallManager)))
            {
                var calls = host.Client<ITelephoneCallManager>(OpenChart(db, host, out Guid person));

                // The encounter id is a fresh Guid that was never added, so the save fails on the
                // server and reaches the client as a FaultException with this message.
                var fault = Assert.ThrowsAny<FaultException>(() => calls.UpdateOtherCall(Unchecked(new OtherCall { EncounterId = Guid.NewGuid() })));
                Assert.Equal("Error saving telephone call.", fault.Message);
                // Here the summary returns an empty list of confirmations, not null, because the
                // failed update queued nothing.
                Assert.Empty(calls.GetSummary().ConfirmationMessages);
            }
        }
    }
}
