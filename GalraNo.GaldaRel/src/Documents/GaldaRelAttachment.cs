/*
 * Defines the numbered attachment kinds, the attachment entity, and a lookup of the items of one
 * kind that a patient may attach. Chart kinds query the matching patient table and add the
 * encounter time from patient_encounter. Other kinds reuse items already attached to the patient's
 * portal messages in the practice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.GaldaRel.Data;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.GaldaRel.Documents
{
    /// <summary>What a message attachment is (portal_message_attachment.item_type holds the number).</summary>
    public enum CommAttachmentTypes
    {
        /// <summary>
        /// These numbers are what item_type stores: Save writes (int)ItemType and ForPatient
        /// filters by it, so renumbering would misread stored rows.
        /// </summary>
        GaldaRelTemplate = 0,
        IMHForm = 1,
        FileAttachment = 2,
        Document = 3,
        EMRImage = 4,
        EMRCrystalReport = 5,
        PatientEmail = 6,
        ICSImages = 7,
        PatientEducation = 8
    }

    /// <summary>An item attached to a portal message, or a patient's item that may be attached.</summary>
    public class GaldaRelAttachment
    {
        [Column("attachment_id")] public string Id { get; set; }
        [Column("item_id")] public string ItemId { get; set; }
        [Column("item_name")] public string Name { get; set; }
        [Column("item_type")] public CommAttachmentTypes ItemType { get; set; }
        [Column("enc_id")] public string EncounterId { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so it cannot represent a missing encounter time.
        /// </summary>
        [Column("enc_timestamp")] public DateTime EncounterTimestamp { get; set; }
        [Column("person_id")] public string PatientId { get; set; }
        [Column("delete_ind")] public bool IsDeleted { get; set; }

        /// <summary>
        /// The patient's items of a type in the practice: documents, images, scanned (ICS) documents,
        /// reports and e-mails from the chart; the other types (templates, forms, files, education)
        /// from those that came with the patient's portal messages.
        /// </summary>
        public static List<GaldaRelAttachment> ForPatient(ClientDatabaseConnection db, string practiceId, string patientId, CommAttachmentTypes type)
        {
            // Each chart case selects from alias i with the columns item_id, item_name, enc_id and
            // delete_ind. The shared query below depends on those names to filter on i.practice_id
            // and i.person_id.
            string chart;
            switch (type)
            {
                case CommAttachmentTypes.Document:
                    chart = "SELECT i.document_id AS item_id, i.document_desc AS item_name, i.enc_id, 'N' AS delete_ind FROM patient_documents i";
                    break;
                case CommAttachmentTypes.EMRImage:
                    chart = "SELECT i.image_id AS item_id, i.image_desc AS item_name, i.enc_id, 'N' AS delete_ind FROM patient_images i";
                    break;
                case CommAttachmentTypes.ICSImages:
                    // Scanned items take their name and delete flag from the joined document row,
                    // and deleted documents are not filtered out.
                    chart = "SELECT i.document_id AS item_id, dc.description AS item_name, i.enc_id, dc.delete_ind FROM patient_ics_images i"
                        + " JOIN document dc ON dc.document_id = i.document_id";
                    break;
                case CommAttachmentTypes.EMRCrystalReport:
                    chart = "SELECT i.report_id AS item_id, i.report_desc AS item_name, i.enc_id, 'N' AS delete_ind FROM patient_reports i";
                    break;
                case CommAttachmentTypes.PatientEmail:
                    chart = "SELECT i.email_id AS item_id, i.email_desc AS item_name, i.enc_id, 'N' AS delete_ind FROM patient_email i";
                    break;
                // Covers the template, form, file and education kinds and returns straight away.
                // DISTINCT merges one item attached to several messages, but rows that differ in
                // encounter time or delete flag stay separate.
                default:
                    return db.Load<GaldaRelAttachment>("SELECT DISTINCT a.item_id, a.item_name, a.item_type, a.enc_id, a.enc_timestamp, a.person_id, a.delete_ind"
                        + " FROM portal_message_attachment a JOIN portal_message m ON m.message_id = a.message_id"
                        + " WHERE m.practice_id = @practice AND a.person_id = @person AND a.item_type = @type ORDER BY a.item_name",
                        "@practice", practiceId, "@person", patientId, "@type", (int)type);
            }
            // The chart query becomes derived table x. The LEFT JOIN keeps items that have no
            // encounter, and results run from newest encounter first, then by name.
            List<GaldaRelAttachment> items = db.Load<GaldaRelAttachment>("SELECT x.*, e.enc_timestamp FROM (" + chart
                + " WHERE i.practice_id = @practice AND i.person_id = @person) x LEFT JOIN patient_encounter e ON e.enc_id = x.enc_id ORDER BY e.enc_timestamp DESC, x.item_name",
                "@practice", practiceId, "@person", patientId);
            // Chart rows carry no item_type or person_id, so both are filled in here from the
            // arguments.
            items.ForEach(i => { i.ItemType = type; i.PatientId = patientId; });
            return items;
        }
    }
}
