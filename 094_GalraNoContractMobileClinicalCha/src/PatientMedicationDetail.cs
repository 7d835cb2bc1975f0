using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// PatientMedicationDetail
    /// </summary>
    [DataContract(Name = "PatientMedicationDetail", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientMedicationDetail : IExtensibleDataObject
    {
        /// <summary>
        /// ExtensionData
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// PatientMedicationMobile
        /// </summary>
        [DataMember]
        public PatientMedicationMobile PatientMedicationMobile { get; set; }
    }
}
