using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient Diagnosis Detail class.
    /// </summary>
    [DataContract(Name = "PatientDiagnosisDetail", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientDiagnosisDetail : IExtensibleDataObject
    {
        /// <summary>
        /// Extension Data Object
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The full diagnosis record, with encounter time and read-only flag.
        /// </summary>
        [DataMember]
        public PatientDiagnosisMobile PatientDiagnosisMobile { get; set; }

        /// <summary>
        /// IEnumerable of ConfirmationMessage class.
        /// </summary>
        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }
    }
}
