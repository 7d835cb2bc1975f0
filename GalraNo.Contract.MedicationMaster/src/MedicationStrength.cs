using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// One strength of a medication: a search result with the description the strengths are listed by.
    /// </summary>
    [DataContract(Name = "MedicationStrength", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class MedicationStrength : MedicationMasterSearchResult
    {
        [DataMember, Column("medid_desc")]
        public string MedDescription { get; set; }
    }
}
