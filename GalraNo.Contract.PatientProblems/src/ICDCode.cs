using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.PatientProblems
{
    /// <summary>
    /// An ICD code a SNOMED concept maps to, with its HCC categories.
    /// </summary>
    [DataContract(Name = "ICDCode", Namespace = "GalraNo.Contract.PatientProblems")]
    public class ICDCode : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string ICD { get; set; }

        [DataMember]
        public string Term { get; set; }

        [DataMember]
        public string NgHccId { get; set; }

        [DataMember]
        public string NgRxHccId { get; set; }

        /// <summary>The diagnosis code library the code belongs to.</summary>
        [DataMember]
        public Guid DiagnosisLibraryId { get; set; }
    }
}
