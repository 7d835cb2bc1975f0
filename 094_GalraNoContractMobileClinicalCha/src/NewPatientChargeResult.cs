/*
 * Data contract that pairs a ClinicalChartResult with a list of PatientProcedure records, together
 * with the location and encounter identifiers and the encounter timestamp.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.OrganizationalUnits;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "NewPatientChargeResult", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class NewPatientChargeResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public ClinicalChartResult ClinicalChartResult { get; set; }
        [DataMember]
        public List<PatientProcedure> PatientProcedures { get; set; }
        [DataMember]
        public Guid LocationId { get; set; }
        [DataMember]
        public string LocationName { get; set; }
        /// <summary>
        /// EncounterId and EncTimestamp travel as a pair. If EncTimestamp is never set, it is sent
        /// as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public Guid EncounterId { get; set; }
        [DataMember]
        public DateTime EncTimestamp { get; set; }
    }
}
