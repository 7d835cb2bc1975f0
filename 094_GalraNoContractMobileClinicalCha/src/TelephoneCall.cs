/*
 * Describes one telephone call tied to an encounter, a location and a person. The call date and
 * time are strings rather than DateTime values, so they keep whatever format the source columns
 * hold. The encounter timestamp's time zone is carried in a separate string.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;
using GalraNo.Contract.ClinicalChart;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "TelephoneCall", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class TelephoneCall
    {
        [DataMember]
        [Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember]
        [Column("enc_timestamp")]
        public DateTime EncounterTimestamp { get; set; }

        [DataMember]
        [Column("enc_timestamp_tz")]
        public string EncTimestampTz { get; set; }

        [DataMember]
        [Column("location_id")]
        public Guid LocationId { get; set; }

        [DataMember]
        [Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember]
        [Column("msg_date")]
        public string CallDate { get; set; }

        [DataMember]
        [Column("mas_time")]
        public string CallTime{ get; set; }

        [DataMember]
        [Column("taken_by")]
        public string TakenBy{ get; set; }

        /// <summary>
        /// Has no Column attribute, so it is filled apart from the column-tagged members.
        /// </summary>
        [DataMember]
        public TemplateType Reason { get; set; }
    }
}
