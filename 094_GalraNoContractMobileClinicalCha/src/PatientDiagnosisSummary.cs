/*
 * Returns a patient's diagnoses to a mobile client split into unresolved and resolved lists of
 * PatientDiagnosisListing rows, along with any confirmation messages.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient DiagnosisMobile Summary class.
    /// </summary>
    [DataContract(Name = "PatientDiagnosisSummary", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientDiagnosisSummary : IExtensibleDataObject
    {
        /// <summary>
        /// Extensibale Data Object.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The split is set by whoever fills the object; nothing here checks that an entry appears
        /// in only one list.
        /// </summary>
        [DataMember]
        public IEnumerable<PatientDiagnosisListing> UnresolvedDiagnosis { get; set; }

        [DataMember]
        public IEnumerable<PatientDiagnosisListing> ResolvedDiagnosis { get; set; }

        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }
    }
}
