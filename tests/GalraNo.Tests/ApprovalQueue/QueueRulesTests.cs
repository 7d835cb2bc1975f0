/*
 * Tests the provider approval queue's rules at three layers, each test on its own TestDatabase.
 * Reject and reassign are checked on the data access object directly. Access checks go through the
 * engine with freshly refreshed caches. Rights and sign-off comments are checked through the
 * manager over a TestHost client. Every test seeds rows through the QueueRows helpers, acts, then
 * reads tables back through Rows, which flattens a query into one string so a whole table can be
 * compared in a single Assert.Equal.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.ProviderApprovalQueue;
using GalraNo.DataAccess.ProviderApprovalQueue;
using GalraNo.Engine.Mobile.ProviderApprovalQueue;
using GalraNo.iFX.Cache;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;
using ItemType = GalraNo.Contract.ProviderApprovalQueue.ItemType;
using Reason = GalraNo.Contract.Mobile.ProviderApprovalQueue.AccessInformation.ReasonDeniedType;
using SignoffInformation = GalraNo.Contract.ProviderApprovalQueue.SignoffInformation;

namespace GalraNo.Tests.ApprovalQueue
{
    /// <summary>The queue's rules: sign-off changes (061), access (079) and the manager's rights (083).</summary>
    [Collection("Database")]
    public class QueueRulesTests
    {
        /// <summary>
        /// Flattens the rows of sql into one string, joining a row's columns with a space and rows
        /// with " | ". Two rows of (P, id) read "P id | P id". An empty result gives "", which the
        /// tests use to assert that a table holds no rows.
        /// </summary>
        private static string Rows(TestDatabase db, string sql)
        {
            using (var client = db.Client())
            using (var table = new GalraNo.Data.SmartDataTable(sql, client))
            {
                // The column count comes from the row's underlying DataTable, so every selected
                // column is printed in select order, including with SELECT *. The string is built
                // inside the using blocks, so the rows are read before the table and client are
                // disposed.
                return string.Join(" | ", table.Select(r => string.Join(" ", Enumerable.Range(0, r.InnerDataRow.Table.Columns.Count).Select(i => r[i].GetString()))));
            }
        }

        /// <summary>
        /// Rejecting marks the item 'R'; reassigning puts it back to 'P' for the new provider (history 'E');
        /// a lab order cannot be rejected and gets no history row.
        /// </summary>
        [Fact]
        public void RejectAndReassignChangeTheItemAndItsHistoryButLabsAreNeverRejected()
        {
            using (var db = new TestDatabase())
            {
                Guid avery = QueueRows.Provider(db, "Avery"), blake = QueueRows.Provider(db, "Blake", false), person = QueueRows.Person(db, "Lee");
                Guid letter = QueueRows.Document(db, avery, person, "Letter", new DateTime(2024, 3, 12));
                Guid lab = QueueRows.Lab(db, avery, person, "CBC", new DateTime(2024, 3, 12), "");
                // The image row is written by hand with status 'P' and queued for Avery, so the
                // reassign below has a pending image to move.
                Guid image = Guid.NewGuid();
                db.Execute("INSERT INTO patient_images (enterprise_id, practice_id, person_id, image_id, image_desc, signoff_status, paq_provider_id) VALUES ('00001', '0001', @person, @id, 'X-ray', 'P', @provider)",
                    "@person", person, "@id", image, "@provider", avery);
                // Built for the test enterprise and practice, user "7" and a time zone id. The
                // document is rejected and the image reassigned before the lab is tried.
                var dataAccess = new ProviderApprovalQueueDataAccess(QueueRows.Enterprise, QueueRows.Practice, "7", "America/New_York");

                // The user name passed here reappears in the history text as "Rejected by Ann
                // Test".
                dataAccess.RejectItem(new SignoffInformation { ItemId = letter, ItemType = ItemType.Document, UserName = "Ann Test", ProviderId = avery });
                // Reassign carries the old provider, the new provider id and a display name. The
                // history description repeats that display name verbatim.
                dataAccess.ReassignItem(new SignoffInformation { ItemId = image, ItemType = ItemType.Image, ProviderId = avery, ReassignedProviderId = blake, ReassignedToProviderName = "Blake, Sam MD" });
                // The lab reject must throw ArgumentException with exactly this message. The
                // asserts below show it wrote nothing: lab_nor reads Complete and no lab history
                // row exists.
                Assert.Equal("Lab orders may not be rejected",
                    Assert.Throws<ArgumentException>(() => dataAccess.RejectItem(new SignoffInformation { ItemId = lab, ItemType = ItemType.LabResult })).Message);

                // The rejected letter is marked 'R' but stays queued for Avery. Only the
                // reassigned image changes provider.
                Assert.Equal("R " + avery, Rows(db, "SELECT signoff_status, paq_provider_id FROM patient_documents"));
                Assert.Equal("P " + blake, Rows(db, "SELECT signoff_status, paq_provider_id FROM patient_images"));
                Assert.Equal("Complete", Rows(db, "SELECT ngn_status FROM lab_nor"));
                // Ordering by signoff_action descending puts 'R' before 'E', so the rows compare
                // in a fixed order. The item_type values are 'D' for the document and 'I' for the
                // image, and there are exactly two rows.
                Assert.Equal("D R Rejected by Ann Test | I E Reassigned to Blake, Sam MD",
                    Rows(db, "SELECT item_type, signoff_action, signoff_desc FROM paq_signoff_history ORDER BY signoff_action DESC"));
            }
        }

        /// <summary>The first failing access rule names the reason, and a user denied access sees an empty queue.</summary>
        [Fact]
        public void AccessIsDeniedByTheFirstFailingRule()
        {
            using (var db = new TestDatabase())
            {
                Guid avery = QueueRows.Provider(db, "Avery");
                QueueRows.Document(db, avery, QueueRows.Person(db, "Lee"), "Letter", new DateTime(2024, 3, 12));
                // Engine with an in-process session for user 7 in the test enterprise and
                // practice, resolving its services from the root container.
                var engine = new ProviderApprovalQueueEngine
                {
                    Session = new InProcSession { EnterpriseId = QueueRows.Enterprise, PracticeId = QueueRows.Practice, UserId = 7 },
                    ServiceContainer = RootServiceContainer.Instance
                };
                // Refreshes the list and preference caches before every check so it reads the rows
                // changed since the previous call. Returns null when access is allowed and the
                // denial reason otherwise.
                Func<Reason?> denied = () =>
                {
                    ListCache.Refresh();
                    PreferenceCache.Refresh(true);
                    AccessInformation access = engine.GetAccessInformation();
                    return access.AccessAllowed ? (Reason?)null : access.ReasonDenied;
                };
                // Baseline: access is allowed and the one seeded letter is pending under All.
                // Nothing is pending under LabResult, since no lab was seeded here.
                Assert.Null(denied());
                Assert.Single(engine.GetPendingItemsLimit(QueueItemType.All, 0));
                Assert.Empty(engine.GetPendingItemsLimit(QueueItemType.LabResult, 0));

                // Each step breaks one more rule while keeping the earlier breaks. The reason
                // reported therefore shows which rule is tested first. With the provider disabled
                // and the link expired, the answer is ProviderLinkExpired, and with the link gone
                // it is UserNotLinkedToProvider. With the system flag off it is PaqUseNotAllowed.
                // So the order is: system flag, link, link expiry, provider flag.
                db.Execute("UPDATE provider_practice_mstr SET enable_paq_ind = 'N'");
                Assert.Equal(Reason.PaqDisabledForLinkedProvider, denied());
                // An end date of yesterday makes the user's provider link already ended as of
                // today.
                db.Execute("UPDATE user_provider_xref SET end_date = @end", "@end", DateTime.Today.AddDays(-1));
                Assert.Equal(Reason.ProviderLinkExpired, denied());
                db.Execute("DELETE FROM user_provider_xref");
                Assert.Equal(Reason.UserNotLinkedToProvider, denied());
                db.Execute("UPDATE system_information SET item_value = 'N' WHERE item_name = 'AllowProviderApprovalQueue'");
                Assert.Equal(Reason.PaqUseNotAllowed, denied());
                // The same query that returned one item now returns none, although the letter row
                // itself is unchanged.
                Assert.Empty(engine.GetPendingItemsLimit(QueueItemType.All, 0));
            }
        }
        /// <summary>
        /// Without the reject right a reject does nothing; a document whose name carries a permission
        /// position the user lacks is listed but not viewable.
        /// </summary>
        [Fact]
        public void TheManagerActsOnlyOnTheUsersRights()
        {
            // The host serves the user security manager, used for signing in, next to the approval
            // queue manager under test.
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(GalraNo.Manager.Mobile.UserSecurity.UserSecurityManager), typeof(GalraNo.Manager.Mobile.ProviderApprovalQueue.ProviderApprovalQueueManager)))
            {
                // The rights given here include neither rejecting documents nor position 12 below,
                // as the asserts on the settings and on ViewAllowed show.
                QueueRows.User(db, 13, 20, 663);
                Guid avery = QueueRows.Provider(db, "Avery"), person = QueueRows.Person(db, "Lee");
                Guid letter = QueueRows.Document(db, avery, person, "Letter", new DateTime(2024, 3, 12));
                QueueRows.Document(db, avery, person, "Psych note", new DateTime(2024, 3, 11));
                // A 'D' security item whose description equals the second document's name ties
                // that document to permission position 12.
                db.Execute("INSERT INTO security_items (description, item_type, perm_pos, delete_ind) VALUES ('Psych note', 'D', 12, 'N')");
                var queue = host.Client<IProviderApprovalQueueManager>(QueueRows.SignIn(host, avery));

                // Both documents are listed, in this order, but only the letter may be viewed.
                Assert.Equal(new[] { "Letter True", "Psych note False" },
                    queue.GetQueueItemSummary(QueueItemType.All).PendingQueueListings.Select(l => l.ItemName + " " + l.ViewAllowed));
                Assert.False(queue.GetSettings().RejectAllowed[ItemType.Document]);
                // The reject is sent despite RejectAllowed being false. It does not throw, yet
                // changes nothing: both documents stay 'P' and no history row exists.
                queue.RejectDocument(new GalraNo.Contract.Mobile.ProviderApprovalQueue.SignoffInformation { ItemId = letter, ItemType = ItemType.Document, ProviderId = avery });
                Assert.Equal("P | P", Rows(db, "SELECT signoff_status FROM patient_documents"));
                Assert.Equal("", Rows(db, "SELECT * FROM paq_signoff_history"));
            }
        }

        /// <summary>Comments come back newest first; a lab's go to its own table; a note too long for the item is refused (3999).</summary>
        [Fact]
        public void SignOffCommentsAreKeptPerItem()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(GalraNo.Manager.Mobile.UserSecurity.UserSecurityManager), typeof(GalraNo.Manager.Mobile.ProviderApprovalQueue.ProviderApprovalQueueManager)))
            {
                // This user has every right in AllRights, so none of the calls below is held back
                // by permissions.
                QueueRows.User(db, QueueRows.AllRights);
                Guid avery = QueueRows.Provider(db, "Avery"), person = QueueRows.Person(db, "Lee");
                Guid letter = QueueRows.Document(db, avery, person, "Letter", new DateTime(2024, 3, 12));
                Guid lab = QueueRows.Lab(db, avery, person, "CBC", new DateTime(2024, 3, 12), "");
                var queue = host.Client<IProviderApprovalQueueManager>(QueueRows.SignIn(host, avery));

                // A stored comment returns 0. NoteTextLength is passed alongside the text and here
                // equals its length, 4 for "Seen".
                Assert.Equal(0, queue.AddSignOffComment(letter, new SignOffComment { NoteText = "Seen", NoteTextLength = 4 }, ItemType.Document));
                Assert.Equal(0, queue.AddSignOffComment(letter, new SignOffComment { NoteText = "Call patient", NoteTextLength = 12 }, ItemType.Document));
                Assert.Equal(0, queue.AddSignOffComment(lab, new SignOffComment { NoteText = "Normal", NoteTextLength = 6 }, ItemType.LabResult));
                // A 3990-character note on a letter that already holds two notes returns 3999
                // instead of 0. The read below lists only the two earlier notes, so it was not
                // stored.
                Assert.Equal(3999, queue.AddSignOffComment(letter, new SignOffComment { NoteText = new string('x', 3990), NoteTextLength = 3990 }, ItemType.Document));

                // Newest first: "Call patient", added after "Seen", comes back first. The author
                // is shown as "Test, ann".
                Assert.Equal(new[] { "Test, ann: Call patient", "Test, ann: Seen" }, queue.GetSignoffComments(letter).Select(c => c.AuthorName + ": " + c.NoteText));
                Assert.Equal("Test, ann: Normal", queue.GetSignoffComments(lab).Select(c => c.AuthorName + ": " + c.NoteText).Single());
                // signoff_queue holds a single row, for the letter with type 'D', although the
                // letter got two comments. The lab's comment added no row here.
                Assert.Equal(letter + " D", Rows(db, "SELECT item_key, item_type FROM signoff_queue"));
            }
        }
    }
}
