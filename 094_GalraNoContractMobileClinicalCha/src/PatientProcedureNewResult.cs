/*
 * Result contract that pairs a ClinicalChartResult with a single PatientProcedure.
 * NewPatientChargeResult, by contrast, carries a list of them along with encounter and location
 * data.
 */
using GalraNo.Contract.ClinicalChart;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientProcedureNewResult", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientProcedureNewResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        public PatientProcedureNewResult()
        {
        }

        [DataMember]
        public ClinicalChartResult ClinicalChartResult { get; set; }

        [DataMember]
        public PatientProcedure PatientProcedure { get; set; }
    }
}
