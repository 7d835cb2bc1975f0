/*
 * Describes one row of a patient's diagnosis list for mobile clients, holding identifiers, codes,
 * dates and flags; PatientDiagnosisSummary groups these rows into unresolved and resolved lists.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient Diagnosis Listing class.
    /// </summary>
    [DataContract(Name = "PatientDiagnosisListing", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientDiagnosisListing : IExtensibleDataObject
    {
        /// <summary>
        /// Extension Data Object.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid UniqueId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DiagnosisCodeId { get; set; }

        [DataMember]
        public DateTime CreateTimestamp { get; set; }

        [DataMember]
        public string IcdCodeId { get; set; }

        [DataMember]
        public bool Chronic { get; set; }

        [DataMember]
        public DateTime EffectiveDate { get; set; }

        /// <summary>
        /// ExpiryDate, like the other DateTime members, is a value type, so an unset or missing
        /// value reads as DateTime.MinValue, not null.
        /// </summary>
        [DataMember]
        public DateTime ExpiryDate { get; set; }

        [DataMember]
        public bool DisableICDCode { get; set; }
       }
}
