using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GalraNo.GaldaRel.Communications;
using GalraNo.GaldaRel.Data;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.GaldaRel.Medications
{
    public enum MedicationRenewalItemStatus
    {
        Pending,
        Approved,
        ApprovedWithChanges,
        Rejected
    }

    /// <summary>
    /// A patient's request, made on the portal, to renew medications of the chart (its line items).
    /// It goes to the users its category's routing rules name until it is assigned (forwarded) to a
    /// principal; it is handled when answered, and exported once the answer is sent to the portal.
    /// </summary>
    public class MedicationRenewalTransaction : GaldaRelEntity
    {
        [Column("request_id")] public string Id { get; set; }
        [Column("person_id")] public string PatientId { get; set; }
        [Column("first_name")] public string PatientFirstName { get; set; }
        [Column("last_name")] public string PatientLastName { get; set; }
        [Column("date_of_birth", CustomConverter = true)] public DateTime? PatientDOB { get; set; }
        [Column("category_id")] public string CategoryId { get; set; }
        [Column("category_name")] public string SubCategoryName { get; set; }
        [Column("pharmacy_id")] public string PharmacyId { get; set; }
        [Column("alt_pharmacy_id")] public string AltPharmacyId { get; set; }
        [Column("request_reason")] public string RequestReason { get; set; }
        [Column("request_date", CustomConverter = true)] public DateTime? RequestDate { get; set; }
        [Column("read_when", CustomConverter = true)] public DateTime? ReadWhen { get; set; }
        [Column("handled_when", CustomConverter = true)] public DateTime? HandledWhen { get; set; }
        [Column("response_date", CustomConverter = true)] public DateTime? ResponseDate { get; set; }
        [Column("renewal_response")] public string RenewalResponse { get; set; }
        [Column("assigned_to")] public string AssignedTo { get; set; }
        [Column("assigned_to_type")] public EmrPrincipalTypes AssignedToType { get; set; }
        [Column("enc_id")] public string EncounterId { get; set; }
        [Column("delete_ind")] public bool IsDeleted { get; set; }

        /// <summary>The name of the principal it is assigned to (none while the routing rules send it).</summary>
        [Column("assignee_name")] public string RecipientName { get; set; }

        /// <summary>The name of the routing rule that sends it to the user it was loaded for.</summary>
        public string RRCategoryName { get; set; }

        public List<GaldaRelObjectNote> Notes { get; private set; }
        public List<MedicationRenewalLineItem> LineItems { get; private set; }

        /// <summary>The reason as the patient wrote it (the portal stores it HTML-encoded).</summary>
        public string getDecodedReason()
        {
            return WebUtility.HtmlDecode(RequestReason ?? string.Empty);
        }

        public void LoadNotes(ClientDatabaseConnection db)
        {
            Notes = GaldaRelObjectNote.Load(db, Id);
        }

        public void LoadChildren(ClientDatabaseConnection db)
        {
            LineItems = db.Load<MedicationRenewalLineItem>("SELECT i.item_id, i.medication_id, i.item_status, i.delete_ind, pr.first_name, pr.last_name"
                + " FROM portal_renewal_item i LEFT JOIN patient_medication pm ON pm.uniq_id = i.medication_id LEFT JOIN provider_mstr pr ON pr.provider_id = pm.provider_id"
                + " WHERE i.request_id = @id ORDER BY pm.medication_name", "@id", Id);
        }

        /// <summary>A task's description of the request: the patient and the medications asked for.</summary>
        public string ToString(ClientDatabaseConnection db)
        {
            IEnumerable<string> names = db.Load<MedicationRenewalLineItem>("SELECT pm.medication_name FROM portal_renewal_item i JOIN patient_medication pm ON pm.uniq_id = i.medication_id"
                + " WHERE i.request_id = @id AND (i.delete_ind IS NULL OR i.delete_ind <> 'Y') ORDER BY pm.medication_name", "@id", Id).Select(i => i.MedicationName);
            return "Medication renewal request from " + PatientLastName + ", " + PatientFirstName + ": " + string.Join("; ", names);
        }

        /// <summary>Stores the request's state, its line items' statuses (when loaded) and its new notes.</summary>
        public bool Save(ClientDatabaseConnection db, EmrUser user)
        {
            int rows = db.Execute("UPDATE portal_renewal_request SET read_when = @read, handled_when = @handled, response_date = @response, renewal_response = @text,"
                + " assigned_to = @assigned, assigned_to_type = @assigned_type, enc_id = @enc, modified_by = @user, modify_timestamp = @now WHERE request_id = @id",
                "@read", ReadWhen, "@handled", HandledWhen, "@response", ResponseDate, "@text", RenewalResponse, "@assigned", AssignedTo,
                "@assigned_type", AssignedTo == null ? null : AssignedToType.ToString(), "@enc", EncounterId, "@user", user.Id, "@now", DateTime.UtcNow, "@id", Id);
            foreach (MedicationRenewalLineItem item in LineItems ?? new List<MedicationRenewalLineItem>())
            {
                db.Execute("UPDATE portal_renewal_item SET item_status = @status WHERE item_id = @id", "@status", item.Status.ToString(), "@id", item.Id);
            }
            GaldaRelObjectNote.SaveNew(db, Id, Notes ?? new List<GaldaRelObjectNote>());
            return rows > 0;
        }

        /// <summary>Sends the answer of a handled request back to the portal; false when it is not handled.</summary>
        public bool Export(ClientDatabaseConnection db, EmrUser user)
        {
            return db.Execute("UPDATE portal_renewal_request SET exported_when = @now, modified_by = @user, modify_timestamp = @now WHERE request_id = @id AND handled_when IS NOT NULL",
                "@now", DateTime.UtcNow, "@user", user.Id, "@id", Id) > 0;
        }
    }

    /// <summary>A medication of the chart a renewal request asks for, with its prescriber.</summary>
    public class MedicationRenewalLineItem
    {
        [Column("item_id")] public string Id { get; set; }
        [Column("medication_id")] public string PatientMedicationId { get; set; }
        [Column("medication_name")] internal string MedicationName { get; set; }
        [Column("item_status")] public MedicationRenewalItemStatus Status { get; set; }
        [Column("delete_ind")] public bool IsDeleted { get; set; }
        [Column("first_name")] public string ProviderFirstName { get; set; }
        [Column("last_name")] public string ProviderLastName { get; set; }
    }

    /// <summary>Renewal requests, newest first.</summary>
    public class MedRenewalTransCollection : IEnumerable<MedicationRenewalTransaction>, IDisposable
    {
        private const string Select = "SELECT r.*, c.category_name, p.first_name, p.last_name, p.date_of_birth,"
            + " COALESCE(u.first_name + ' ' + u.last_name, w.workgroup_name, g.group_name) AS assignee_name FROM portal_renewal_request r"
            + " LEFT JOIN portal_category c ON c.category_id = r.category_id LEFT JOIN person p ON p.person_id = r.person_id"
            + " LEFT JOIN user_mstr u ON r.assigned_to_type = 'User' AND CAST(u.user_id AS VARCHAR(20)) = r.assigned_to"
            + " LEFT JOIN task_workgroup_mstr w ON r.assigned_to_type = 'TaskGroup' AND CAST(w.workgroup_id AS VARCHAR(20)) = r.assigned_to"
            + " LEFT JOIN security_groups g ON r.assigned_to_type = 'SecurityGroup' AND CAST(g.group_id AS VARCHAR(20)) = r.assigned_to";

        private const string NotDeleted = " AND (r.delete_ind IS NULL OR r.delete_ind <> 'Y')";

        private readonly List<MedicationRenewalTransaction> items;

        /// <summary>The request of the id, unless it is deleted; empty when there is none.</summary>
        public MedRenewalTransCollection(ClientDatabaseConnection db, string requestId)
            : this(db, requestId, false)
        {
        }

        /// <summary>The request of the id (a deleted one too when includeDeleted); empty when there is none.</summary>
        public MedRenewalTransCollection(ClientDatabaseConnection db, string requestId, bool includeDeleted)
        {
            items = db.Load<MedicationRenewalTransaction>(Select + " WHERE r.request_id = @id" + (includeDeleted ? string.Empty : NotDeleted), "@id", requestId);
        }

        /// <summary>Every request of the portal practice sent to the user, deleted and handled ones too.</summary>
        public MedRenewalTransCollection(ClientDatabaseConnection db, string userId, string practiceId, UserRoutingRulesCollection rules)
        {
            items = Routed(db, userId, practiceId, rules, string.Empty);
        }

        /// <summary>
        /// The requests of the portal practice sent to the user and not deleted: unhandled ones, and
        /// handled ones too when includeHandled; unread ones, and read ones too when includeRead.
        /// </summary>
        public MedRenewalTransCollection(ClientDatabaseConnection db, string userId, string practiceId, UserRoutingRulesCollection rules, bool includeRead, bool includeHandled)
        {
            items = Routed(db, userId, practiceId, rules, NotDeleted + (includeRead ? string.Empty : " AND r.read_when IS NULL")
                + (includeHandled ? string.Empty : " AND r.handled_when IS NULL"));
        }

        private MedRenewalTransCollection(List<MedicationRenewalTransaction> items)
        {
            this.items = items;
        }

        /// <summary>The handled requests, not deleted, that the rules' user was sent.</summary>
        public static MedRenewalTransCollection LoadOutbox(ClientDatabaseConnection db, string practiceId, UserRoutingRulesCollection rules)
        {
            return new MedRenewalTransCollection(Routed(db, rules.UserId, practiceId, rules, NotDeleted + " AND r.handled_when IS NOT NULL"));
        }

        /// <summary>
        /// The requests of the practice assigned to the user or one of the user's groups, and the
        /// unassigned ones whose category a rule sends to the user.
        /// </summary>
        private static List<MedicationRenewalTransaction> Routed(ClientDatabaseConnection db, string userId, string practiceId, UserRoutingRulesCollection rules, string filter)
        {
            List<MedicationRenewalTransaction> requests = db.Load<MedicationRenewalTransaction>(Select + " WHERE r.portal_practice_id = @practice AND (r.assigned_to IS NULL OR "
                + Principal.Is("r.assigned_to_type", "r.assigned_to") + ")" + filter, "@practice", practiceId, "@principal_user", userId);
            foreach (MedicationRenewalTransaction request in requests)
            {
                UserRoutingRule rule = rules.ForCategory(request.CategoryId);
                request.RRCategoryName = rule == null ? null : rule.Name ?? string.Empty;
            }
            return requests.Where(r => r.AssignedTo != null || r.RRCategoryName != null).OrderByDescending(r => r.RequestDate).ToList();
        }

        public IEnumerator<MedicationRenewalTransaction> GetEnumerator()
        {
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
