/*
 * Serves secure portal messaging for the session's user. Each public operation opens its own
 * connection through Connect, runs GaldaRel collection calls or a SQL query, maps the results into
 * the portal contract types, and disposes the connection on leaving. The five folder operations
 * differ only in the two flags and the in-memory filter they hand to Folder, which loads the
 * practice items, filters them and loads the recipients of each kept message. ToUser, Principal
 * and ToAttachment give recipients, searched principals and attachments the same shape wherever
 * they appear. The class keeps no state between calls: user and practice come from Session or from
 * the caller's arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.PatientPortal;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.GaldaRel;
using GalraNo.GaldaRel.Communications;
using GalraNo.GaldaRel.Data;
using GalraNo.GaldaRel.Documents;
using GalraNo.GaldaRel.Medications;
using GalraNo.GaldaRel.Practice;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using Attachment = GalraNo.Contract.Mobile.PatientPortal.Attachment;

namespace GalraNo.DataAccess.PatientPortal
{
    /// <summary>
    /// The portal's secure messages for the session's user: the landing counts, the folders, a
    /// message in full, sending one, and what a message is made of (the patient's attachable items,
    /// whom the user may send as, whom to, canned replies).
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class CommunicationsDataAccess : InProcServiceBase, ICommunicationsDataAccess
    {
        /// <summary>Unread messages and unread renewal requests of the user; whether the practice uses the portal.</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Summary GetPatientPortalSummary()
        {
            // The GaldaRel calls take the user id as text, so it is formatted once and reused for
            // all three lookups.
            string userId = Session.UserId.ToString();
            // The practice is built before the rules because its Id feeds the rules collection;
            // the three are disposed in reverse order on leaving.
            using (var db = Connect())
            using (var practice = new GaldaRelPractice(db, Session.PracticeId))
            using (var rules = new UserRoutingRulesCollection(db, userId, practice.Id, MessageCategories.Prescription))
            {
                // Both counts enumerate the whole result with Count(), and the renewal collection
                // is given the user's prescription-category routing rules.
                return new Summary
                {
                    IsGaldaRelEnabled = practice.IsEnabled,
                    InboxUnreadMessageCount = GaldaRelCommunicationsCollection.GetEmrPracticeItemsLightWeight(db, Session.PracticeId, userId, false, false, false).Count(),
                    PresciptionsInboxUnreadCount = new MedRenewalTransCollection(db, userId, practice.Id, rules, false, true).Count()
                };
            }
        }

        /// <summary>
        /// Every item the collection returns with both flags false is listed, because the filter
        /// accepts all; what is left out depends only on the collection query.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public MessagesSummary GetInboxItems(string practiceId, string userId)
        {
            return Folder(practiceId, userId, false, false, m => true);
        }

        /// <summary>The messages the user sent that have been delivered.</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public MessagesSummary GetOutboxItems(string practiceId, string userId)
        {
            // CreatedBy is compared to userId as text, so the caller's id must be formatted the
            // way ToString formats it; drafts and scheduled messages are kept out because they
            // have their own folders.
            return Folder(practiceId, userId, false, true, m => m.CreatedBy.ToString() == userId && !m.IsDraft && !m.IsScheduled);
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public MessagesSummary GetDraftItems(string practiceId, string userId)
        {
            // Only IsDraft is tested, so a draft that is also scheduled passes both this filter
            // and the scheduled folder's.
            return Folder(practiceId, userId, false, true, m => m.CreatedBy.ToString() == userId && m.IsDraft);
        }

        /// <summary>The messages the user deleted, received or sent.</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public MessagesSummary GetDeletedItems(string practiceId, string userId)
        {
            // This is the only folder that asks for deleted items, and it keeps only those flagged
            // IsDeleted, whoever wrote them.
            return Folder(practiceId, userId, true, true, m => m.IsDeleted);
        }

        /// <summary>The messages the user sent that wait for their delivery date.</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public MessagesSummary GetScheduledItems(string practiceId, string userId)
        {
            // The outbox filter excludes scheduled messages, so a message shows there only once
            // IsScheduled is false.
            return Folder(practiceId, userId, false, true, m => m.CreatedBy.ToString() == userId && m.IsScheduled);
        }

        /// <summary>The message in full; reading it marks it read for the user.</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public MessageDetail GetMessageDetail(string messageId)
        {
            // The connection stays open for MarkRead as well as for the load.
            using (var db = Connect())
            {
                GaldaRelCommunication message = GaldaRelCommunication.Load(db, messageId, Session.UserId.ToString());
                // An already read message is not written to, so opening it again makes no update.
                if (!message.HasBeenRead)
                {
                    message.MarkRead(db, Session.UserId.ToString());
                }
                // Recipients are mapped once and reused for both the list and the display text:
                // recipients named A and B give "A; B".
                List<GaldaRelUser> to = message.Recipients.Select(ToUser).ToList();
                string toDisplay = string.Join("; ", to.Select(u => u.Name));
                // RecipientName and ToListDisplay carry the same joined string; Guid.Parse throws
                // FormatException if the stored id is not a GUID.
                return new MessageDetail
                {
                    UniqueId = Guid.Parse(message.Id), EncounterId = message.EncounterId, PracticeId = message.PracticeId, SenderId = message.SenderID,
                    SenderDisplayName = message.SenderName, SenderType = message.SenderType, RecipientName = toDisplay, ToList = to, ToListDisplay = toDisplay,
                    Subject = message.Subject, Body = message.Body, HighPriority = message.HighPriority, HasBeenRead = message.HasBeenRead,
                    ReadReceiptRequested = message.ReadReceiptRequested, UnreadNotificationRequested = message.UnreadNotificationRequested,
                    UnreadNotificationInterval = message.UnreadNotificationInterval, ReceivedWhen = message.ReceivedWhen, SentWhen = message.SentWhen,
                    DeliveryDate = message.DeliveryDate, Attachments = message.Attachments.Select(ToAttachment).ToList(), IsDeleted = message.IsDeleted,
                    PatientId = message.PatientId, ClinicallyRelevant = message.ClinicallyRelevant, CommunicationCategory = message.Category
                };
            }
        }

        /// <summary>
        /// Sends the message as the session's user (or saves it as a draft); a scheduled message keeps
        /// its delivery date unless it is to be sent now.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool SendMessage(NewMessage msgItem)
        {
            // Save gets the session's user as the acting user, kept apart from SenderID, which may
            // name someone the user sends as.
            var user = new EmrUser { Id = Session.UserId.ToString(), EnterpriseId = Session.EnterpriseId, PracticeId = Session.PracticeId };
            // Empty client values fall back: a Guid.Empty id becomes a new GUID, an empty sender
            // becomes the session user of type User, and an empty patient or encounter becomes
            // null. Null recipient or attachment lists become empty lists, and attachment types
            // are cast by number.
            var message = new GaldaRelCommunication
            {
                Id = (msgItem.UniqueId == Guid.Empty ? Guid.NewGuid() : msgItem.UniqueId).ToString(),
                PracticeId = Session.PracticeId,
                SenderID = string.IsNullOrEmpty(msgItem.SenderId) ? user.Id : msgItem.SenderId,
                SenderType = string.IsNullOrEmpty(msgItem.SenderType) ? EmrPrincipalTypes.User.ToString() : msgItem.SenderType,
                SenderName = msgItem.SenderDisplayName,
                ProviderId = msgItem.ProviderId,
                LocationId = msgItem.LocationId,
                Subject = msgItem.Subject,
                Body = msgItem.Body,
                Category = msgItem.CommunicationCategory,
                HighPriority = msgItem.HighPriority,
                ReadReceiptRequested = msgItem.ReadReceiptRequested,
                UnreadNotificationRequested = msgItem.UnreadNotificationRequested,
                UnreadNotificationInterval = msgItem.UnreadNotificationInterval,
                PatientId = msgItem.PatientId == Guid.Empty ? null : msgItem.PatientId.ToString(),
                EncounterId = msgItem.EncounterId == Guid.Empty ? null : msgItem.EncounterId.ToString(),
                ParentId = msgItem.ParentId,
                ClinicallyRelevant = msgItem.ClinicallyRelevant,
                IsDraft = msgItem.IsDraft,
                Recipients = (msgItem.ToList ?? new List<GaldaRelUser>())
                    .Select(u => new GaldaRelRecipient { Id = u.Id, Type = u.Type, Name = u.Name, AddressId = u.AddressId }).ToList(),
                Attachments = (msgItem.Attachments ?? new List<Attachment>()).Select(a => new GaldaRelAttachment
                {
                    ItemId = a.AttachmentId, Name = a.AttachmentName, ItemType = (CommAttachmentTypes)a.AttachmentType,
                    EncounterId = a.EncounterId, EncounterTimestamp = a.EncounterTimestamp, PatientId = a.PatientId
                }).ToList()
            };
            // The last argument is true only for a scheduled message not marked SendNow:
            // IsScheduled true with SendNow true gives false, and IsScheduled false always gives
            // false.
            using (var db = Connect())
            {
                return message.Save(db, user, msgItem.IsScheduled && !msgItem.SendNow);
            }
        }

        /// <summary>
        /// The portal type is cast by number to the GaldaRel type here and back in ToAttachment, so
        /// the two enums must keep matching numeric values.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public List<Attachment> GetAttachments(string practiceId, string patientId, PPCommAttachmentType attachmentType)
        {
            using (var db = Connect())
            {
                return GaldaRelAttachment.ForPatient(db, practiceId, patientId, (CommAttachmentTypes)attachmentType).Select(ToAttachment).ToList();
            }
        }

        /// <summary>Whom the user may send as: the user, and the providers the user is linked to in the practice now.</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public List<GaldaRelUser> GetSenderList(string practiceId, string userId)
        {
            // The first half yields one row for the user with NULL dates, and the second yields
            // each provider linked to the user in this practice with the link's dates. user_id is
            // cast to text so that both halves fill the id column with a string.
            const string Sql = "SELECT 'User' AS kind, CAST(user_id AS VARCHAR(20)) AS id, first_name, last_name, delete_ind, NULL AS effective_date, NULL AS end_date"
                + " FROM user_mstr WHERE user_id = @user UNION ALL SELECT 'Provider', x.provider_id, p.first_name, p.last_name, p.delete_ind, x.effective_date, x.end_date"
                + " FROM user_provider_xref x JOIN provider_mstr p ON p.provider_id = x.provider_id WHERE x.user_id = @user AND x.practice_id = @practice";
            // now is read once, so every row is judged against the same moment.
            DateTime now = DateTime.Now;
            using (var db = Connect())
            using (var table = new SmartDataTable(Sql, db.Client, new SmartParam("@user", userId), new SmartParam("@practice", practiceId)))
            {
                // A row is kept when its effective date is at or before now and its end date is
                // either unset (MinValue) or later than now, so a link that ended yesterday is
                // dropped. Display names are built as "Last, First".
                return table.Where(r => r["effective_date"].GetDateTimeSafe() <= now && (r["end_date"].GetDateTimeSafe() == DateTime.MinValue || r["end_date"].GetDateTimeSafe() > now))
                    .Select(r => Principal(r, "id", r["kind"].GetString(), r["last_name"].GetString() + ", " + r["first_name"].GetString())).ToList();
            }
        }

        /// <summary>The practice's canned replies, by name.</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public List<DefaultResponse> GetDefaultResponses()
        {
            // The SQL sorts by response_name, and Select keeps that order in the list.
            using (var db = Connect())
            using (var table = new SmartDataTable("SELECT response_id, response_name, response_text FROM portal_default_response WHERE practice_id = @practice ORDER BY response_name",
                db.Client, new SmartParam("@practice", Session.PracticeId)))
            {
                return table.Select(r => new DefaultResponse { Id = r["response_id"].GetString(), DefaultName = r["response_name"].GetString(), DefaultValue = r["response_text"].GetString() }).ToList();
            }
        }

        /// <summary>The practice's users, task groups and security groups whose name (or a user's login) holds the text.</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public SearchUsersResult GetUsers(string searchText)
        {
            // The trimmed text is wrapped in % for a contains match: "  smi " becomes "%smi%", and
            // null or blank gives "%%", which matches every non-null value. The same parameter
            // array feeds all three queries.
            var parameters = new[] { new SmartParam("@text", "%" + (searchText ?? string.Empty).Trim() + "%"), new SmartParam("@practice", Session.PracticeId) };
            using (var db = Connect())
            using (var users = new SmartDataTable("SELECT user_id, first_name, last_name, delete_ind FROM user_mstr u"
                + " WHERE (last_name LIKE @text OR first_name LIKE @text OR login_id LIKE @text) AND EXISTS (SELECT 1 FROM user_group_xref x"
                + " JOIN security_groups g ON g.group_id = x.group_id WHERE x.user_id = u.user_id AND g.practice_id = @practice) ORDER BY last_name, first_name", db.Client, parameters))
            using (var taskGroups = new SmartDataTable("SELECT workgroup_id, workgroup_name, delete_ind FROM task_workgroup_mstr WHERE practice_id = @practice AND workgroup_name LIKE @text"
                + " ORDER BY workgroup_name", db.Client, parameters))
            using (var securityGroups = new SmartDataTable("SELECT group_id, group_name, NULL AS delete_ind FROM security_groups WHERE practice_id = @practice AND group_name LIKE @text"
                + " ORDER BY group_name", db.Client, parameters))
            {
                // Users are limited to those in some security group of this practice by the EXISTS
                // clause. The security-group query selects NULL AS delete_ind so that Principal
                // finds that column in all three tables.
                return new SearchUsersResult
                {
                    Users = users.Select(r => Principal(r, "user_id", EmrPrincipalTypes.User.ToString(), r["last_name"].GetString() + ", " + r["first_name"].GetString())).ToList(),
                    TaskGroups = taskGroups.Select(r => Principal(r, "workgroup_id", EmrPrincipalTypes.TaskGroup.ToString(), r["workgroup_name"].GetString())).ToList(),
                    SecurityGroups = securityGroups.Select(r => Principal(r, "group_id", EmrPrincipalTypes.SecurityGroup.ToString(), r["group_name"].GetString())).ToList()
                };
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientInfo GetPatientInfoFromEncounterId(string encounterId)
        {
            using (var db = Connect())
            using (var table = new SmartDataTable("SELECT p.person_id, p.first_name, p.last_name FROM patient_encounter e JOIN person p ON p.person_id = e.person_id WHERE e.enc_id = @enc",
                db.Client, new SmartParam("@enc", encounterId)))
            {
                // An unknown encounter throws instead of returning null; if the join yields
                // several rows, only the first is used.
                if (table.Count == 0)
                {
                    throw new ObjectNotFoundException("No encounter has the id " + encounterId + ".");
                }
                return new PatientInfo { PatientId = table[0]["person_id"].GetString(), FirstName = table[0]["first_name"].GetString(), LastName = table[0]["last_name"].GetString() };
            }
        }

        /// <summary>
        /// Each call builds a new client and connection from the settings, and the caller owns it
        /// and disposes it with using.
        /// </summary>
        private static ClientDatabaseConnection Connect()
        {
            return new ClientDatabaseConnection(new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString));
        }

        /// <summary>The messages the user received (or wrote too), read or not, that pass a folder's filter.</summary>
        private static MessagesSummary Folder(string practiceId, string userId, bool includeDeleted, bool includeAuthored, Func<GaldaRelCommunication, bool> filter)
        {
            // Every folder passes true as the first flag and forwards its own two flags; the
            // folder's filter then runs in memory over the returned collection.
            using (var db = Connect())
            using (var items = GaldaRelCommunicationsCollection.GetEmrPracticeItemsLightWeight(db, practiceId, userId, true, includeDeleted, includeAuthored))
            {
                var messages = new List<MessageListing>();
                foreach (GaldaRelCommunication m in items.Where(filter))
                {
                    // Recipients are loaded per kept message on the same open connection, so a
                    // folder of n messages makes n extra loads.
                    m.LoadRecipients(db);
                    List<GaldaRelUser> to = m.Recipients.Select(ToUser).ToList();
                    messages.Add(new MessageListing
                    {
                        UniqueId = Guid.Parse(m.Id), SenderId = m.SenderID, SenderDisplayName = m.SenderName, RecipientName = string.Join("; ", to.Select(u => u.Name)),
                        ToList = to, Subject = m.Subject, HighPriority = m.HighPriority, HasBeenRead = m.HasBeenRead, ReceivedWhen = m.ReceivedWhen,
                        SentWhen = m.SentWhen, DeliveryDate = m.DeliveryDate, CommunicationCategory = m.Category
                    });
                }
                return new MessagesSummary { Messages = messages };
            }
        }

        /// <summary>
        /// Copies the four fields a recipient and a user share; IsDeleted keeps its default.
        /// </summary>
        private static GaldaRelUser ToUser(GaldaRelRecipient recipient)
        {
            return new GaldaRelUser { Id = recipient.Id, AddressId = recipient.AddressId, Name = recipient.Name, Type = recipient.Type };
        }

        /// <summary>
        /// The id column differs per query and is passed in, while delete_ind is read by the same
        /// name from every query's row.
        /// </summary>
        private static GaldaRelUser Principal(SmartRow row, string idColumn, string type, string name)
        {
            return new GaldaRelUser { Id = row[idColumn].GetString(), Name = name, Type = type, IsDeleted = row["delete_ind"].GetBooleanSafe() };
        }

        private static Attachment ToAttachment(GaldaRelAttachment item)
        {
            // Id falls back to ItemId when the attachment has no Id of its own.
            return new Attachment
            {
                Id = item.Id ?? item.ItemId, AttachmentId = item.ItemId, AttachmentName = item.Name, AttachmentType = (PPCommAttachmentType)item.ItemType,
                EncounterId = item.EncounterId, EncounterTimestamp = item.EncounterTimestamp, PatientId = item.PatientId, IsDeleted = item.IsDeleted
            };
        }
    }
}
