/*
 * Request contract listing the ProcedureMaster entries to charge, together with the encounter,
 * encounter timestamp and location they apply to.
 */
using GalraNo.Contract.ProcedureMaster;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientChargeNewRequest", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientChargeNewRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Here a bare ProcedureMaster would resolve to the GalraNo.Contract.ProcedureMaster
        /// namespace, so the type name is written in full.
        /// </summary>
        [DataMember]
        public List<GalraNo.Contract.ProcedureMaster.ProcedureMaster> Procedures { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }
        [DataMember]
        public string LocationName { get; set; }

        [DataMember]
        public Guid EncounterId { get; set; }

        [DataMember]
        public DateTime EncTimestamp { get; set; }
    }
}
