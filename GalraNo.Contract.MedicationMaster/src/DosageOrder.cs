using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// Directions (a dosage order) for a drug with their low/high ranges, as the drug database, a
    /// provider's custom orders or a practice's simple sigs hold them.
    /// </summary>
    [DataContract(Name = "DosageOrder", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class DosageOrder
    {
        public DosageOrder()
        {
            AdditionalTextFdb = string.Empty;
            AdditionalTextCustom = string.Empty;
        }

        [DataMember]
        public SigType SigCategory { get; set; }

        /// <summary>Order key; 0 for a custom order.</summary>
        [DataMember, Column("poeostrid")]
        public int PoeOstrId { get; set; }

        /// <summary>Id of a custom order.</summary>
        [DataMember, Column("uniq_id")]
        public Guid UniqueId { get; set; }

        [DataMember, Column("gcn_seqno")]
        public int GcnSeqNo { get; set; }

        /// <summary>Text of a simple sig.</summary>
        [DataMember, Column("description")]
        public string SigDescription { get; set; }

        /// <summary>Key of the order's extra text lines.</summary>
        [DataMember, Column("text_code")]
        public int TextCode { get; set; }

        /// <summary>Extra text lines of a drug database order, joined.</summary>
        [DataMember]
        public string AdditionalTextFdb { get; set; }

        /// <summary>Extra text of a custom order.</summary>
        [DataMember, Column("additional_text")]
        public string AdditionalTextCustom { get; set; }

        [DataMember, Column("admin_direction")]
        public string AdminDirection { get; set; }

        [DataMember, Column("admin_direction2")]
        public string AdminDirectionSecondary { get; set; }

        /// <summary>2: the route reads AdminDirection, 3: AdminDirectionSecondary.</summary>
        [DataMember, Column("route_description_code")]
        public int RouteDescriptionCode { get; set; }

        [DataMember, Column("route")]
        public string Route { get; set; }

        [DataMember, Column("dosage_form_amount_low")]
        public string DosageFormAmountLow { get; set; }

        [DataMember, Column("dosage_form_amount_high")]
        public string DosageFormAmountHigh { get; set; }

        [DataMember, Column("dosage_form_amount_unit_low")]
        public string DosageFormAmountUnitLow { get; set; }

        [DataMember, Column("dosage_form_amount_unit_high")]
        public string DosageFormAmountUnitHigh { get; set; }

        [DataMember, Column("dosage_low")]
        public double DosageLow { get; set; }

        [DataMember, Column("dosage_high")]
        public double DosageHigh { get; set; }

        [DataMember, Column("dosage_unit_low")]
        public string DosageUnitLow { get; set; }

        [DataMember, Column("dosage_unit_high")]
        public string DosageUnitHigh { get; set; }

        [DataMember, Column("frequency_low")]
        public double FrequencyLow { get; set; }

        [DataMember, Column("frequency_high")]
        public double FrequencyHigh { get; set; }

        [DataMember, Column("interval_low")]
        public double IntervalLow { get; set; }

        [DataMember, Column("interval_high")]
        public double IntervalHigh { get; set; }

        [DataMember, Column("interval_unit_low")]
        public string IntervalUnitLow { get; set; }

        [DataMember, Column("interval_unit_high")]
        public string IntervalUnitHigh { get; set; }

        [DataMember, Column("duration_low")]
        public double DurationLow { get; set; }

        [DataMember, Column("duration_high")]
        public double DurationHigh { get; set; }

        [DataMember, Column("duration_unit_low")]
        public string DurationUnitLow { get; set; }

        [DataMember, Column("duration_unit_high")]
        public string DurationUnitHigh { get; set; }

        /// <summary>Sig key of a practice's simple sig; it is read into PoeOstrId.</summary>
        [Column("sig_key")]
        public int SigKey
        {
            get { return PoeOstrId; }
            set { PoeOstrId = value; }
        }
    }
}
