/*
 * Maps one template audit row onto a serializable record. Each property carries a DataMember for
 * the service contract and a Column name that the data layer binds. ExtensionData holds contract
 * members this class does not declare, so they survive being sent on.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A medical records template filled for a patient encounter.
    /// </summary>
    [DataContract(Name = "TemplateAudit", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class TemplateAudit : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Enterprise and practice ids are text, not numbers.
        /// </summary>
        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember, Column("group_enc_id")]
        public Guid GroupEncounterId { get; set; }

        [DataMember, Column("enc_timestamp")]
        public DateTime EncounterTimestamp { get; set; }

        /// <summary>
        /// Time zone reference for EncounterTimestamp, kept beside it as an int.
        /// </summary>
        [DataMember, Column("enc_timestamp_tz")]
        public int EncounterTimestampTimeZone { get; set; }

        [DataMember, Column("template_id")]
        public Guid TemplateId { get; set; }

        [DataMember, Column("template_name")]
        public string TemplateName { get; set; }

        [DataMember, Column("template_display_name")]
        public string TemplateDisplayName { get; set; }

        [DataMember, Column("template_type")]
        public string TemplateType { get; set; }

        [DataMember, Column("perm_pos")]
        public int PermPos { get; set; }

        /// <summary>
        /// A Guid left unset reads as Guid.Empty, not null.
        /// </summary>
        [DataMember, Column("casemgt_case_id")]
        public Guid CaseManagementId { get; set; }
    }
}
