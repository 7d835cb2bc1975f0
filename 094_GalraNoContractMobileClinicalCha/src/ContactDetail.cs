using GalraNo.iFX.Data.Entity;
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The wire namespace here is GalraNo.Contract.ClinicalChart, not the Mobile namespace of the
    /// C# type. Clients match on the attribute values, so keep them as they are.
    /// </summary>
    [DataContract(Name = "ContactDetail", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ContactDetail
    {

        /// <summary>
        /// The property is exposed as UniqueId but read from and written to column seq_no. The
        /// Column name must match the database, whatever the property is called.
        /// </summary>
        [Column("seq_no")]
        [DataMember]
        public Guid UniqueId { get; set; }


        /// <summary>
        /// The date and time are carried as strings, so their format is whatever the source column
        /// holds. Nothing here parses or checks them.
        /// </summary>
        [Column("contactDate")]
        [DataMember]
        public string ContactDate { get; set; }


        [Column("contactTime")]
        [DataMember]
        public string ContactTime { get; set; }


        /// <summary>
        /// This is a separate column from contactTime, and both are sent. Setting one does not
        /// update the other.
        /// </summary>
        [Column("mt")]
        [DataMember]
        public string MilitaryTime { get; set; }


        /// <summary>
        /// Only the Column attribute ties this property to txt_type. The DataMember name sent to
        /// clients is Type.
        /// </summary>
        [Column("txt_type")]
        [DataMember]
        public string Type { get; set; }


        [Column("txt_contact_by")]
        [DataMember]
        public string ContactBy { get; set; }


        [Column("employee")]
        [DataMember]
        public string Employee { get; set; }


        [Column("comments")]
        [DataMember]
        public string Comments { get; set; }


        [Column("txt_reason")]
        [DataMember]
        public string Reason { get; set; }


        /// <summary>
        /// This uses the same column name, txt_tasked_to, as TaskedTo on the record types. It is
        /// still a separate value held per contact.
        /// </summary>
        [Column("txt_tasked_to")]
        [DataMember]
        public string TaskedTo { get; set; }
    }
}
