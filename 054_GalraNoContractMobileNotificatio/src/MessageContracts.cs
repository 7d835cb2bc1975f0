using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Contract;
using System.ServiceModel;

namespace GalraNo.Contract.Mobile.Notifications
{
    #region NotificationInfo

    /// <summary>
    /// Structure containing information about a list of mobile user notifications
    /// </summary>
    [DataContract(Name = "NotificationInfo", Namespace = "GalraNo.Contract.Mobile.Notifications")]
    public class NotificationInfo
    {
        /// <summary>
        /// The number of notifications associated with a mobile user.
        /// </summary>
        [DataMember]
        public int Count { get; set; }

        /// <summary>
        /// Date and time of the latest notification item.
        /// </summary>
        [DataMember]
        public Nullable<DateTime> LatestTimestamp { get; set; }
    }
    #endregion

    #region PharmacyRefillRequest

    /// <summary>
    /// Structure containing information about a pharmacy refill request
    /// </summary>
    [DataContract(Name = "PharmacyRefillRequest", Namespace = "GalraNo.Contract.Mobile.Notifications")]
    public class PharmacyRefillRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members the receiver does not know, such as those added by a newer contract
        /// version, so they survive a round trip instead of being dropped.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The refill request id.
        /// </summary>
        [DataMember]
        public Guid RequestId { get; set; }

        /// <summary>
        /// The associated workflow task id, if any.
        /// </summary>
        [DataMember]
        public Nullable<Guid> WorkflowTaskId { get; set; }

        /// <summary>
        /// Date and time the request was created.
        /// </summary>
        [DataMember]
        public DateTime CreateTimestamp { get; set; }
    }
    #endregion

    #region UserInfo

    /// <summary>
    /// Identifies one user whose notifications are requested. MobileUserId has no DataMember
    /// attribute, so it is never serialized under the DataContract serializer and arrives as
    /// Guid.Empty on the service side.
    /// </summary>
    [DataContract(Name = "UserInfo", Namespace = "GalraNo.Contract.Mobile.Notifications")]
    public class UserInfo : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps unknown members from newer clients so that a round trip preserves them.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The Enterprise 360 user Id.
        /// </summary>
        [DataMember]
        public int UserId { get; set; }

        /// <summary>
        /// The iQ enterprise id.
        /// </summary>
        [DataMember]
        public string EnterpriseId { get; set; }

        /// <summary>
        /// The iQ practice id.
        /// </summary>
        [DataMember]
        public string PracticeId { get; set; }

        /// <summary>
        /// The mobile identifier for a user.
        /// </summary>
        public Guid MobileUserId { get; set; }
    }
    #endregion

    #region UserNotification

    /// <summary>
    /// Stucture containing information about a mobile user's notifications.
    /// </summary>
    [DataContract(Name = "UserNotification", Namespace = "GalraNo.Contract.Mobile.Notifications")]
    public class UserNotification : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps unrecognized members so that a UserNotification passed through an older peer keeps
        /// the fields it did not understand.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The Enterprise 360 user Id.
        /// </summary>
        [DataMember]
        public int UserId { get; set; }

        /// <summary>
        /// The number of provider approval queue items.
        /// </summary>
        [DataMember]
        public NotificationInfo ProviderApprovalQueue { get; set; }

        /// <summary>
        /// The number of inbox items.
        /// </summary>
        [DataMember]
        public NotificationInfo Inbox { get; set; }

        /// <summary>
        /// The number of new prescription items.
        /// </summary>
        [DataMember]
        public NotificationInfo PrescriptionInbox { get; set; }

        /// <summary>
        /// The number of tasks assigned to the user.
        /// </summary>
        [DataMember]
        public NotificationInfo Task { get; set; }

        /// <summary>
        /// Number of unprocessed refill requests
        /// </summary>
        [DataMember]
        public NotificationInfo PharmacyRefillRequest { get; set; }
    }
    #endregion
}
