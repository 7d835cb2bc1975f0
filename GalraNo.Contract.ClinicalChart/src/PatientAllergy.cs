using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// An allergy on a patient's chart (a row of patient_allergy). Dates are DateTime.MinValue when
    /// not set.
    /// </summary>
    [DataContract(Name = "PatientAllergy", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientAllergy : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("uniq_id")]
        public Guid UniqueId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember, Column("provider_id")]
        public Guid ProviderId { get; set; }

        [DataMember]
        public string ProviderName { get; set; }

        [DataMember, Column("location_id")]
        public Guid LocationId { get; set; }

        [DataMember]
        public string LocationName { get; set; }

        [DataMember, Column("allergy_id")]
        public string AllergyId { get; set; }

        [DataMember, Column("description")]
        public string Description { get; set; }

        [DataMember, Column("allergy_type")]
        public string AllergyType { get; set; }

        /// <summary>
        /// The allergy type id as stored with the allergy.
        /// </summary>
        [DataMember, Column("allergy_type_id")]
        public int AllergyTypeId { get; set; }

        /// <summary>
        /// The description of the allergy type in the legacy numbering.
        /// </summary>
        [DataMember]
        public string LegacyType { get; set; }

        /// <summary>
        /// The allergy type id in the legacy numbering; the one written to allergy_type_id.
        /// </summary>
        [DataMember]
        public int LegacyTypeId { get; set; }

        [DataMember, Column("date_onset")]
        public DateTime DateOnset { get; set; }

        [DataMember, Column("date_resolved")]
        public DateTime DateResolved { get; set; }

        [DataMember, Column("allergy_comment")]
        public string AllergyComment { get; set; }

        /// <summary>
        /// The reactions as one display text.
        /// </summary>
        [DataMember, Column("rxn_desc")]
        public string RxnDesc { get; set; }

        /// <summary>
        /// The reactions entered, one per entry.
        /// </summary>
        [DataMember]
        public List<string> RxnDescList { get; set; }

        /// <summary>
        /// The severity code of each entry of RxnDescList, at the same index; empty or "-1" for
        /// none.
        /// </summary>
        [DataMember]
        public List<string> RxnSeverityCodeList { get; set; }

        [DataMember, Column("severity_code")]
        public string SeverityCode { get; set; }

        [DataMember, Column("intolerance_ind")]
        public string IntoleranceIndicator { get; set; }

        [DataMember, Column("causative_agent")]
        public string CausativeAgent { get; set; }

        [DataMember, Column("source_product_id")]
        public string SourceProductId { get; set; }

        /// <summary>
        /// The drug utilization review audit the allergy was last reviewed in.
        /// </summary>
        [DataMember]
        public Guid AuditId { get; set; }

        [DataMember, Column("created_by")]
        public string CreatedBy { get; set; }

        [DataMember, Column("create_timestamp")]
        public DateTime CreatedWhen { get; set; }

        [DataMember, Column("create_timestamp_tz")]
        public int CreatedTimeZone { get; set; }

        [DataMember, Column("modified_by")]
        public string ModifiedBy { get; set; }

        [DataMember, Column("modify_timestamp")]
        public DateTime ModifiedWhen { get; set; }

        [DataMember, Column("modify_timestamp_tz")]
        public int ModifiedTimeZone { get; set; }
    }
}
