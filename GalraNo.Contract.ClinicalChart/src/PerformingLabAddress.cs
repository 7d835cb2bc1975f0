/*
 * Holds a performing lab's name and postal address as plain strings for serialization.
 * ExtensionData keeps unknown members across a round trip.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The lab that performed a result, with its address.
    /// </summary>
    [DataContract(Name = "PerformingLabAddress", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PerformingLabAddress : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// DataMember has no Name here, so each property name is the wire name, and renaming a
        /// property changes the contract callers see.
        /// </summary>
        [DataMember]
        public string PerformingLabName { get; set; }

        [DataMember]
        public string AddressLine1 { get; set; }

        [DataMember]
        public string AddressLine2 { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string Zip { get; set; }
    }
}
