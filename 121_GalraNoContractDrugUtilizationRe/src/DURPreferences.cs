/*
 * Bundles the switches and severity thresholds that steer a drug review as a WCF data contract.
 * These cover which checks to run, where override text is required, and level settings for
 * contraindications, geriatric and pediatric precautions, and interactions. The class has no
 * constructor or logic, so every flag starts false and every level 0 until set. Level settings
 * come in pairs of a current value and a Default value, with Use flags beside some of them.
 * Nothing in this class relates a pair to its default.
 */
using System;
using System.Runtime.Serialization;


namespace GalraNo.Contract.DrugUtilizationReview
{
    #region DURPreferences

    [DataContract(Name = "DURPreferences", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class DURPreferences : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        [DataMember()]
        public Boolean CheckInteraction { get; set; }

        [DataMember()]
        public Boolean CheckContraindications { get; set; }

        [DataMember()]
        public Boolean CheckDuplicateMeds { get; set; }

        [DataMember()]
        public Boolean IsRenew { get; set; }

        [DataMember()]
        public Boolean IsReviewMode { get; set; }

        /// <summary>
        /// [DataMember] without parentheses applies the same attribute as [DataMember()].
        /// </summary>
        [DataMember]
        public Boolean IsCheckUDM { get; set; }

        [DataMember]
        public Boolean IncludeStoppedToday { get; set; }

        [DataMember]
        public Boolean TextRequiredForContraindication { get; set; }

        [DataMember]
        public Boolean TextRequiredForAllergy { get; set; }

        [DataMember]
        public Boolean TextRequiredForDrug { get; set; }

        [DataMember]
        public Boolean TextRequiredForDuplicateMedication { get; set; }

        [DataMember()]
        public int ContraindicationDirectLevelDefault { get; set; }

        [DataMember()]
        public int ContraindicationRelatedLevelDefault { get; set; }

        [DataMember()]
        public int GeriatricPrecautionLevelDefault { get; set; }

        [DataMember()]
        public int PediatricPrecautionLevelDefault { get; set; }

        /// <summary>
        /// GeriatricAge is stored as given, with no range or unit check in this class.
        /// </summary>
        [DataMember()]
        public int GeriatricAge { get; set; }

        [DataMember()]
        public Boolean UseContraindicationLevel { get; set; }

        [DataMember()]
        public Boolean UseGeriatricPrecautionsLevel { get; set; }

        [DataMember()]
        public Boolean UsePediatricPrecautionsLevel { get; set; }

        [DataMember()]
        public int ContraindicationDirectLevel { get; set; }

        [DataMember()]
        public int ContraindicationRelatedLevel { get; set; }

        [DataMember()]
        public int GeriatricPrecautionLevel { get; set; }

        [DataMember()]
        public int PediatricPrecautionLevel { get; set; }

        [DataMember()]
        public int MedAllergyInteractionLevel { get; set; }

        /// <summary>
        /// The interaction members keep their own spellings and casing, such as medInterLvlDefuesd.
        /// Contract member names default to the property names, so renaming any of these properties
        /// changes the serialized form.
        /// </summary>
        [DataMember()]
        public Boolean MedAllergyInterLvlDiffused { get; set; }

        [DataMember()]
        public int medInteractionLevel { get; set; }

        [DataMember()]
        public Boolean medInterLvlDefuesd { get; set; }

        [DataMember()]
        public int medInteractionLevelDefault { get; set; }

        [DataMember()]
        public int MedAllergyInteractionLevelDefault { get; set; }

    }
    #endregion
}
