/*
 * Holds one row of the telephone call list: the encounter timestamp with its time zone string, who
 * took the call, the call details and the reasons.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalChart;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "TelephoneCallListing", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class TelephoneCallListing
    {
        [DataMember]
        [Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember]
        [Column("enc_timestamp")]
        public DateTime EncTimestamp { get; set; }

        [DataMember]
        [Column("enc_timestamp_tz")]
        public string EncTimestampTz { get; set; }

        /// <summary>
        /// Has no Column attribute, so this display form is set apart from the raw timestamp and
        /// zone it accompanies.
        /// </summary>
        [DataMember]
        public string EncTimestampFormatted { get; set; }

        [DataMember]
        [Column("taken_by")]
        public string TakenBy { get; set; }

        [DataMember]
        [Column("call_details")]
        public string CallDetails { get; set; }

        /// <summary>
        /// Reason here is a list of strings, whereas TelephoneCall carries a single TemplateType.
        /// </summary>
        [DataMember]
        public IEnumerable <string> Reason { get; set; }
    }
}
