using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// A sig (directions) a medication can be prescribed with: a default, most used, custom or simple
    /// practice sig.
    /// </summary>
    [DataContract(Name = "Sig", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class Sig
    {
        [DataMember]
        public SigType SigCategory { get; set; }

        /// <summary>Order key (poeostrid) of the sig; 0 for a custom sig.</summary>
        [DataMember]
        public int SigKey { get; set; }

        [DataMember]
        public int poeostrid { get; set; }

        [DataMember]
        public Guid CustomSigId { get; set; }

        [DataMember]
        public string SigDescription { get; set; }

        [DataMember]
        public double Dosage { get; set; }

        [DataMember]
        public string DosageUnit { get; set; }

        /// <summary>Times per interval unit.</summary>
        [DataMember]
        public double Frequency { get; set; }

        [DataMember]
        public double Interval { get; set; }

        [DataMember]
        public string IntervalUnit { get; set; }
    }
}
