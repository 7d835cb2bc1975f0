/*
 * Mobile data contract that adds a serialized integer Id to the shared Sig type and keeps it at
 * zero until a value is set.
 */
using GalraNo.Contract.MedicationMaster;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.MedicationMaster
{
    [DataContract(Name = "MobileSig", Namespace = "GalraNo.Contract.Mobile.MedicationMaster")]
    public class MobileSig : Sig
    {
        public MobileSig()
        {
            Initialize();
        }

        /// <summary>
        /// DataContractSerializer does not call constructors, so this hook runs Initialize before
        /// members are read; a message without Id then leaves it at 0.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }

        private void Initialize()
        {
            Id = 0;
        }

        [DataMember]
        public int Id { get; set; }
    }
}
