/*
 * Carries one refill request, with its pharmacy, provider and medication fields, as a serializable
 * data contract that keeps any members it does not declare.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.DataAccess.Erx
{
    [DataContract]
    public class ErxRefillDetails : IExtensibleDataObject
    {
        #region "ExtensionData"
        /// <summary>
        /// The data contract serializer stores incoming members not declared here in this object
        /// and writes them back out, so extra fields survive a read-then-resend pass.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
        #endregion

        #region "GetSet Methods"

        [DataMember] public Guid RequestId { get; set; }
        [DataMember] public Guid MessageId { get; set; }
        [DataMember] public string NdcId { get; set; }
        [DataMember] public Guid PersonId { get; set; }
        [DataMember] public string RequestingNcpdpId { get; set; }
        /// <summary>
        /// Quantities, amounts, days supply and last fill date are plain strings, so nothing here
        /// parses or range-checks them; values pass through as sent.
        /// </summary>
        [DataMember] public string RequestedRefillQuantity { get; set; }
        [DataMember] public Guid ProviderId { get; set; }
        [DataMember] public Guid PharmacyId { get; set; }
        [DataMember] public string PharmacyName { get; set; }
        [DataMember] public string RequestedAmount { get; set; }
        [DataMember] public Guid WorkflowTaskId { get; set; }
        [DataMember] public string Sig { get; set; }
        [DataMember] public string DaysSupply { get; set; }
        [DataMember] public string LastFillDate { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public string RxRequestName { get; set; }
        /// <summary>
        /// A member missing from incoming data leaves its property at the default, so Guids read
        /// Guid.Empty and this timestamp reads default(DateTime).
        /// </summary>
        [DataMember] public DateTime CreateTimestamp { get; set; }
        [DataMember] public string PharmacyNcpdpId { get; set; }
        [DataMember] public string PharmacyAddressLine1 { get; set; }
        [DataMember] public string PharmacyCity { get; set; }
        [DataMember] public string PharmacyState { get; set; }
        [DataMember] public string PharmacyZip { get; set; }
        [DataMember] public string PharmacyPhone { get; set; }
        [DataMember] public string RequestedMed { get; set; }
        [DataMember] public string DeaClass { get; set; }
        [DataMember] public string PracticeId { get; set; }

        #endregion
    }

}
