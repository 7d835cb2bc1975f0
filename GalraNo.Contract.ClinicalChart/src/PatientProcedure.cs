/*
 * Carries one procedure as a data contract, mostly column-tagged. Five members have no Column tag:
 * encounter time and zone abbreviation, provider and location names, and payer id. Billing detail
 * sits in fixed numbered slots: eight diagnosis codes, eight library ids numbered the same way,
 * and four modifiers. Create and modify stamps each pair a DateTime with an int zone.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A procedure on a patient's chart (a row of patient_procedure), with the time of its
    /// encounter.
    /// </summary>
    [DataContract(Name = "PatientProcedure", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientProcedure : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps members sent by a newer contract that this class lacks, so they are written back
        /// out unchanged.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("uniq_id")]
        public Guid UniqId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        /// <summary>
        /// The encounter time in the user's time zone.
        /// </summary>
        [DataMember]
        public DateTime EncTimestamp { get; set; }

        /// <summary>
        /// The zone travels as text next to EncTimestamp, so it is for display only; the DateTime
        /// itself carries no offset.
        /// </summary>
        [DataMember]
        public string EncounterTimeZoneAbbreviation { get; set; }

        [DataMember, Column("provider_id")]
        public Guid ProviderId { get; set; }

        /// <summary>
        /// ProviderName and LocationName sit next to their Guid ids but have no Column tag, and
        /// nothing in the type checks that a name agrees with its id.
        /// </summary>
        [DataMember]
        public string ProviderName { get; set; }

        [DataMember, Column("location_id")]
        public Guid LocationId { get; set; }

        [DataMember]
        public string LocationName { get; set; }

        /// <summary>
        /// PayerId has no Column tag and no name member beside it.
        /// </summary>
        [DataMember]
        public Guid PayerId { get; set; }

        [DataMember, Column("service_item_lib_id")]
        public Guid ServiceItemLibId { get; set; }

        [DataMember, Column("service_item_id")]
        public string ServiceItemId { get; set; }

        [DataMember, Column("service_item_desc")]
        public string ServiceItemDesc { get; set; }

        [DataMember, Column("cpt4_code_id")]
        public string Cpt4CodeId { get; set; }

        /// <summary>
        /// Amount is a decimal, so a value such as 0.10 is held exactly, which a double could not
        /// do; Units is a whole-number count.
        /// </summary>
        [DataMember, Column("units")]
        public int Units { get; set; }

        [DataMember, Column("amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// ServiceDate is a non-nullable DateTime, so an unset date reads as DateTime.MinValue.
        /// </summary>
        [DataMember, Column("service_date")]
        public DateTime ServiceDate { get; set; }

        [DataMember, Column("place_of_service")]
        public string PlaceOfService { get; set; }

        /// <summary>
        /// Tooth, Surface and Quadrant are free strings and can be null or empty.
        /// </summary>
        [DataMember, Column("tooth")]
        public string Tooth { get; set; }

        [DataMember, Column("surface")]
        public string Surface { get; set; }

        [DataMember, Column("quadrant")]
        public string Quadrant { get; set; }

        /// <summary>
        /// Diagnosis slots are fixed at eight, with code n in DiagnosisCodeIdn and the Guid in
        /// DiagnosisCodeLibIdn under the same number. A ninth diagnosis would need a new pair of
        /// members and columns.
        /// </summary>
        [DataMember, Column("diagnosis_code_id_1")]
        public string DiagnosisCodeId1 { get; set; }

        [DataMember, Column("diagnosis_code_id_2")]
        public string DiagnosisCodeId2 { get; set; }

        [DataMember, Column("diagnosis_code_id_3")]
        public string DiagnosisCodeId3 { get; set; }

        [DataMember, Column("diagnosis_code_id_4")]
        public string DiagnosisCodeId4 { get; set; }

        [DataMember, Column("diagnosis_code_id_5")]
        public string DiagnosisCodeId5 { get; set; }

        [DataMember, Column("diagnosis_code_id_6")]
        public string DiagnosisCodeId6 { get; set; }

        [DataMember, Column("diagnosis_code_id_7")]
        public string DiagnosisCodeId7 { get; set; }

        [DataMember, Column("diagnosis_code_id_8")]
        public string DiagnosisCodeId8 { get; set; }

        [DataMember, Column("diagnosis_code_lib_id_1")]
        public Guid DiagnosisCodeLibId1 { get; set; }

        [DataMember, Column("diagnosis_code_lib_id_2")]
        public Guid DiagnosisCodeLibId2 { get; set; }

        [DataMember, Column("diagnosis_code_lib_id_3")]
        public Guid DiagnosisCodeLibId3 { get; set; }

        [DataMember, Column("diagnosis_code_lib_id_4")]
        public Guid DiagnosisCodeLibId4 { get; set; }

        [DataMember, Column("diagnosis_code_lib_id_5")]
        public Guid DiagnosisCodeLibId5 { get; set; }

        [DataMember, Column("diagnosis_code_lib_id_6")]
        public Guid DiagnosisCodeLibId6 { get; set; }

        [DataMember, Column("diagnosis_code_lib_id_7")]
        public Guid DiagnosisCodeLibId7 { get; set; }

        [DataMember, Column("diagnosis_code_lib_id_8")]
        public Guid DiagnosisCodeLibId8 { get; set; }

        /// <summary>
        /// Four modifier slots, numbered 1 to 4 in the same way as the diagnosis slots.
        /// </summary>
        [DataMember, Column("modifier_id_1")]
        public string ModifierId1 { get; set; }

        [DataMember, Column("modifier_id_2")]
        public string ModifierId2 { get; set; }

        [DataMember, Column("modifier_id_3")]
        public string ModifierId3 { get; set; }

        [DataMember, Column("modifier_id_4")]
        public string ModifierId4 { get; set; }

        [DataMember, Column("note")]
        public string Note { get; set; }

        /// <summary>
        /// SuppressBillingInd stays a string while DeleteIndicator is a bool, so it holds its
        /// stored text as is.
        /// </summary>
        [DataMember, Column("suppress_billing_ind")]
        public string SuppressBillingInd { get; set; }

        [DataMember, Column("delete_ind")]
        public bool DeleteIndicator { get; set; }

        [DataMember, Column("source_product_id")]
        public string SourceProductId { get; set; }

        [DataMember, Column("created_by")]
        public int CreatedBy { get; set; }

        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        /// <summary>
        /// This int zone is paired with CreateTimestamp, as ModifyTimestampTz is with
        /// ModifyTimestamp.
        /// </summary>
        [DataMember, Column("create_timestamp_tz")]
        public int CreateTimestampTz { get; set; }

        [DataMember, Column("modified_by")]
        public int ModifiedBy { get; set; }

        [DataMember, Column("modify_timestamp")]
        public DateTime ModifyTimestamp { get; set; }

        [DataMember, Column("modify_timestamp_tz")]
        public int ModifyTimestampTz { get; set; }
    }
}
