/*
 * Request contract that pairs one PatientDiagnosisMobile with an encounter location and keeps
 * unknown members in ExtensionData for round-trips.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientDiagnosisAddRequest", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientDiagnosisAddRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        public PatientDiagnosisAddRequest()
        {

        }

        [DataMember]
        public PatientDiagnosisMobile PatientDiagnosis { get; set; }

        /// <summary>
        /// EncounterLocationId is Guid.Empty if the client omits it.
        /// </summary>
        [DataMember]
        public Guid EncounterLocationId { get; set; }

    }
}
