/*
 * Data contract carrying a medication search's filters: a name, a class type, and generic-only and
 * brand-only flags.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.StandardMedicationSearch
{
    [DataContract(Namespace = "GalraNo.Contract.Mobile.StandardMedicationSearch", Name = "FilterCriteria")]
    public class FilterCriteria : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps incoming members this class doesn't declare, so they survive re-serialization.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string MedicationName { get; set; }

        [DataMember]
        public string ClassType { get; set; }
        [DataMember]
        public bool GenericOnly { get; set; }

        [DataMember]
        public bool BrandOnly { get; set; }
    }
}
