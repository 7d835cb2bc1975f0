/*
 * Document type definition that Document inherits: identity, description, number, two flags, and
 * the DocField list of IndexValue entries describing its index fields.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "DocumentMaster")]
    public class DocumentMaster : Base
    {
        [DataMember]
        public Guid DocumentMasterID { get; set; }

        [DataMember]
        public string MasterDescription { get; set; }

        [DataMember]
        public int DocumentMasterNbr { get; set; }

        [DataMember]
        public bool SignatureRequired { get; set; }

        [DataMember]
        public bool WorkflowActive { get; set; }

        /// <summary>
        /// Null and an empty sequence are distinct values on the wire.
        /// </summary>
        [DataMember]
        public IEnumerable<IndexValue> DocField { get; set; }
    }
}
