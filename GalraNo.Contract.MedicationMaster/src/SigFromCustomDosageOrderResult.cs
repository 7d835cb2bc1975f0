using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// The sig text and dose built from a custom dosage order, or why it could not be.
    /// </summary>
    [DataContract(Name = "SigFromCustomDosageOrderResult", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class SigFromCustomDosageOrderResult
    {
        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public IEnumerable<string> Errors { get; set; }

        [DataMember]
        public string Sig { get; set; }

        [DataMember]
        public double Dosage { get; set; }
    }
}
