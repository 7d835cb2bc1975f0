/*
 * Carries a dosing quantity, its duration and a calculated flag, each serialized as a
 * data-contract member.
 */
using System.Runtime.Serialization;

namespace GalraNo.Engine.MedicationMaster
{
    [DataContract]
    public class DosingQuantityAndDuration
    {
        [DataMember]
        public bool IsCalculated { get; set; }

        [DataMember]
        public decimal Quantity { get; set; }

        [DataMember]
        public int Duration { get; set; }
    }
}
