/*
 * Mobile data contract that extends the shared medication master with one serialized name field.
 */
using System.Runtime.Serialization;
using GalraNo.Contract.MedicationMaster;

namespace GalraNo.Contract.Mobile.MedicationMaster
{
    [DataContract(Name = "MedicationMasterMobile", Namespace = "GalraNo.Contract.Mobile.MedicationMaster")]
    public class MedicationMasterMobile : GalraNo.Contract.MedicationMaster.MedicationMaster
    {
        /// <summary>
        /// Starting the name as empty keeps new instances free of null, but DataContractSerializer
        /// skips constructors, so a deserialized message without this element can still leave it
        /// null.
        /// </summary>
        public MedicationMasterMobile()
        {
            MedicationName = string.Empty;
        }

        [DataMember]
        public string MedicationName { get; set; }
    }
}
