/*
 * Maps an email filed to an encounter to a data contract, with each member naming its column. It
 * links the email to a person and an encounter, and records where the email file is kept through
 * the Location and SubLocation strings.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// An email filed to a patient encounter.
    /// </summary>
    [DataContract(Name = "PatientEmail", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientEmail : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("email_id")]
        public Guid EmailId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        /// <summary>
        /// This is the same enc_timestamp and enc_timestamp_tz pair that PatientEncounter maps; the
        /// time zone is an int kept beside the DateTime and is not applied to it here.
        /// </summary>
        [DataMember, Column("enc_timestamp")]
        public DateTime EncounterTimestamp { get; set; }

        [DataMember, Column("enc_timestamp_tz")]
        public int EncounterTimestampTimeZone { get; set; }

        [DataMember, Column("email_desc")]
        public string EmailDescription { get; set; }

        [DataMember, Column("email_file")]
        public string EmailFile { get; set; }

        [DataMember, Column("location")]
        public string Location { get; set; }

        [DataMember, Column("sub_location")]
        public string SubLocation { get; set; }
    }
}
