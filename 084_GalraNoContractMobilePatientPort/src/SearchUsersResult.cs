/*
 * Result of GetUsers, with matches split into three lists that all share the GaldaRelUser shape. A
 * category with no matches may arrive null or empty, so readers should handle both.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="SearchUsersResult", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class SearchUsersResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public List<GaldaRelUser> Users { get; set; }
        [DataMember]
        public List<GaldaRelUser> TaskGroups { get; set; }
        [DataMember]
        public List<GaldaRelUser> SecurityGroups { get; set; }
    }
}
