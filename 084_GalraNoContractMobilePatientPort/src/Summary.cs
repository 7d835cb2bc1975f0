/*
 * Counters and a feature flag returned by GetPatientPortalSummary. Wire element names follow the
 * property names, so renaming a property breaks existing clients, and an absent count reads as 0.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name = "Summary", Namespace = "GalraNo.Contract.Mobile.PatientPortal")]
    public class Summary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public int InboxUnreadMessageCount { get; set; }
        [DataMember]
        public int PresciptionsInboxUnreadCount { get; set; }
        [DataMember]
        public bool IsGaldaRelEnabled { get; set; }
    }
}
