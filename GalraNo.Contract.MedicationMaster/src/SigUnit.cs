using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// A quantity unit (potency qualifier) a sig can be written in.
    /// </summary>
    [DataContract(Name = "SigUnit", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class SigUnit
    {
        [DataMember, Column("quantity_qualifier_desc")]
        public string UnitDescription { get; set; }
    }
}
