/*
 * Note tied to a request by RequestId, sent to AddPrescriptionNote and embedded as
 * RequestResponse.ResponseNote. Its author is carried only as first and last name strings, with no
 * user id.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="GaldaRelNote", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class GaldaRelNote : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public string RequestId { get; set; }
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public string CreatedByFirstName { get; set; }
        [DataMember]
        public string CreatedByLastName { get; set; }
    }
}
