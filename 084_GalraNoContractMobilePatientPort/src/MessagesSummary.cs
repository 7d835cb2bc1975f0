/*
 * Wrapper returned by all five message folder operations. Messages is an IEnumerable, so a lazily
 * built sequence runs only when the response is serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name = "MessagesSummary", Namespace = "GalraNo.Contract.Mobile.PatientPortal")]
    public class MessagesSummary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public IEnumerable<MessageListing> Messages { get; set; }
    }
}
