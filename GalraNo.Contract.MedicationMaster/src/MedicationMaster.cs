using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// A drug product (by NDC) as the drug database describes it, with the prescription defaults a new
    /// patient medication starts from.
    /// </summary>
    [DataContract(Name = "MedicationMaster", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class MedicationMaster
    {
        [DataMember, Column("ndc_id")]
        public string NdcId { get; set; }

        [DataMember, Column("medid")]
        public int MedId { get; set; }

        [DataMember, Column("gcn_seqno")]
        public int GcnSeqno { get; set; }

        [DataMember, Column("hicl_seq_no")]
        public int HICLSeqno { get; set; }

        [DataMember, Column("brand_name")]
        public string BrandName { get; set; }

        [DataMember, Column("generic_name")]
        public string GenericName { get; set; }

        /// <summary>2 for a brand name drug.</summary>
        [DataMember, Column("generic_indicator")]
        public string GenericIndicator { get; set; }

        /// <summary>DEA schedule of the drug.</summary>
        [DataMember, Column("dea_id")]
        public string DeaId { get; set; }

        /// <summary>Strength with its unit, e.g. "500 MG".</summary>
        [DataMember, Column("dose")]
        public string Dose { get; set; }

        /// <summary>Strength as a number.</summary>
        [DataMember]
        public double Dosage { get; set; }

        /// <summary>Strength unit.</summary>
        [DataMember]
        public string Units { get; set; }

        [DataMember, Column("dose_form_desc")]
        public string Form { get; set; }

        [DataMember, Column("route_desc")]
        public string Route { get; set; }

        /// <summary>"0" for the product's default sig.</summary>
        [DataMember]
        public string SigKey { get; set; }

        [DataMember]
        public string SigDescription { get; set; }

        [DataMember]
        public string SigDesc { get; set; }

        [DataMember]
        public string SigCodes { get; set; }

        [DataMember]
        public string Quantity { get; set; }

        [DataMember]
        public string Refills { get; set; }

        [DataMember]
        public string RxUnitCode { get; set; }

        /// <summary>True when a generic may be dispensed.</summary>
        [DataMember]
        public bool GenericOkInd { get; set; }

        [DataMember]
        public bool DispenseAsWritten { get; set; }

        [DataMember]
        public bool SelectedGenericInd { get; set; }

        [DataMember]
        public bool PrnInd { get; set; }

        [DataMember]
        public string PrnReason { get; set; }

        [DataMember]
        public bool LimitRefillsInd { get; set; }

        [DataMember]
        public int LimitRefillsCount { get; set; }

        [DataMember]
        public DateTime LimitRefillsDate { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime DateStopped { get; set; }

        [DataMember]
        public string RxComment { get; set; }

        [DataMember]
        public string RxSpecialInstruction { get; set; }

        [DataMember]
        public bool PrescribedElsewhereInd { get; set; }

        [DataMember]
        public string PrescribeElsewhereLocation { get; set; }

        [DataMember]
        public bool SamplesInd { get; set; }

        [DataMember]
        public string LotNumber { get; set; }

        /// <summary>Expiration of a sample, as entered.</summary>
        [DataMember]
        public string ExpirationDate { get; set; }

        [DataMember]
        public bool PriorAuthInd { get; set; }

        [DataMember]
        public string PriorAuthId { get; set; }

        [DataMember]
        public DateTime PriorAuthDate { get; set; }

        [DataMember]
        public bool PrivacyInd { get; set; }

        /// <summary>True when quantity and duration were worked out from the sig.</summary>
        [DataMember]
        public bool IsAutoCalculated { get; set; }

        [DataMember]
        public string FormularyData { get; set; }

        [DataMember]
        public string FormularySummaryData { get; set; }

        /// <summary>Name of the user preference that turns on tall man lettering of drug names.</summary>
        public const string TallManPreference = "MED_TALL_MAN_LETTERING";

        /// <summary>
        /// True when the user has tall man lettering (safety capitals in drug names) turned on for the
        /// enterprise and practice; a user id that is no number reads as no user.
        /// </summary>
        public bool IsTallManEnabled(string userId, string practiceId, string enterpriseId)
        {
            int user;
            if (!int.TryParse(userId, out user))
                return false;
            return PreferenceHelper.GetUserPreference(false, TallManPreference, enterpriseId, practiceId, user);
        }
    }
}
