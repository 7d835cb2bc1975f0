/*
 * Exercises the provider sign-off queue through a TestHost that serves the security manager and
 * both queue managers, using rows inserted by QueueRows. The mobile test reads the settings and
 * the summary, then signs off a document. It uses Row to confirm that the document and the history
 * table were written and that the document has left the queue. The tablet test reads the summary
 * per provider and per item type, and pins the answers of the document permission call.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.ProviderApprovalQueue;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;
using ItemType = GalraNo.Contract.ProviderApprovalQueue.ItemType;
using LabPriority = GalraNo.Contract.ProviderApprovalQueue.LabPriority;
using Tablet = GalraNo.Contract.Tablet.ProviderApprovalQueue;

namespace GalraNo.Tests.ApprovalQueue
{
    /// <summary>The sign-off (approval) queue over WCF through the real host framework: mobile (083) and tablet (032).</summary>
    [Collection("Database")]
    public class ApprovalQueueTests
    {
        /// <summary>
        /// The security manager is in the host because SignIn goes through it before any queue
        /// call.
        /// </summary>
        private static readonly Type[] Managers =
        {
            typeof(UserSecurityManager), typeof(GalraNo.Manager.Mobile.ProviderApprovalQueue.ProviderApprovalQueueManager),
            typeof(GalraNo.Manager.Tablet.ProviderApprovalQueue.ProviderApprovalQueueManager)
        };

        private static string Row(TestDatabase db, string sql, Guid id)
        {
            using (var client = db.Client())
            using (var table = new GalraNo.Data.SmartDataTable(sql, client, new GalraNo.Data.SmartParam("@id", id)))
            {
                // Reads every column of every row as a string, joining columns with a space and
                // rows with " | ", so a single row compares as one line.
                return string.Join(" | ", table.Select(r => string.Join(" ", Enumerable.Range(0, r.InnerDataRow.Table.Columns.Count).Select(i => r[i].GetString()))));
            }
        }

        /// <summary>
        /// The queue lists the provider's document and lab order, newest first (the default sort); the lab's
        /// high result makes it abnormal. Accepting the document marks it 'A' and writes its history row, and it leaves the queue.
        /// </summary>
        [Fact]
        public void MobileQueueListsTheRowsAndAcceptingADocumentSignsItOff()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                QueueRows.User(db, QueueRows.AllRights);
                Guid provider = QueueRows.Provider(db, "Avery"), person = QueueRows.Person(db, "Lee");
                Guid letter = QueueRows.Document(db, provider, person, "Letter", new DateTime(2024, 3, 12, 9, 0, 0));
                QueueRows.Lab(db, provider, person, "CBC", new DateTime(2024, 3, 11, 9, 0, 0), "H", "");
                // Two custom rules for user 7, one for documents and one for labs. The settings
                // below return only the document rule.
                db.Execute("INSERT INTO paq_custom_rules (user_id, practice_id, event_type, item_type, action_type) VALUES " +
                           "(7, '0001', 'Sign-off', 'EHR Documents', 'Create ToDo Task'), (7, '0001', 'Accept', 'Labs', 'Launch Template')");
                var queue = host.Client<IProviderApprovalQueueManager>(QueueRows.SignIn(host, provider));

                ProviderApprovalQueueSettings settings = queue.GetSettings();
                Assert.True(settings.AccessInformation.AccessAllowed);
                // Documents may be both accepted and rejected, while lab results get no reject
                // entry at all.
                Assert.True(settings.AcceptAllowed[ItemType.Document] && settings.RejectAllowed[ItemType.Document]);
                Assert.False(settings.RejectAllowed.ContainsKey(ItemType.LabResult));
                Assert.Equal(ItemType.Document, settings.CustomRules.Single().ItemType);

                // Pending lists the newer document before the lab. One high result is enough to
                // put the lab in the abnormal list, even with a normal result beside it.
                QueueItemSummary summary = queue.GetQueueItemSummary(QueueItemType.All);
                Assert.Equal(new[] { "Letter Letter.rtf True", "CBC High: 4 True" },
                    summary.PendingQueueListings.Select(l => string.Join(" ", l.ItemName, l.ItemFile, l.ViewAllowed)));
                Assert.True(summary.PendingQueueListings.Select(l => l.ItemType).SequenceEqual(new[] { ItemType.Document, ItemType.LabResult }));
                // High priority follows from the lab's "H" result.
                Assert.Equal(LabPriority.High, summary.PendingQueueListings.Last().LabPriority);
                Assert.Equal("CBC", summary.AbnormalQueueListings.Single().ItemName);
                Assert.Empty(summary.RejectedQueueListings);

                // The sign-off is filled from the listing as the queue returned it, so the
                // encounter, file, format and creator match the stored document.
                QueueItemListing listing = summary.PendingQueueListings.Single(l => l.UniqueId == letter);
                queue.AcceptDocument(new SignoffInformation
                {
                    ItemId = letter, ItemType = listing.ItemType, ProviderId = provider, PersonId = person, EncounterId = listing.EncounterId,
                    ItemName = listing.ItemName, ItemFile = listing.ItemFile, ItemFormat = listing.Format, AppCreatedBy = listing.AppCreatedBy
                });
                // Status 'A', with modified_by set to user 7, the user who signed in.
                Assert.Equal("A 7", Row(db, "SELECT signoff_status, modified_by FROM patient_documents WHERE document_id = @id", letter));
                // One history row: item type D, action A, a description with the user's name, and
                // the file and format copied from the listing.
                Assert.Equal("D A Accepted by Test, ann Letter.rtf rtf", Row(db, "SELECT item_type, signoff_action, signoff_desc, item_file, item_format FROM paq_signoff_history WHERE item_id = @id", letter));
                // After the sign-off, only the lab remains pending.
                Assert.Equal("CBC", queue.GetQueueItemSummary(QueueItemType.All).PendingQueueListings.Single().ItemName);
            }
        }

        /// <summary>The tablet summary of a provider's queue, with the document view rights of the signed-in user.</summary>
        [Fact]
        public void TabletQueueSummaryAndDocumentPermission()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(Managers))
            {
                // Only positions 5 and 663 are granted, yet the listings below still report
                // ViewAllowed as true.
                QueueRows.User(db, 5, 663);
                // The second provider is not linked to user 7 and has no queue rows.
                Guid provider = QueueRows.Provider(db, "Avery"), blake = QueueRows.Provider(db, "Blake", false), person = QueueRows.Person(db, "Lee");
                QueueRows.Document(db, provider, person, "Letter", new DateTime(2024, 3, 12, 9, 0, 0));
                // Status "R" places this document in the rejected list instead of the pending one.
                QueueRows.Document(db, provider, person, "Old note", new DateTime(2024, 3, 10, 9, 0, 0), "R");
                // A single "LL" result makes the lab abnormal, with the priority text Very High.
                QueueRows.Lab(db, provider, person, "Lipids", new DateTime(2024, 3, 11, 9, 0, 0), "LL");
                var queue = host.Client<Tablet.IProviderApprovalQueueManager>(QueueRows.SignIn(host, provider));

                QueueItemSummary summary = queue.GetQueueItemSummary(provider, QueueItemType.All);
                Assert.Equal(new[] { "Letter Letter.rtf True", "Lipids Very High: 5 True" },
                    summary.PendingQueueListings.Select(l => string.Join(" ", l.ItemName, l.ItemFile, l.ViewAllowed)));
                Assert.Equal("Old note", summary.RejectedQueueListings.Single().ItemName);
                Assert.Equal("Lipids", summary.AbnormalQueueListings.Single().ItemName);
                // The unlinked provider's queue has no abnormal items.
                Assert.Empty(queue.GetQueueItemSummary(blake, QueueItemType.All).AbnormalQueueListings);
                // Filtering on documents leaves only the pending letter.
                Assert.Equal("Letter", queue.GetQueueItemSummary(provider, QueueItemType.Document).PendingQueueListings.Single().ItemName);

                // For these rights, the call answers true for one application name, false for
                // another, and false for a different first argument paired with null.
                Assert.True(queue.GetDocumentPermission(0, "Templates"));
                Assert.False(queue.GetDocumentPermission(0, "Rosetta"));
                Assert.False(queue.GetDocumentPermission(12, null));
            }
        }
    }
}
