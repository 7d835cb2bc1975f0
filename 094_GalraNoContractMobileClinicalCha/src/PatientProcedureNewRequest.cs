using System;
using System.Runtime.Serialization;

using GalraNo.Contract.ProcedureMaster;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Mobile class that needed because of enctimestamp
    /// </summary>
    [DataContract(Name = "PatientProcedureNewRequest", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientProcedureNewRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Extension Data
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Contructor
        /// </summary>
        public PatientProcedureNewRequest()
        {

        }
        /// <summary>
        /// This contains procedure information from Procedure Master
        /// </summary>
        [DataMember]
        public GalraNo.Contract.ProcedureMaster.ProcedureMaster ProcedureMaster { get; set; }

        /// <summary>
        /// Location Guid
        /// This is location unique id
        /// </summary>
        [DataMember]
        public Guid LocationId { get; set; }

        /// <summary>
        /// Location Name
        /// This is location name
        /// </summary>
        [DataMember]
        public string LocationName { get; set; }

        /// <summary>
        /// EncounterId
        /// </summary>
        [DataMember]
        public Guid EncounterId { get; set; }

        /// <summary>
        /// Encounter Timestamp
        /// </summary>
        [DataMember]
        public DateTime EncTimestamp { get; set; }
    }
}
