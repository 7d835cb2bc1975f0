/*
 * Groups three lists of DiagnosisMaster entries, favorites, a custom list and chronic problems,
 * returned together to a mobile client.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.DiagnosisMaster;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Mobile class for patient diagnosis
    /// </summary>
    [DataContract(Name = "PatientDiagnosisQuickPickSummary", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientDiagnosisQuickPickSummary : IExtensibleDataObject
    {
        /// <summary>
        /// Data Extension Object
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The full type name is spelled out because without it the simple name DiagnosisMaster
        /// would resolve to the namespace GalraNo.Contract.DiagnosisMaster, not the class inside
        /// it.
        /// </summary>
        [DataMember]
        public IEnumerable<GalraNo.Contract.DiagnosisMaster.DiagnosisMaster> TopNFavorites { get; set; }
        
        [DataMember]
        public IEnumerable<GalraNo.Contract.DiagnosisMaster.DiagnosisMaster> CustomList { get; set; }
        
        [DataMember]
        public IEnumerable<GalraNo.Contract.DiagnosisMaster.DiagnosisMaster> ChronicProblems { get; set; }
    }
}
