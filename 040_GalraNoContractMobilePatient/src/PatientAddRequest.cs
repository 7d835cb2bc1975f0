/*
 * A data contract that wraps the Person to add and an IgnoreDups flag for the Add operation.
 */
using System.Runtime.Serialization;
using GalraNo.Contract.Persons;

namespace GalraNo.Contract.Mobile.Patient
{
    [DataContract(Namespace = "GalraNo.Contract.Mobile.Patient", Name = "PatientAddRequest")]
    public class PatientAddRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Holds received members not declared here, so they are kept when the object is serialized
        /// again.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Person Person { get; set; }

        [DataMember]
        public bool IgnoreDups { get; set; }
    }
}
