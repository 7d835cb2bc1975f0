/*
 * Carries one equipment report as a data contract of four members, each tagged with a Column name,
 * while ExtensionData keeps any unknown members across a round trip.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A report from medical equipment filed for the patient.
    /// </summary>
    [DataContract(Name = "PatientEquipmentReport", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientEquipmentReport : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("uniq_id")]
        public Guid UniqId { get; set; }

        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        [DataMember, Column("equip_report_description")]
        public string EquipmentReportDescription { get; set; }

        /// <summary>
        /// TestStatus is free text rather than an enum, so any stored status value passes through
        /// unchanged.
        /// </summary>
        [DataMember, Column("test_status")]
        public string TestStatus { get; set; }
    }
}
