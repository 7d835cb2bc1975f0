using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ElectronicContentLib
{
    /// <summary>
    /// A scanned (ICS) document indexed to the patient, with its first page, page count and view
    /// categories.
    /// </summary>
    [DataContract(Name = "PatientIcsDocument", Namespace = "GalraNo.Contract.ElectronicContentLib")]
    public class PatientIcsDocument
    {
        public PatientIcsDocument()
        {
            Categories = new List<string>();
        }

        [DataMember, Column("document_id")]
        public Guid IcsPatientDocumentId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember, Column("enc_timestamp")]
        public DateTime EncounterTime { get; set; }

        /// <summary>Time zone reference of EncounterTime.</summary>
        [DataMember, Column("enc_timestamp_tz")]
        public short EncounterTimeTz { get; set; }

        [DataMember, Column("description")]
        public string Description { get; set; }

        /// <summary>Number of the document in its collection.</summary>
        [DataMember, Column("doc_number")]
        public int Nbr { get; set; }

        /// <summary>Description of the document type.</summary>
        [DataMember, Column("master_description")]
        public string MasterDescription { get; set; }

        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        [DataMember, Column("create_timestamp_tz")]
        public int CreateTimestampTz { get; set; }

        [DataMember, Column("page_count")]
        public int PageCount { get; set; }

        [DataMember, Column("page_one_id")]
        public Guid PageOneId { get; set; }

        /// <summary>The document's "Date of Service" index value.</summary>
        [DataMember]
        public DateTime IcsDateOfService { get; set; }

        /// <summary>The document's "Rendering Provider" index value.</summary>
        [DataMember]
        public Guid ProviderId { get; set; }

        [DataMember]
        public List<string> Categories { get; set; }
    }
}
