using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// A provider favorite order (provider_order_mstr) of a medication with its prescription defaults.
    /// </summary>
    [DataContract(Name = "ProviderOrder", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class ProviderOrder
    {
        [DataMember]
        public Guid OrderGroupId { get; set; }

        [DataMember]
        public Guid OrderId { get; set; }

        [DataMember]
        public int MedId { get; set; }

        [DataMember]
        public string NdcId { get; set; }

        /// <summary>The stored sig id as text.</summary>
        [DataMember]
        public string Sig_Id { get; set; }

        /// <summary>Set when the sig is a standard sig with a numeric id.</summary>
        [DataMember]
        public int PoeostrId { get; set; }

        /// <summary>Set when the sig is a custom one.</summary>
        [DataMember]
        public Guid CustomSigId { get; set; }

        [DataMember]
        public string SigDescription { get; set; }

        [DataMember]
        public string Quantity { get; set; }

        [DataMember]
        public int Refills { get; set; }

        [DataMember]
        public int Duration { get; set; }

        [DataMember]
        public string GenericOk { get; set; }

        [DataMember]
        public bool prn_ind { get; set; }

        [DataMember]
        public bool limit_renewal { get; set; }

        [DataMember]
        public string rx_comment { get; set; }

        [DataMember]
        public string rx_units { get; set; }
    }
}
