using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The prescription field a validation error is about.
    /// </summary>
    [DataContract(Name = "ValidationErrorFieldType", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum ValidationErrorFieldType
    {
        /// <summary>
        /// The prescription as a whole.
        /// </summary>
        [EnumMember]
        Prescription = 0,
        [EnumMember]
        MedicationName,
        [EnumMember]
        Sig,
        [EnumMember]
        Quantity,
        [EnumMember]
        RefillQty,
        [EnumMember]
        RefillQtyPRN,
        [EnumMember]
        StartDate,
        [EnumMember]
        StopDate,
        [EnumMember]
        Diagnosis,
        [EnumMember]
        Provider,
        [EnumMember]
        Location,
        [EnumMember]
        PriorAuthorizationDate
    }
}
