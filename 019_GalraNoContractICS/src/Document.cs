/*
 * A document inside a batch. It derives from DocumentMaster, so each instance carries the master's
 * ID, description and DocField index values alongside its own ID, BatchID, number and Pages. The
 * serializer writes base-class members before this class's members, and orders members
 * alphabetically within each class.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "Document")]
    public class Document : DocumentMaster
    {
        [DataMember]
        public Guid ID { get; set; }

        /// <summary>
        /// Holds the Guid of the Batch this document belongs to, matching that batch's ID.
        /// </summary>
        [DataMember]
        public Guid BatchID { get; set; }

        [DataMember]
        public int Nbr { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int SourceProductID { get; set; }

        [DataMember]
        public bool IsOCR { get; set; }

        [DataMember]
        public bool IsFeeTicket { get; set; }

        [DataMember]
        public IEnumerable<Page> Pages { get; set; }

        [DataMember]
        public int BatchSequenceNbr { get; set; }

        [DataMember]
        public string EnterpriseID { get; set; }

        [DataMember]
        public string PracticeID { get; set; }
    }
}
