/*
 * Represents one procedure row in a patient's charge list, as returned by the charge manager's
 * summary and procedure queries and wrapped by the procedure summary. Most members carry a Column
 * attribute naming a source column; the location, time zone and diagnosis-expiry members carry
 * none, so they are set apart from those columns. The Guid and DateTime members are value types
 * that cannot be null, so they default to Guid.Empty and DateTime.MinValue when never set.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientProcedureListing", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientProcedureListing
    {
        [Column("uniq_id")]
        [DataMember]
        public Guid UniqId { get; set; }

        [DataMember]
        [Column("service_item_id")]
        public string ServiceItemId { get; set; }

        [DataMember]
        [Column("service_item_desc")]
        public string ServiceItemDesc { get; set; }

        [DataMember]
        [Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember]
        [Column("enc_timestamp")]
        public DateTime EncTimestamp { get; set; }

        [DataMember]
        [Column("service_date")]
        public DateTime ServiceDate { get; set; }

        [DataMember]
        [Column("provider_id")]
        public Guid ProviderId { get; set; }

        [DataMember]
        [Column("provider_description")]
        public string ProviderName { get; set; }

        /// <summary>
        /// Up to four diagnoses sit in fixed numbered slots rather than a list. Slot n's code pairs
        /// with the description and expiry flag of the same number, for example Diagnosis2CodeId
        /// with Diagnosis2Description and Diagnosis2Expired.
        /// </summary>
        [DataMember]
        [Column("diagnosis_code_id_1")]
        public string Diagnosis1CodeId { get; set; }

        [DataMember]
        [Column("diagnosis_code_id_2")]
        public string Diagnosis2CodeId { get; set; }

        [DataMember]
        [Column("diagnosis_code_id_3")]
        public string Diagnosis3CodeId { get; set; }

        [DataMember]
        [Column("diagnosis_code_id_4")]
        public string Diagnosis4CodeId { get; set; }

        [DataMember]
        [Column("diagnosis_description_1")]
        public string Diagnosis1Description { get; set; }

        [DataMember]
        [Column("diagnosis_description_2")]
        public string Diagnosis2Description { get; set; }

        [DataMember]
        [Column("diagnosis_description_3")]
        public string Diagnosis3Description { get; set; }

        [DataMember]
        [Column("diagnosis_description_4")]
        public string Diagnosis4Description { get; set; }

        [DataMember]
        [Column("cpt4_code_id")]
        public string Cpt4CodeId { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public string LocationName { get; set; }

        [DataMember]
        public string EncounterTimeZoneAbbreviation { get; set; }

        /// <summary>
        /// Defaults to false when unset, so an unset flag reads as not expired, even for an empty
        /// slot.
        /// </summary>
        [DataMember]
        public Boolean Diagnosis1Expired { get; set; }

        [DataMember]
        public Boolean Diagnosis2Expired { get; set; }

        [DataMember]
        public Boolean Diagnosis3Expired { get; set; }

        [DataMember]
        public Boolean Diagnosis4Expired { get; set; }
    }
}
