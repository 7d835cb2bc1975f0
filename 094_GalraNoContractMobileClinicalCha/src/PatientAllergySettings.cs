/*
 * Bundles the allergy lookup lists and the per-user permission flags sent to a mobile client for
 * viewing or editing a patient's allergies. Reactions and Severities hold AllergyReaction and
 * AllergySeverity contracts, while the flags are plain booleans with no logic tying them together
 * here.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient Allergy Settings
    /// </summary>
    [DataContract(Name = "PatientAllergySettings", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientAllergySettings : IExtensibleDataObject
    {
        /// <summary>
        /// Default contructor
        /// </summary>
        public PatientAllergySettings()
        { }

        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string CurrentLocationName { get; set; }

        [DataMember]
        public string CurrentProviderName { get; set; }

        [DataMember]
        public IEnumerable<AllergyReaction> Reactions { get; set; }

        [DataMember]
        public IEnumerable<AllergySeverity> Severities { get; set; }

        [DataMember]
        public bool ViewAllowed { get; set; }

        [DataMember]
        public bool AddAllowed { get; set; }

        [DataMember]
        public bool DeleteAllowed { get; set; }

        [DataMember]
        public bool UpdateAllowed { get; set; }

        /// <summary>
        /// Serialized separately from DeleteReasonRequired; this type does not enforce any relation
        /// between the two.
        /// </summary>
        [DataMember]
        public bool DeletePromptForReason { get; set; }

        [DataMember]
        public bool DeleteReasonRequired { get; set; }
    }
}
