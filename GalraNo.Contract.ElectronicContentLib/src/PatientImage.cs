/*
 * Describes one patient image row with its view categories. The Column-tagged properties are bound
 * from patient_images. AppCreatedBy and Categories have no Column and are filled by other code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ElectronicContentLib
{
    /// <summary>
    /// An EHR image (patient_images) of an encounter, with its view categories.
    /// </summary>
    [DataContract(Name = "PatientImage", Namespace = "GalraNo.Contract.ElectronicContentLib")]
    public class PatientImage
    {
        /// <summary>
        /// Deserialization skips this constructor, so Categories can still be null on a received
        /// image.
        /// </summary>
        public PatientImage()
        {
            // Empty list so categories can be added right after construction.
            Categories = new List<string>();
        }

        /// <summary>
        /// The image_id column is exposed as Id.
        /// </summary>
        [DataMember, Column("image_id")]
        public Guid Id { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember, Column("enc_timestamp")]
        public DateTime EncounterTime { get; set; }

        /// <summary>Time zone reference of EncounterTime.</summary>
        [DataMember, Column("enc_timestamp_tz")]
        public short EncounterTimeTz { get; set; }

        [DataMember, Column("image_desc")]
        public string Description { get; set; }

        /// <summary>Application that created the image.</summary>
        [DataMember]
        public string AppCreatedBy { get; set; }

        [DataMember]
        public List<string> Categories { get; set; }
    }
}
