/*
 * Describes one patient document row together with the share its file sits on and the view
 * categories it falls in. The Column-tagged properties are bound from patient_documents. Location,
 * SubLocation and Categories have no Column, so code that builds the object fills them separately.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ElectronicContentLib
{
    /// <summary>
    /// An EHR document (patient_documents) of an encounter, with its view categories.
    /// </summary>
    [DataContract(Name = "PatientDocument", Namespace = "GalraNo.Contract.ElectronicContentLib")]
    public class PatientDocument
    {
        /// <summary>
        /// The data contract serializer runs no constructor. A deserialized instance whose data
        /// lacks Categories therefore keeps it null.
        /// </summary>
        public PatientDocument()
        {
            // Starts empty, not null, so a newly constructed document can have categories added at
            // once.
            Categories = new List<string>();
        }

        [DataMember, Column("document_id")]
        public Guid DocumentId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember, Column("enc_timestamp")]
        public DateTime EncounterTime { get; set; }

        /// <summary>Time zone reference of EncounterTime.</summary>
        [DataMember, Column("enc_timestamp_tz")]
        public short EncounterTimeTz { get; set; }

        [DataMember, Column("document_desc")]
        public string Description { get; set; }

        /// <summary>Application that created the document.</summary>
        [DataMember, Column("app_created_by")]
        public string AppCreatedBy { get; set; }

        /// <summary>Permission position that guards the document type.</summary>
        [DataMember, Column("perm_pos")]
        public int PermPos { get; set; }

        /// <summary>Storage share of the file.</summary>
        [DataMember]
        public string Location { get; set; }

        /// <summary>
        /// Path below Location, paired with it as in FileProperty.
        /// </summary>
        [DataMember]
        public string SubLocation { get; set; }

        [DataMember]
        public List<string> Categories { get; set; }
    }
}
