/*
 * Request contract that wraps one PatientMedicationMobile with its encounter location. Unlike the
 * allergy request, it has no duplicate switch.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientMedicationAddRequest", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientMedicationAddRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// DataContractSerializer does not call this constructor when reading, so setup placed here
        /// would not reach received objects.
        /// </summary>
        public PatientMedicationAddRequest()
        {
        }

        [DataMember]
        public PatientMedicationMobile PatientMedication { get; set; }

        [DataMember]
        public Guid EncounterLocationId { get; set; }

    }
}
