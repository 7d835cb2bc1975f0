/*
 * Drives the portal and notifications managers through client proxies that a TestHost serves, each
 * test on its own TestDatabase. A test seeds rows with TestHost.AddUser, PortalRows and QueueRows
 * helpers or with raw SQL. It then signs ann in to get a session string and opens typed clients
 * with that session. The assertions check the values the services return and, where needed, rows
 * read straight from the database. Tests in the same xUnit collection run one at a time, not in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.Notifications;
using GalraNo.Contract.Mobile.PatientPortal;
using GalraNo.Manager.Mobile.Notifications;
using GalraNo.Manager.Mobile.PatientPortal;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.ApprovalQueue;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Portal
{
    /// <summary>Portal messages and renewal requests (140) and notifications (027) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class PortalTests
    {
        /// <summary>
        /// These are the managers the host serves here; user security is among them because every
        /// test signs in before calling the portal or notifications services.
        /// </summary>
        private static readonly Type[] Managers = { typeof(UserSecurityManager), typeof(PatientPortalManager), typeof(NotificationsManager) };

        /// <summary>
        /// Builds a recipient of type Patient whose Id is the person id string; the Name given here
        /// is what the outbox later returns as RecipientName.
        /// </summary>
        private static GaldaRelUser Patient(string person)
        {
            return new GaldaRelUser { Id = person, Type = "Patient", Name = "Lee, Pat" };
        }

        /// <summary>
        /// A message ann sends to a patient shows in her outbox, not her inbox, and in full with its
        /// recipient; to add it to the chart she would need the right to add encounters.
        /// </summary>
        [Fact]
        public void SentMessageShowsInTheOutbox()
        {
            // The database is declared before the host, so the host is disposed first, while the
            // database still exists.
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                // Ann is user 7, and that id reappears as SenderId in the outbox check below.
                TestHost.AddUser(db, 7, "ann", "enc-pw", PortalRows.Practice);
                string person = PortalRows.Person(db, "Lee");
                // SignIn returns the session string, and the portal client is opened with it so
                // that its calls are made as ann.
                var portal = host.Client<IPatientPortalManager>(host.SignIn("ann", "enc-pw", PortalRows.Enterprise, PortalRows.Practice));

                // AddToChart starts true, so the first send is expected to be refused for lack of
                // the right to add encounters.
                var message = new NewMessage { Subject = "Lab results", Body = "All normal.", PatientId = new Guid(person), ToList = new List<GaldaRelUser> { Patient(person) }, AddToChart = true };
                // The refusal reaches the client as a FaultException, and its exact Message text
                // is part of what is tested.
                Assert.Equal("You do not have permission to add patient encounters.", Assert.ThrowsAny<FaultException>(() => portal.SendMessage(message)).Message);
                // The same message object is sent again with the chart step turned off.
                message.AddToChart = false;
                Assert.True(portal.SendMessage(message));

                // Single also proves that exactly one outbox entry exists, so the refused first
                // send left nothing behind.
                MessageListing sent = portal.GetOutboxItems().Messages.Single();
                // Joining the fields into one string makes a failure show all three values at
                // once.
                Assert.Equal("Lab results to Lee, Pat from 7", sent.Subject + " to " + sent.RecipientName + " from " + sent.SenderId);
                // The sender's own inbox stays empty, because the only recipient is the patient.
                Assert.Empty(portal.GetInboxItems().Messages);
                // The detail is looked up by the listing's UniqueId, passed as a string.
                MessageDetail detail = portal.GetMessageDetail(sent.UniqueId.ToString());
                // The body, the patient and the recipient's Type and Id come back as they were
                // sent.
                Assert.Equal(new[] { "All normal.", person, "Patient " + person }, new[] { detail.Body, detail.PatientId, detail.ToList.Single().Type + " " + detail.ToList.Single().Id });
            }
        }

        /// <summary>
        /// A patient's renewal request routed to ann: answering it approves one medication and denies
        /// the other, marks it handled with the answer as a comment, moves it to the outbox and exports it.
        /// </summary>
        [Fact]
        public void AnsweredRenewalRequestChangesStatus()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", PortalRows.Practice);
                // PortalRows.Portal is called before any renewal request is added, here and in the
                // notifications test.
                PortalRows.Portal(db);
                string person = PortalRows.Person(db, "Lee");
                // One request covers two medications of the same person, and Request returns its
                // id as a string for the lookups below.
                string request = PortalRows.Request(db, person, new DateTime(2024, 3, 12, 9, 0, 0),
                    PortalRows.Medication(db, person, "Lisinopril 10 mg"), PortalRows.Medication(db, person, "Metformin 500 mg"));
                var portal = host.Client<IPatientPortalManager>(host.SignIn("ann", "enc-pw", PortalRows.Enterprise, PortalRows.Practice));

                // A fresh request is listed in the prescription inbox with HandledWhen still null.
                PrescriptionListing listed = portal.GetPrescriptionInboxItems().Prescriptions.Single();
                Assert.Equal(new object[] { request, "Refills", "Lee", null }, new object[] { listed.Id.ToString(), listed.Category, listed.PatientLastName, listed.HandledWhen });
                // Both medications start Active; medications[0] is the lisinopril, which the
                // response below approves.
                List<MedicationRequest> medications = portal.GetPrescriptionDetail(request).MedicationRequests;
                Assert.Equal("Lisinopril 10 mg Active, Metformin 500 mg Active", string.Join(", ", medications.Select(m => m.MedicationName + " " + m.Status)));

                // Only the lisinopril id is in ApprovedMedRequestIds, and the test expects the
                // medication left out to end up Denied rather than staying Active.
                Assert.True(portal.RespondToRequest(new RequestResponse
                {
                    RequestId = listed.Id, PatientId = new Guid(person), ApprovedMedRequestIds = new List<string> { medications[0].Id },
                    ResponseNote = new GaldaRelNote { Text = "Renewed the lisinopril.", CreatedByFirstName = "Ann", CreatedByLastName = "Avery" }
                }));

                PrescriptionDetail answered = portal.GetPrescriptionDetail(request);
                Assert.Equal("Lisinopril 10 mg Active, Metformin 500 mg Denied", string.Join(", ", answered.MedicationRequests.Select(m => m.MedicationName + " " + m.Status)));
                Assert.NotNull(answered.HandledWhen);
                // StartsWith is used because Comments may hold more text after the note.
                Assert.StartsWith("Renewed the lisinopril.", answered.Comments);
                // Once answered, the request is listed in the prescription outbox.
                Assert.Equal(request, portal.GetPrescriptionOutboxItems().Prescriptions.Single().Id.ToString());
                using (var client = db.Client())
                {
                    // exported_when is read directly from portal_renewal_request; a non-null value
                    // means the answered request was exported.
                    Assert.False(client.ExecuteSmartValue("SELECT exported_when FROM portal_renewal_request WHERE request_id = @id", new GalraNo.Data.SmartParam("@id", request)).IsNull);
                }
            }
        }

        /// <summary>
        /// Ann's notifications count her unread portal message, unread renewal request, open task and
        /// pending queue document; once she reads the message it no longer counts.
        /// </summary>
        [Fact]
        public void NotificationsCountWhatIsNew()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                // Creates the user with all queue rights; the notifications below are asked for
                // user 7.
                QueueRows.User(db, QueueRows.AllRights);
                Guid provider = QueueRows.Provider(db, "Avery");
                // Provider queues are switched on so the approval-queue count below has a queued
                // document to count.
                db.Execute("INSERT INTO system_information (item_name, item_value) VALUES ('EnableProviderQueues', 'Y')");
                db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 1, @dam)", "@dam", new string('0', 663) + "V");
                // The caches are refreshed after rows are inserted, so the services read the new
                // settings rather than values loaded earlier.
                GalraNo.iFX.Cache.ListCache.Refresh();
                GalraNo.iFX.Cache.PreferenceCache.Refresh(true);
                string person = PortalRows.Person(db, "Lee");
                QueueRows.Document(db, provider, new Guid(person), "Letter", new DateTime(2024, 3, 12, 9, 0, 0));
                PortalRows.Portal(db);
                PortalRows.Request(db, person, new DateTime(2024, 3, 11, 9, 0, 0), PortalRows.Medication(db, person, "Lisinopril 10 mg"));
                // Adds one open task (task_completed '0') with a known create time, which
                // Task.LatestTimestamp is checked against below.
                db.Execute("INSERT INTO user_todo_list (enterprise_id, practice_id, user_id, task_id, task_priority, task_due_date, task_subj, task_completed, created_by, modified_by, create_timestamp, modify_timestamp)"
                    + " VALUES (@enterprise, @practice, 7, 'task-1', 1, '2024-03-20 00:00:00', 'Call back Lee', '0', 7, 7, '2024-03-10 09:00:00', '2024-03-10 09:00:00')",
                    "@enterprise", PortalRows.Enterprise, "@practice", PortalRows.Practice);
                string session = host.SignIn("ann", "enc-pw", PortalRows.Enterprise, PortalRows.Practice);
                var portal = host.Client<IPatientPortalManager>(session);
                // A message from ann to herself (User 7) puts one unread item in her own inbox.
                portal.SendMessage(new NewMessage { Subject = "Note to self", ToList = new List<GaldaRelUser> { new GaldaRelUser { Id = "7", Type = "User", Name = "Avery, Ann" } } });
                var notifications = host.Client<INotificationsManager>(session);
                // Notifications are requested for each user by user id, enterprise and practice.
                var ann = new[] { new UserInfo { UserId = 7, EnterpriseId = PortalRows.Enterprise, PracticeId = PortalRows.Practice } };

                UserNotification counts = notifications.GetNotifications(ann).Single();
                // Each count is 1: the self-sent message, the renewal request, the task and the
                // queued document.
                Assert.Equal("1 1 1 1", string.Join(" ", counts.Inbox.Count, counts.PrescriptionInbox.Count, counts.Task.Count, counts.ProviderApprovalQueue.Count));
                Assert.Equal(new DateTime(2024, 3, 10, 9, 0, 0), counts.Task.LatestTimestamp);

                // Opening the message detail marks it read, after which Inbox comes back null
                // rather than as a zero count.
                portal.GetMessageDetail(portal.GetInboxItems().Messages.Single().UniqueId.ToString());
                Assert.Null(notifications.GetNotifications(ann).Single().Inbox);
            }
        }
    }
}
