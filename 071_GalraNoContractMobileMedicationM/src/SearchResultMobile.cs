/*
 * Mobile data contract that adds an Id and a controlled-substance flag to the shared search
 * result; GetMedicationFromSearchResult takes it as input.
 */
using System.Runtime.Serialization;
using GalraNo.Contract.MedicationMaster;

namespace GalraNo.Contract.Mobile.MedicationMaster
{
    [DataContract(Name = "SearchResultMobile", Namespace = "GalraNo.Contract.Mobile.MedicationMaster")]
    public class SearchResultMobile : MedicationMasterSearchResult
    {
        [DataMember]
        public int Id { get; set; }
        
        [DataMember]
        public bool IsControlledSubstance { get; set; }
    }
}
