/*
 * Carries the options for creating an encounter: five flags choose which parts are defaulted or
 * copied, and two ids name earlier encounters to copy from. Both ids are non-nullable Guids, so an
 * id the sender leaves unset arrives as Guid.Empty rather than null.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// How a new encounter is filled from the practice defaults and the previous encounter.
    /// </summary>
    [DataContract(Name = "EncounterAddSettings", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class EncounterAddSettings : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public bool AddPatientEncounterOnlyIndicator { get; set; }

        [DataMember]
        public bool DefaultEncounterDetailsIndicator { get; set; }

        [DataMember]
        public bool DefaultEncounterDiagsIndicator { get; set; }

        [DataMember]
        public bool DefaultEncounterInsuranceIndicator { get; set; }

        [DataMember]
        public bool CopyEncounterPayersIndicator { get; set; }

        [DataMember]
        public Guid PreviousEncounterId { get; set; }

        [DataMember]
        public Guid PreviousBillableEncounterId { get; set; }
    }
}
