/*
 * Request contract that wraps one PatientAllergyMobile with the encounter location it is recorded
 * under and an AcceptDuplicate switch.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientAllergyAddRequest", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientAllergyAddRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        public PatientAllergyAddRequest()
        {

        }

        [DataMember]
        public PatientAllergyMobile PatientAllergy { get; set; }

        [DataMember]
        public Guid EncounterLocationId { get; set; }

        /// <summary>
        /// AcceptDuplicate is false when the client leaves it out of the payload.
        /// </summary>
        [DataMember]
        public bool AcceptDuplicate { get; set; }
    }
}
