/*
 * Carries a text message and the enrollment type that selects an ERx service, serialized as a data
 * contract in the GalraNo.Contract.Erx namespace.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Erx
{
    [DataContract(Name = "RequestMessage", Namespace = "GalraNo.Contract.Erx")]
    public class RequestMessage : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members the data contract serializer finds in the data but this class does not
        /// declare.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public enumEnrollmentType Type { get; set; }
    }
}
