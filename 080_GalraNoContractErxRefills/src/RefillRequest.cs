/*
 * Summarizes one incoming refill request for lists, and is passed back into detail calls and
 * nested in approval and denial messages. Four properties carry Column attributes naming database
 * columns, and ExtensionData keeps unknown members.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ErxRefills
{
    [DataContract(Name = "RefillRequest", Namespace = "GalraNo.Contract.ErxRefills")]
    public class RefillRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// PatientName and ExclusionList are not initialized and stay null, unlike the other
        /// strings. RefillDate stays DateTime.MinValue and MatchedPersonId stays Guid.Empty until
        /// set.
        /// </summary>
        public RefillRequest()
        {
            RequestId = Guid.Empty;
            WorkflowTaskId = Guid.Empty;
            MedicationName = string.Empty;
            RequestedRefillQuantity = 0;
            Sig = string.Empty;
        }

        [DataMember]
        [Column("request_id")]
        public Guid RequestId { get; set; }

        [DataMember]
        [Column("workflow_task_id")]
        public Guid WorkflowTaskId { get; set; }

        [DataMember]
        [Column("request_med")]
        public string MedicationName { get; set; }

        [DataMember]
        [Column("req_refill_qty")]
        public int RequestedRefillQuantity { get; set; }

        /// <summary>
        /// From Sig onward the properties have no Column attribute, so they name no database
        /// column.
        /// </summary>
        [DataMember]
        public string Sig { get; set; }

        [DataMember]
        public string PatientName { get; set; }

        [DataMember]
        public DateTime RefillDate { get; set; }

        [DataMember]
        public Guid MatchedPersonId { get; set; }

        [DataMember]
        public string ExclusionList { get; set; }
    }
}
