/*
 * Carries a refill denial: the original request, a coded reason and a free-text note, with
 * ExtensionData keeping unknown members.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.ErxRefills
{
    [DataContract(Name = "DeniedRefillRequest", Namespace = "GalraNo.Contract.ErxRefills")]
    public class DeniedRefillRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        public DeniedRefillRequest()
        {
            Request = new RefillRequest();
            // Set explicitly because the enum's default value 0 is ePERSON_UNKNOWN, not eNONE.
            Reason = DenyReason.eNONE;
            Note = string.Empty;
        }

        [DataMember]
        public RefillRequest Request { get; set; }

        [DataMember]
        public DenyReason Reason { get; set; }

        [DataMember]
        public string Note { get; set; }
    }
}
