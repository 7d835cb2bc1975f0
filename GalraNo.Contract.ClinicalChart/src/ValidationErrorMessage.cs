using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A prescription validation error and the field it is about; also the fault detail of a failed
    /// prescription.
    /// </summary>
    [DataContract(Name = "ValidationErrorMessage", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ValidationErrorMessage : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public ValidationErrorFieldType FieldType { get; set; }
    }
}
