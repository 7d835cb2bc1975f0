using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.PatientVitalSigns
{
    /// <summary>
    /// Vital signs to save; with no encounter given, one is created at EncounterLocationId.
    /// </summary>
    [DataContract(Name = "PatientVitalSignsAddRequest", Namespace = "GalraNo.Contract.PatientVitalSigns")]
    public class PatientVitalSignsAddRequest
    {
        [DataMember]
        public PatientVitalSigns PatientVitalSigns { get; set; }

        [DataMember]
        public Guid EncounterLocationId { get; set; }
    }
}
