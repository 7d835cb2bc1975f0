using System.Runtime.Serialization;

namespace GalraNo.Contract.PatientVitalSigns
{
    /// <summary>
    /// What the vital signs screen needs to know of the patient.
    /// </summary>
    [DataContract(Name = "PatientDetails", Namespace = "GalraNo.Contract.PatientVitalSigns")]
    public class PatientDetails
    {
        [DataMember]
        public string PatientGender { get; set; }

        [DataMember]
        public PatientTypes PatientType { get; set; }

        [DataMember]
        public bool IsDiabetic { get; set; }
    }
}
