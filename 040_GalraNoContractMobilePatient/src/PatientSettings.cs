using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.Patient
{
    /// <summary>
    /// Returned by GetSettings so the client can tell whether Add and Update are allowed.
    /// </summary>
    [DataContract(Namespace = "GalraNo.Contract.Mobile.Patient", Name = "PatientSettings")]
    public class PatientSettings : IExtensibleDataObject
    {
        /// <summary>
        /// Unknown members from other contract versions are kept here instead of being dropped
        /// during deserialization.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Gets/sets whether adding a patient is allowed.
        /// </summary>
        [DataMember]
        public bool AddAllowed { get; set; }

        /// <summary>
        /// Gets/sets whether updating a patient is allowed.
        /// </summary>
        [DataMember]
        public bool UpdateAllowed { get; set; }
    }
}
