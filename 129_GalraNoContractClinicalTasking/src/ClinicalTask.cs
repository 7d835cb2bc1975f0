using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace GalraNo.Contract.ClinicalTasking
{

    [DataContract(Name="ClinicalTask", Namespace="GalraNo.Contract.ClinicalTasking")]
    public class ClinicalTask : ToDoTask, IExtensibleDataObject
    {
        /// <summary>
        /// The 'new' hides the base ExtensionData, so unknown members read into a ClinicalTask land
        /// here and not in the base property.
        /// </summary>
        public new ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        // details
        [DataMember]
        public SimpleUser Creator { get; set; }
        [DataMember]
        public List<SimpleUser> AssignedUsers { get; set; }
        [DataMember]
        public List<TaskWorkgroup> AssignedGroups { get; set; }
        [DataMember]
        public List<Guid> Categories { get; set; }

        // user permissions
        [DataMember]
        public bool IsCreator { get; set; }
        [DataMember]
        public bool IsAssignedTo { get; set; }
        [DataMember]
        public bool IsAssignedBy { get; set; }
        [DataMember]
        public bool CanAccept { get; set; }
        [DataMember]
        public bool CanReject { get; set; }
        [DataMember]
        public bool CanRefillRequest { get; set; }
        [DataMember]
        public bool CanComplete { get; set; }
        [DataMember]
        public bool CanReassign { get; set; }

        // responses
        [DataMember]
        public List<UserResponse> UserResponses { get; set; }
        [DataMember]
        public List<GroupResponse> GroupResponses { get; set; }
    }

}
