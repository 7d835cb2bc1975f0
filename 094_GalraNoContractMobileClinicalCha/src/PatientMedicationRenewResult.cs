/*
 * Result contract that pairs a ClinicalChartResultMobile with an IsMedicationReadOnly switch. Only
 * System.Runtime.Serialization is imported, so ClinicalChartResultMobile must resolve from this
 * namespace or an enclosing one.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientMedicationRenewResult", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientMedicationRenewResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        public PatientMedicationRenewResult()
        {
        }

        [DataMember]
        public ClinicalChartResultMobile ClinicalChartResult { get; set; }

        [DataMember]
        public bool IsMedicationReadOnly { get; set; }
    }
}
