/*
 * Addressable party with an id, a name and a type. It is used for ToList recipients, GetSenderList
 * and all three groups in SearchUsersResult.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="GaldaRelUser", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class GaldaRelUser : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string AddressId { get; set; }
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Type is a plain string, so no set of allowed values is checked on the wire.
        /// </summary>
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }
    }
}
