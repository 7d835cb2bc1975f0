using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// What the user may do with patient orders.
    /// </summary>
    [DataContract(Name = "PatientOrderSettings", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientOrderSettings : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public bool ViewAllowed { get; set; }
    }
}
