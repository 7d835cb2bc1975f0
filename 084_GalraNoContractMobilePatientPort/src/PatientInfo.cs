/*
 * Patient id and name returned by GetPatientInfoFromEncounterId. PatientId is a string here, while
 * NewMessage and RequestResponse carry patient ids as Guids.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name = "PatientInfo", Namespace = "GalraNo.Contract.Mobile.PatientPortal")]
    public class PatientInfo : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public string PatientId { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
    }
}
