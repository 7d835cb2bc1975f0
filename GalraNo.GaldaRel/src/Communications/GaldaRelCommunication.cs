/*
 * Maps portal messages to and from the portal_message tables. It can load one message with its
 * recipients and attachments, mark it read for a user, save a draft or a sent message, and list
 * the messages in a user's folders. Read and deleted state comes from a LEFT JOIN on
 * portal_message_state for one user, so the same message row carries each viewer's own flags, and
 * both Load and the listing need that user's id. Save replaces a stored draft or scheduled message
 * by deleting its recipient, attachment and message rows and then inserting all of them again. The
 * listing matches recipients through Principal.Is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalraNo.GaldaRel.Data;
using GalraNo.GaldaRel.Documents;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.GaldaRel.Communications
{
    /// <summary>
    /// A secure message of the portal in an EHR practice. A message is received by the principals
    /// it is addressed to (users, and the members of task and security groups) once it is sent and
    /// its delivery date, if any, has come; it belongs to its author's folders (sent, drafts,
    /// scheduled). Read and deleted are each user's own (portal_message_state).
    /// </summary>
    public class GaldaRelCommunication : GaldaRelEntity
    {
        [Column("message_id")] public string Id { get; set; }
        [Column("practice_id")] public string PracticeId { get; set; }
        [Column("sender_id")] public string SenderID { get; set; }
        [Column("sender_type")] public string SenderType { get; set; }
        [Column("sender_name")] public string SenderName { get; set; }
        [Column("provider_id")] public string ProviderId { get; set; }
        [Column("location_id")] public string LocationId { get; set; }
        [Column("subject")] public string Subject { get; set; }
        [Column("body")] public string Body { get; set; }
        [Column("category")] public string Category { get; set; }
        /// <summary>
        /// Save writes these flags through Yn as 'Y' or 'N'.
        /// </summary>
        [Column("high_priority_ind")] public bool HighPriority { get; set; }
        [Column("read_receipt_ind")] public bool ReadReceiptRequested { get; set; }
        [Column("unread_notify_ind")] public bool UnreadNotificationRequested { get; set; }
        [Column("unread_notify_interval")] public int UnreadNotificationInterval { get; set; }
        [Column("person_id")] public string PatientId { get; set; }
        [Column("enc_id")] public string EncounterId { get; set; }
        [Column("parent_id")] public string ParentId { get; set; }
        [Column("clinically_relevant_ind")] public bool ClinicallyRelevant { get; set; }
        [Column("draft_ind")] public bool IsDraft { get; set; }
        /// <summary>
        /// Save sets this to the UTC time of the save for a sent message, and to null for a draft.
        /// </summary>
        [Column("sent_when", CustomConverter = true)] public DateTime? SentWhen { get; set; }
        /// <summary>
        /// Null means the message is received at SentWhen; a future value keeps it out of
        /// recipients' listings until that time passes.
        /// </summary>
        [Column("delivery_date", CustomConverter = true)] public DateTime? DeliveryDate { get; set; }
        /// <summary>
        /// Save compares the string form of this with user.Id and fills it from int.Parse(user.Id),
        /// so user ids are expected to be numeric.
        /// </summary>
        [Column("created_by")] public int CreatedBy { get; set; }

        /// <summary>When the reading user read it (none when unread).</summary>
        [Column("read_when", CustomConverter = true)] public DateTime? ReadWhen { get; set; }

        /// <summary>Whether the reading user deleted it.</summary>
        [Column("deleted_ind")] public bool IsDeleted { get; set; }

        /// <summary>
        /// Null until Load or LoadRecipients runs. Save treats null as empty, but a message that is
        /// not a draft needs at least one recipient.
        /// </summary>
        public List<GaldaRelRecipient> Recipients { get; set; }
        public List<GaldaRelAttachment> Attachments { get; set; }

        public bool HasBeenRead
        {
            // ReadWhen comes from the loading user's state row, so a missing row or a null
            // read_when reads as unread for that user only.
            get { return ReadWhen.HasValue; }
        }

        public DateTime? ReceivedWhen
        {
            // The delivery date wins over the sent time. A message sent at 09:00 for delivery at
            // 14:00 is received at 14:00; a draft with neither value gives null.
            get { return DeliveryDate ?? SentWhen; }
        }

        /// <summary>Sent, with a delivery date still to come.</summary>
        public bool IsScheduled
        {
            // A null DeliveryDate makes the lifted comparison false, so a sent message with no
            // delivery date is not scheduled. It is compared with UtcNow because Save stores UTC
            // times.
            get { return !IsDraft && SentWhen.HasValue && DeliveryDate > DateTime.UtcNow; }
        }

        /// <summary>The message with its recipients and attachments, read and deleted as the user has them.</summary>
        public static GaldaRelCommunication Load(ClientDatabaseConnection db, string messageId, string userId)
        {
            // The LEFT JOIN keeps the message when the user has no state row, in which case
            // read_when and deleted_ind come back null.
            GaldaRelCommunication message = db.Load<GaldaRelCommunication>("SELECT m.*, s.read_when, s.deleted_ind FROM portal_message m"
                + " LEFT JOIN portal_message_state s ON s.message_id = m.message_id AND s.user_id = @user WHERE m.message_id = @id",
                "@id", messageId, "@user", userId).FirstOrDefault();
            // An unknown id throws instead of returning null, so callers never receive an empty
            // message.
            if (message == null)
            {
                throw new ObjectNotFoundException("No portal message has the id " + messageId + ".");
            }
            message.LoadRecipients(db);
            // Attachments flagged 'Y' are left out, and a null delete_ind counts as not deleted.
            message.Attachments = db.Load<GaldaRelAttachment>("SELECT * FROM portal_message_attachment WHERE message_id = @id AND (delete_ind IS NULL OR delete_ind <> 'Y')", "@id", messageId);
            return message;
        }

        public void LoadRecipients(ClientDatabaseConnection db)
        {
            // Uses the Id already set on this object, with recipients ordered by name.
            Recipients = db.Load<GaldaRelRecipient>("SELECT * FROM portal_message_recipient WHERE message_id = @id ORDER BY recipient_name", "@id", Id);
        }

        /// <summary>Records that the user has read the message (the first reading stays).</summary>
        public void MarkRead(ClientDatabaseConnection db, string userId)
        {
            DateTime now = DateTime.UtcNow;
            // Inserts the state row only if it is missing, with deleted_ind 'N'. The UPDATE below
            // needs that row; without it a first reading would change nothing.
            db.Execute("INSERT INTO portal_message_state (message_id, user_id, deleted_ind) SELECT @id, @user, 'N'"
                + " WHERE NOT EXISTS (SELECT 1 FROM portal_message_state WHERE message_id = @id AND user_id = @user)", "@id", Id, "@user", userId);
            // The read_when IS NULL condition keeps the first reading time when the message is
            // read again.
            db.Execute("UPDATE portal_message_state SET read_when = @now WHERE message_id = @id AND user_id = @user AND read_when IS NULL",
                "@id", Id, "@user", userId, "@now", now);
            // Matches the database in memory: an existing ReadWhen is kept and only an empty one
            // takes now.
            ReadWhen = ReadWhen ?? now;
        }

        /// <summary>
        /// Stores the message as the user's (a draft, or sent now) with its recipients and attachments.
        /// A message of the same id may only be the user's own draft or scheduled message, which this
        /// replaces; keepSchedule keeps a scheduled message's delivery date, else it is delivered now.
        /// A message sent needs a recipient.
        /// </summary>
        public bool Save(ClientDatabaseConnection db, EmrUser user, bool keepSchedule)
        {
            // This check runs before any database access, so a sent message with no recipients
            // leaves the stored rows untouched.
            if (!IsDraft && (Recipients == null || Recipients.Count == 0))
            {
                throw new ArgumentException("A message needs at least one recipient.");
            }
            // Reads only the columns needed to decide whether the stored row may be replaced.
            GaldaRelCommunication stored = db.Load<GaldaRelCommunication>("SELECT message_id, draft_ind, sent_when, delivery_date, created_by FROM portal_message WHERE message_id = @id",
                "@id", Id).FirstOrDefault();
            if (stored != null)
            {
                // Refuses when another user created the stored message, or when it is neither a
                // draft nor still scheduled. For example, a message sent yesterday with no
                // delivery date throws, while the same user's message due tomorrow is replaced.
                if (stored.CreatedBy.ToString() != user.Id || !(stored.IsDraft || stored.IsScheduled))
                {
                    throw new InvalidOperationException("The portal message " + Id + " has been sent; it can't be changed.");
                }
                // Child rows are removed before the message row. The insert below then writes the
                // whole message again rather than updating it.
                foreach (string table in new[] { "portal_message_recipient", "portal_message_attachment", "portal_message" })
                {
                    db.Execute("DELETE FROM " + table + " WHERE message_id = @id", "@id", Id);
                }
            }
            DateTime now = DateTime.UtcNow;
            // A sent message gets a fresh sent time on every save, including when a scheduled
            // message is replaced.
            SentWhen = IsDraft ? (DateTime?)null : now;
            // The old delivery date survives only when sending with keepSchedule and the stored
            // message was still scheduled. A stored message due Friday keeps Friday; with
            // keepSchedule false it gets null and is received at once. Drafts never keep a
            // delivery date.
            DeliveryDate = !IsDraft && keepSchedule && stored != null && stored.IsScheduled ? stored.DeliveryDate : null;
            CreatedBy = int.Parse(user.Id);
            db.Execute("INSERT INTO portal_message (message_id, practice_id, sender_id, sender_type, sender_name, provider_id, location_id, subject, body, category,"
                + " high_priority_ind, read_receipt_ind, unread_notify_ind, unread_notify_interval, person_id, enc_id, parent_id, clinically_relevant_ind, draft_ind, sent_when,"
                + " delivery_date, created_by, create_timestamp) VALUES (@id, @practice, @sender, @sender_type, @sender_name, @provider, @location, @subject, @body, @category, @priority,"
                + " @receipt, @notify, @interval, @person, @enc, @parent, @relevant, @draft, @sent, @delivery, @user, @now)",
                "@id", Id, "@practice", PracticeId, "@sender", SenderID, "@sender_type", SenderType, "@sender_name", SenderName, "@provider", ProviderId, "@location", LocationId, "@subject", Subject,
                "@body", Body, "@category", Category, "@priority", ClientDatabaseConnection.Yn(HighPriority), "@receipt", ClientDatabaseConnection.Yn(ReadReceiptRequested),
                "@notify", ClientDatabaseConnection.Yn(UnreadNotificationRequested), "@interval", UnreadNotificationInterval, "@person", PatientId,
                "@enc", EncounterId, "@parent", ParentId, "@relevant", ClientDatabaseConnection.Yn(ClinicallyRelevant), "@draft", ClientDatabaseConnection.Yn(IsDraft),
                "@sent", SentWhen, "@delivery", DeliveryDate, "@user", CreatedBy, "@now", now);
            // A null list writes no recipient rows, which only a draft can reach.
            foreach (GaldaRelRecipient recipient in Recipients ?? new List<GaldaRelRecipient>())
            {
                db.Execute("INSERT INTO portal_message_recipient (message_id, recipient_id, recipient_type, recipient_name, address_id) VALUES (@id, @recipient, @type, @name, @address)",
                    "@id", Id, "@recipient", recipient.Id, "@type", recipient.Type, "@name", recipient.Name, "@address", recipient.AddressId);
            }
            // Every attachment row gets a new GUID, so saving changes the attachment ids. A
            // missing attachment patient falls back to the message's PatientId, and delete_ind is
            // always 'N'.
            foreach (GaldaRelAttachment attachment in Attachments ?? new List<GaldaRelAttachment>())
            {
                db.Execute("INSERT INTO portal_message_attachment (attachment_id, message_id, person_id, item_id, item_name, item_type, enc_id, enc_timestamp, delete_ind)"
                    + " VALUES (@attachment, @id, @person, @item, @name, @type, @enc, @enc_when, 'N')",
                    "@attachment", Guid.NewGuid().ToString(), "@id", Id, "@person", attachment.PatientId ?? PatientId, "@item", attachment.ItemId,
                    "@name", attachment.Name, "@type", (int)attachment.ItemType, "@enc", attachment.EncounterId, "@enc_when", attachment.EncounterTimestamp);
            }
            // Every path that does not throw returns true.
            return true;
        }
    }

    /// <summary>A principal a message is addressed to (Type an EmrPrincipalTypes name).</summary>
    public class GaldaRelRecipient
    {
        [Column("recipient_id")] public string Id { get; set; }
        /// <summary>
        /// Principal.Is matches only 'User', 'TaskGroup' and 'SecurityGroup'; other types never
        /// reach anyone through the listing.
        /// </summary>
        [Column("recipient_type")] public string Type { get; set; }
        [Column("recipient_name")] public string Name { get; set; }
        [Column("address_id")] public string AddressId { get; set; }
    }

    /// <summary>The messages of a user's folders in an EHR practice, newest first, without bodies or attachments.</summary>
    public class GaldaRelCommunicationsCollection : IEnumerable<GaldaRelCommunication>, IDisposable
    {
        /// <summary>
        /// Fixed at construction and already sorted by the factory method.
        /// </summary>
        private readonly List<GaldaRelCommunication> items;

        /// <summary>
        /// Private, so instances are built only by GetEmrPracticeItemsLightWeight.
        /// </summary>
        private GaldaRelCommunicationsCollection(List<GaldaRelCommunication> items)
        {
            this.items = items;
        }

        /// <summary>
        /// The messages the user has received (read ones only when includeRead, deleted ones only when
        /// includeDeleted), and when includeAuthored also those the user wrote (sent, drafts, scheduled).
        /// </summary>
        public static GaldaRelCommunicationsCollection GetEmrPracticeItemsLightWeight(ClientDatabaseConnection db, string practiceId, string userId,
            bool includeRead, bool includeDeleted, bool includeAuthored)
        {
            // The received branch requires a sent, non-draft message whose delivery time has
            // passed and that has a recipient matching the user or one of the user's groups.
            // includeAuthored adds every message the user created, whatever its state. The read
            // and deleted filters sit outside the parentheses and so apply to both branches. Body,
            // recipients and attachments are not selected.
            string sql = "SELECT m.message_id, m.practice_id, m.sender_id, m.sender_type, m.sender_name, m.subject, m.category, m.high_priority_ind,"
                + " m.person_id, m.draft_ind, m.sent_when, m.delivery_date, m.created_by, s.read_when, s.deleted_ind"
                + " FROM portal_message m LEFT JOIN portal_message_state s ON s.message_id = m.message_id AND s.user_id = @principal_user"
                + " WHERE m.practice_id = @practice AND ((m.draft_ind = 'N' AND m.sent_when IS NOT NULL AND (m.delivery_date IS NULL OR m.delivery_date <= @now)"
                + " AND EXISTS (SELECT 1 FROM portal_message_recipient r WHERE r.message_id = m.message_id AND " + Principal.Is("r.recipient_type", "r.recipient_id") + "))"
                + (includeAuthored ? " OR m.created_by = @principal_user" : string.Empty) + ")"
                + (includeRead ? string.Empty : " AND s.read_when IS NULL")
                + (includeDeleted ? string.Empty : " AND (s.deleted_ind IS NULL OR s.deleted_ind <> 'Y')");
            // A null ReceivedWhen becomes MaxValue, so drafts come first, followed by received and
            // sent messages from newest to oldest. @principal_user feeds both Principal.Is and the
            // state join.
            return new GaldaRelCommunicationsCollection(db.Load<GaldaRelCommunication>(sql, "@principal_user", userId, "@practice", practiceId, "@now", DateTime.UtcNow)
                .OrderByDescending(m => m.ReceivedWhen ?? DateTime.MaxValue).ToList());
        }

        public IEnumerator<GaldaRelCommunication> GetEnumerator()
        {
            // Enumerates the stored list directly, not a copy.
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Holds nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
