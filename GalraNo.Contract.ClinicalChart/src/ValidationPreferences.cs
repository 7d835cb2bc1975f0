using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The preferences and permissions a prescription is validated against.
    /// </summary>
    [DataContract(Name = "ValidationPreferences", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ValidationPreferences : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public bool SigRequired { get; set; }

        [DataMember]
        public bool StopDateRequired { get; set; }

        [DataMember]
        public bool DiagnosisRequired { get; set; }

        [DataMember]
        public bool AllowNonNumericQuantity { get; set; }

        /// <summary>
        /// True when refills of controlled substances are limited.
        /// </summary>
        [DataMember]
        public bool CheckDeaRefillLimit { get; set; }

        /// <summary>
        /// True when the user lets the refill limit pass with a warning.
        /// </summary>
        [DataMember]
        public bool DeaRefillLimitUserOverride { get; set; }

        /// <summary>
        /// The DEA schedule of the medication.
        /// </summary>
        [DataMember]
        public string DeaId { get; set; }
    }
}
