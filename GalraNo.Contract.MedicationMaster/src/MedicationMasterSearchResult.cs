using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// One medication found by a name search (a medid of a drug name, strength, route and form), or a
    /// locally defined (UDM) product.
    /// </summary>
    [DataContract(Name = "MedicationMasterSearchResult", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class MedicationMasterSearchResult
    {
        /// <summary>-1 for a locally defined product.</summary>
        [DataMember, Column("med_name_id")]
        public int MedNameId { get; set; }

        [DataMember, Column("med_name")]
        public string MedName { get; set; }

        [DataMember, Column("medid")]
        public int MedId { get; set; }

        [DataMember, Column("medid_desc")]
        public string MedIdDesc { get; set; }

        [DataMember, Column("med_strength")]
        public string MedStrength { get; set; }

        [DataMember, Column("med_strength_uom")]
        public string MedStrengthUom { get; set; }

        [DataMember, Column("gcn_seqno")]
        public int GcnSeqNo { get; set; }

        [DataMember, Column("hicl_seqno")]
        public int HiclSeqNo { get; set; }

        /// <summary>DEA class of the drug.</summary>
        [DataMember, Column("med_ref_dea_class_code")]
        public string MedRefDeaClassCode { get; set; }

        /// <summary>0 when the drug is itself generic.</summary>
        [DataMember, Column("generic_medid")]
        public int GenericMedId { get; set; }

        [DataMember, Column("generic_name")]
        public string GenericMedName { get; set; }

        [DataMember, Column("is_generic_ind")]
        public bool IsGenericInd { get; set; }

        [DataMember, Column("med_route_id")]
        public int MedRouteId { get; set; }

        [DataMember, Column("med_route_desc")]
        public string MedRouteDesc { get; set; }

        [DataMember, Column("med_dosage_form_id")]
        public int MedDosageFormId { get; set; }

        [DataMember, Column("med_dosage_form_desc")]
        public string MedDosageFormDesc { get; set; }

        /// <summary>NDC of a locally defined product, or the one a favorite resolved to.</summary>
        [DataMember, Column("udm_ndc_id")]
        public string NdcId { get; set; }

        /// <summary>Units of a provider favorite.</summary>
        [DataMember, Column("units")]
        public string Units { get; set; }

        /// <summary>Sig of a provider favorite.</summary>
        [DataMember, Column("sig_desc")]
        public string SigDesc { get; set; }

        /// <summary>The provider favorite (order) this result came from.</summary>
        [DataMember, Column("provider_order_id")]
        public Guid ProviderOrderId { get; set; }
    }
}
