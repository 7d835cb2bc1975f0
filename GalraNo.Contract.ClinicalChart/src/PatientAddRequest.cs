using System.Runtime.Serialization;
using GalraNo.Contract.Persons;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A request to register a person as a patient: the person, the patient record and how to file
    /// them.
    /// </summary>
    [DataContract(Name = "PatientAddRequest", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientAddRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Person Person { get; set; }

        [DataMember]
        public Patient Patient { get; set; }

        /// <summary>
        /// True when the person exists and only the patient record is added.
        /// </summary>
        [DataMember]
        public bool AddPatientOnlyInd { get; set; }

        /// <summary>
        /// Whether the patient has an enterprise chart; null takes the enterprise preference.
        /// </summary>
        [DataMember]
        public bool? EnterpriseChartInd { get; set; }

        /// <summary>
        /// The user filing the patient; null takes the session user.
        /// </summary>
        [DataMember]
        public int? UserId { get; set; }
    }
}
