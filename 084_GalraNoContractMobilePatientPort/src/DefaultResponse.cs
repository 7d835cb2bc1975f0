/*
 * Name–value pair with an id, returned as a list by GetDefaultResponses. Like the other contracts
 * here, it keeps unrecognized incoming elements in ExtensionData.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name = "DefaultResponse", Namespace = "GalraNo.Contract.Mobile.PatientPortal")]
    public class DefaultResponse : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public string DefaultName { get; set;}
        [DataMember]
        public string DefaultValue { get; set;}
        [DataMember]
        public string Id { get; set; }
    }
}
