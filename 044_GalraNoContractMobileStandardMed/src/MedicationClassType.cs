/*
 * Data contract for a medication class, whose id and description properties are tagged with the
 * column names hic3 and hic3_desc respectively.
 */
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Mobile.StandardMedicationSearch
{
    [DataContract(Name = "MedicationClassType", Namespace = "GalraNo.Contract.Mobile.StandardMedicationSearch")]
    public class MedicationClassType : IExtensibleDataObject
    {
        /// <summary>
        /// Preserves undeclared incoming members across a serialization round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        [Column("hic3")]
        public string MedClassTypeId { get; set; }

        [Column("hic3_desc")]
        [DataMember]
        public string MedClassTypeDesc { get; set; }
    }
}
