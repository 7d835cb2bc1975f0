/*
 * Carries a person's phone numbers and email address as a serializable data contract. Each value
 * is a plain string tagged with a Column name, with no format check, so a null or empty number
 * passes through unchanged.
 */
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "ContactInformation", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ContactInformation
    {
        [DataMember]
        [Column("home_phone")]
        public string Home { get; set; }

        [DataMember]
        [Column("alt_phone")]
        public string Alternate { get; set; }

        /// <summary>
        /// Extensions are kept apart from their numbers, and only the alternate and day phones have
        /// one; Home and Cell have none.
        /// </summary>
        [DataMember]
        [Column("alt_phone_ext")]
        public string AlternateExt { get; set; }

        [DataMember]
        [Column("day_phone")]
        public string DayPhone{ get; set; }

        [DataMember]
        [Column("day_phone_ext")]
        public string DayPhoneExt { get; set; }

        [DataMember]
        [Column("cell_phone")]
        public string Cell { get; set; }

        [DataMember]
        [Column("email_address")]
        public string Email { get; set; }

    }
}
