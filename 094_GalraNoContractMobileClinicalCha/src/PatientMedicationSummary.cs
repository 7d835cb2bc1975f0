using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// PatientMedication Summary
    /// </summary>
    [DataContract(Name = "PatientMedicationSummary", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientMedicationSummary : IExtensibleDataObject
    {
        /// <summary>
        /// ExtensionData
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// PatientMedicationListings
        /// </summary>
        [DataMember]
        public IEnumerable<PatientMedicationListing> PatientMedicationListings { get; set; }

        /// <summary>
        /// ConfirmationMessages
        /// </summary>
        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }

        /// <summary>
        /// ActiveMedications
        /// </summary>
        [DataMember]
        public IEnumerable<PatientMedicationListing> ActiveMedications { get; set; }

        /// <summary>
        /// InActiveMedications
        /// </summary>
        [DataMember]
        public IEnumerable<PatientMedicationListing> InActiveMedications { get; set; }

        /// <summary>
        ///  PendingMedications
        /// </summary>
        [DataMember]
        public IEnumerable<PatientMedicationListing> PendingMedications { get; set; }
    }
}
