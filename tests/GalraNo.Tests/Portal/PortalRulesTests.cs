/*
 * Drives the portal library directly, with no WCF host, through a ClientDatabaseConnection that
 * wraps the test database's client. Setup rows go through testDb, and the library reads and writes
 * through db. Requests and Folder reduce results to ids or subjects, so the assertions compare
 * ordered arrays. The tests cover renewal routing, forwarding, read and handled filtering, the
 * outbox and export; a practice outside the portal; and group messages, drafts, sending and
 * scheduled delivery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.GaldaRel;
using GalraNo.GaldaRel.Communications;
using GalraNo.GaldaRel.Data;
using GalraNo.GaldaRel.Medications;
using GalraNo.GaldaRel.Practice;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Portal
{
    /// <summary>The portal library's rules (GalraNo.GaldaRel) on the stand-in database.</summary>
    [Collection("Database")]
    public class PortalRulesTests
    {
        /// <summary>
        /// The acting user passed to every Save and Export below; its id and practice match user 7
        /// and PortalRows.
        /// </summary>
        private static readonly EmrUser Ann = new EmrUser { Id = "7", EnterpriseId = PortalRows.Enterprise, PracticeId = PortalRows.Practice };

        /// <summary>Users 7 (ann), 8 (bob) and 9 (cal); task group 1 holds bob.</summary>
        private static void Users(TestDatabase db)
        {
            TestHost.AddUser(db, 7, "ann", "pw", PortalRows.Practice);
            TestHost.AddUser(db, 8, "bob", "pw", PortalRows.Practice);
            TestHost.AddUser(db, 9, "cal", "pw", PortalRows.Practice);
            // Task group 1 of the practice, whose only member (added next) is user 8.
            db.Execute("INSERT INTO task_workgroup_mstr (practice_id, workgroup_id, workgroup_name, delete_ind) VALUES (@practice, 1, 'Nurses', 'N')", "@practice", PortalRows.Practice);
            db.Execute("INSERT INTO task_workgroup_user_xref (workgroup_id, user_id) VALUES (1, 8)");
        }

        private static string[] Requests(ClientDatabaseConnection db, string userId, bool includeRead = true, bool includeHandled = false)
        {
            // The user's routing rules for the prescription category decide which requests the
            // collection loads. By default read requests are included and handled ones left out.
            var rules = new UserRoutingRulesCollection(db, userId, PortalRows.PortalPractice, MessageCategories.Prescription);
            return new MedRenewalTransCollection(db, userId, PortalRows.PortalPractice, rules, includeRead, includeHandled).Select(r => r.Id).ToArray();
        }

        private static GaldaRelCommunication Message(string subject, string recipientType, string recipientId)
        {
            // Builds a message from user 7 to exactly one recipient, with a new id, and the
            // subject reused as the recipient's name.
            return new GaldaRelCommunication
            {
                Id = Guid.NewGuid().ToString(), PracticeId = PortalRows.Practice, SenderID = "7", SenderType = "User", Subject = subject,
                Recipients = new List<GaldaRelRecipient> { new GaldaRelRecipient { Id = recipientId, Type = recipientType, Name = subject } }
            };
        }

        private static string[] Folder(ClientDatabaseConnection db, string userId, bool includeRead = true, bool includeAuthored = false)
        {
            // Subjects of the practice items for the user. By default read items are included and
            // the user's own authored items left out.
            return GaldaRelCommunicationsCollection.GetEmrPracticeItemsLightWeight(db, PortalRows.Practice, userId, includeRead, false, includeAuthored).Select(m => m.Subject).ToArray();
        }

        /// <summary>
        /// A request goes to the members of the group its category's rule names, newest first, until it
        /// is forwarded: then only the assignee has it. Read and handled ones are left out when asked;
        /// a handled one is in the outbox and only a handled one is exported.
        /// </summary>
        [Fact]
        public void RenewalRequestsGoByRoutingRulesUntilAssigned()
        {
            using (var testDb = new TestDatabase())
            using (var db = new ClientDatabaseConnection(testDb.Client()))
            {
                Users(testDb);
                // The rule routes to task group 1, so user 8 (a member) sees both requests and
                // user 7 sees none.
                PortalRows.Portal(testDb, "TaskGroup", "1");
                string person = PortalRows.Person(testDb, "Lee");
                string older = PortalRows.Request(testDb, person, new DateTime(2024, 3, 1));
                string newer = PortalRows.Request(testDb, person, new DateTime(2024, 3, 2));
                // Newest first: the 2 March request before the 1 March one.
                Assert.Equal(new[] { newer, older }, Requests(db, "8"));
                Assert.Empty(Requests(db, "7"));

                // Loads the single request by its id alone, with no user or rules.
                MedicationRenewalTransaction forwarded = new MedRenewalTransCollection(db, older).Single();
                forwarded.AssignedTo = "7";
                forwarded.AssignedToType = EmrPrincipalTypes.User;
                // Export fails while the request is unhandled; the same call returns true at the
                // end, after the request is handled.
                Assert.False(forwarded.Export(db, Ann));
                Assert.True(forwarded.Save(db, Ann));
                // Once assigned to user 7, the older request drops out of user 8's list, leaving
                // only the newer one.
                Assert.Equal(new[] { newer }, Requests(db, "8"));
                MedicationRenewalTransaction assigned = new MedRenewalTransCollection(db, "7", PortalRows.PortalPractice,
                    new UserRoutingRulesCollection(db, "7", PortalRows.PortalPractice, MessageCategories.Prescription)).Single();
                Assert.Equal(older + " ann Test", assigned.Id + " " + assigned.RecipientName);

                assigned.ReadWhen = DateTime.UtcNow;
                assigned.HandledWhen = DateTime.UtcNow;
                assigned.Save(db, Ann);
                // Read and handled: it is hidden when read ones are left out, and also with the
                // defaults, which leave out handled ones.
                Assert.Empty(Requests(db, "7", includeRead: false, includeHandled: true));
                Assert.Empty(Requests(db, "7"));
                // Including handled ones brings it back.
                Assert.Equal(new[] { older }, Requests(db, "7", includeHandled: true));
                var rules = new UserRoutingRulesCollection(db, "7", PortalRows.PortalPractice, MessageCategories.Prescription);
                // The handled request shows up in the outbox loaded with user 7's rules.
                Assert.Equal(older, MedRenewalTransCollection.LoadOutbox(db, PortalRows.PortalPractice, rules).Single().Id);
                Assert.True(assigned.Export(db, Ann));
            }
        }

        /// <summary>A practice not in the portal has no portal id, hence no rules and no requests, and is not enabled.</summary>
        [Fact]
        public void PracticeOutsideThePortalHasNoRequests()
        {
            using (var testDb = new TestDatabase())
            using (var db = new ClientDatabaseConnection(testDb.Client()))
            {
                // Practice "0002" has no portal_practice row, so Id stays null. That null is
                // passed on to the rules and requests below.
                var practice = new GaldaRelPractice(db, "0002");
                Assert.Null(practice.Id);
                Assert.False(practice.IsEnabled);
                var rules = new UserRoutingRulesCollection(db, "7", practice.Id, MessageCategories.Prescription);
                Assert.Empty(new MedRenewalTransCollection(db, "7", practice.Id, rules, true, true));
            }
        }

        /// <summary>
        /// A message to a task group reaches its members, each reading it for themselves; a draft reaches
        /// nobody until sent, and a sent message can't be changed; sending needs a recipient; a scheduled
        /// message reaches its recipients on its delivery date.
        /// </summary>
        [Fact]
        public void MessagesReachTheirRecipientsWhenSent()
        {
            using (var testDb = new TestDatabase())
            using (var db = new ClientDatabaseConnection(testDb.Client()))
            {
                Users(testDb);
                GaldaRelCommunication group = Message("To nurses", "TaskGroup", "1");
                Assert.True(group.Save(db, Ann, false));
                // The group message reaches user 8, a member of group 1, but not user 9.
                Assert.Equal(new[] { "To nurses" }, Folder(db, "8"));
                Assert.Empty(Folder(db, "9"));
                GaldaRelCommunication.Load(db, group.Id, "8").MarkRead(db, "8");
                // After user 8 marks it read, it is hidden from user 8 once read items are left
                // out.
                Assert.Empty(Folder(db, "8", includeRead: false));

                GaldaRelCommunication draft = Message("Draft", "User", "9");
                draft.IsDraft = true;
                draft.Save(db, Ann, false);
                // A draft reaches nobody, yet its author still loads it as a draft.
                Assert.Empty(Folder(db, "9"));
                Assert.True(GaldaRelCommunication.Load(db, draft.Id, "7").IsDraft);
                draft.IsDraft = false;
                draft.Save(db, Ann, false);
                Assert.Equal(new[] { "Draft" }, Folder(db, "9"));
                // A third Save of a message already sent throws.
                Assert.Throws<InvalidOperationException>(() => draft.Save(db, Ann, false));
                // With no recipients, Save throws ArgumentException.
                Assert.Throws<ArgumentException>(() => new GaldaRelCommunication { Id = Guid.NewGuid().ToString(), PracticeId = PortalRows.Practice }.Save(db, Ann, false));

                GaldaRelCommunication later = Message("Later", "User", "9");
                later.Save(db, Ann, false);
                // Moving the delivery date a day ahead directly in the table keeps the message
                // from user 9 and marks it scheduled.
                testDb.Execute("UPDATE portal_message SET delivery_date = @when WHERE message_id = @id", "@when", DateTime.UtcNow.AddDays(1), "@id", later.Id);
                Assert.DoesNotContain("Later", Folder(db, "9"));
                Assert.True(GaldaRelCommunication.Load(db, later.Id, "7").IsScheduled);
                // A save with true leaves the message scheduled. The save with false that follows
                // delivers it to user 9.
                later.Save(db, Ann, true);
                Assert.True(GaldaRelCommunication.Load(db, later.Id, "7").IsScheduled);
                later.Save(db, Ann, false);
                Assert.Contains("Later", Folder(db, "9"));
                // Loading an unknown id throws ObjectNotFoundException.
                Assert.Throws<ObjectNotFoundException>(() => GaldaRelCommunication.Load(db, "no-such-message", "7"));
            }
        }
    }
}
