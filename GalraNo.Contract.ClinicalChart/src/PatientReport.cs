/*
 * Carries one report's listing data as a data contract: the report, person, case and encounter
 * keys, the encounter time and a description, each tagged with its column.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A report filed to a patient encounter.
    /// </summary>
    [DataContract(Name = "PatientReport", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientReport : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("report_id")]
        public Guid ReportId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        /// <summary>
        /// CaseId is a string while the other ids are Guids, so it is matched as text.
        /// </summary>
        [DataMember, Column("case_id")]
        public string CaseId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        /// <summary>
        /// EncounterTimestamp is non-nullable and reads as DateTime.MinValue when unset.
        /// </summary>
        [DataMember, Column("enc_timestamp")]
        public DateTime EncounterTimestamp { get; set; }

        [DataMember, Column("report_desc")]
        public string ReportDescription { get; set; }
    }
}
