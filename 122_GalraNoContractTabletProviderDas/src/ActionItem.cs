/*
 * Holds one dashboard entry for data-contract serialization: kind, listing time, text, linked
 * patient and attachment flag; ProviderDashboardSummary lists these.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Tablet.ProviderDashboard
{
    [DataContract]
    public class ActionItem
    {
        [DataMember]
        public Guid ItemId { get; set; }

        /// <summary>
        /// Several kind names share a value: LabResult and OrderLab both equal PaqLabOrder.
        /// </summary>
        [DataMember]
        public ActionItemType ActionItemType { get; set; }

        [DataMember]
        public DateTime ListingDateTime { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string AssociatedPatientName { get; set; }

        [DataMember]
        public Guid AssociatedPersonId { get; set; }

        [DataMember]
        public bool HasAttachment { get; set; }
    }
}
