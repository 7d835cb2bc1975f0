/*
 * Carries the lookup lists, current provider and location names, and the permission and display
 * flags a mobile client receives for diagnoses. Status and Severities come from the shared
 * clinical chart contracts, while the remaining members are plain values with no logic linking
 * them in this type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalChart;

namespace GalraNo.Contract.Mobile.ClinicalChart
{

    /// <summary>
    /// Dianosis Setting Class
    /// </summary>
    [DataContract(Name = "PatientDiagnosisSettings", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientDiagnosisSettings : IExtensibleDataObject
    {
        /// <summary>
        ///  Extension Data Object
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        ///     Risk Adjust Indicator Flag
        /// </summary>
        [DataMember]
        public bool RiskAdjustIndicator { get; set; }

        /// <summary>
        /// Status
        /// </summary>
        [DataMember]
        public IEnumerable<DiagnosisStatus> Status { get; set; }

        /// <summary>
        /// Diagnosis Severity
        /// </summary>
        [DataMember]
        public IEnumerable<DiagnosisSeverity> Severities { get; set; }

        [DataMember]
        public string CurrentProviderName { get; set; }

        [DataMember]
        public string CurrentLocationName { get; set; }

        /// <summary>
        /// Serialized alongside the separate Allowed flags; this type does not derive any one of
        /// them from the others.
        /// </summary>
        [DataMember]
        public bool IsReadOnly { get; set; }

        [DataMember]
        public bool ViewAllowed { get; set; }

        [DataMember]
        public bool AddAllowed { get; set; }

        [DataMember]
        public bool DeleteAllowed { get; set; }

        [DataMember]
        public bool UpdateAllowed { get; set; }

        [DataMember]
        public bool ShowMyPreference { get; set; }

        /// <summary>
        /// Unlike the boolean flags, ShowChronicProblems and ShowTrackedProblems are strings, so
        /// their values pass through as sent without any conversion here.
        /// </summary>
        [DataMember]
        public string ShowChronicProblems { get; set; }

        [DataMember]
        public string ShowTrackedProblems { get; set; }
    }
}
