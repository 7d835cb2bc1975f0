using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// The patient and drug a dosing range is looked up or checked for.
    /// </summary>
    [DataContract(Name = "DosingCriteria", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class DosingCriteria
    {
        [DataMember]
        public int GcnSeqNo { get; set; }

        /// <summary>Order (sig) key of the selected sig, if any.</summary>
        [DataMember]
        public int PoeostrId { get; set; }

        /// <summary>Custom sig of the selected sig, if any.</summary>
        [DataMember]
        public Guid CustomSigId { get; set; }

        [DataMember]
        public int PatientAgeInYears { get; set; }

        [DataMember]
        public int PatientAgeInDays { get; set; }

        [DataMember]
        public double PatientWeightInKg { get; set; }

        /// <summary>Below this age pediatric ranges apply.</summary>
        [DataMember]
        public int PediatricAgeInYears { get; set; }

        /// <summary>From this age geriatric ranges apply.</summary>
        [DataMember]
        public int GeriatricAgeInYears { get; set; }
    }
}
