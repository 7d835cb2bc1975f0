using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// Directions a provider writes or edits: "Admin Quantity QuantityUnit Route, Interval
    /// IntervalUnit, for Duration DurationUnit". Quantity, Interval and Duration are numbers or "low-
    /// high" ranges as text.
    /// </summary>
    [DataContract(Name = "CustomDosageOrder", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class CustomDosageOrder
    {
        public CustomDosageOrder()
        {
            Initialize();
        }

        /// <summary>The serializer runs no constructor, so the text defaults are set here too.</summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }

        private void Initialize()
        {
            GcnSeqNo = Admin = Route = Quantity = QuantityUnit = OriginalQuantityUnit = DosageUnit = string.Empty;
            Interval = Duration = AdditionalText = string.Empty;
        }

        [DataMember]
        public Guid UniqueId { get; set; }

        /// <summary>True when the order is not saved yet.</summary>
        [DataMember]
        public bool IsNew { get; set; }

        [DataMember]
        public Guid ProviderId { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public string GcnSeqNo { get; set; }

        /// <summary>Administration verb, e.g. "Take".</summary>
        [DataMember]
        public string Admin { get; set; }

        [DataMember]
        public string Route { get; set; }

        [DataMember]
        public string Quantity { get; set; }

        [DataMember]
        public string QuantityUnit { get; set; }

        /// <summary>QuantityUnit the order was built with; DosagePerUnit holds only for it.</summary>
        [DataMember]
        public string OriginalQuantityUnit { get; set; }

        [DataMember]
        public double Dosage { get; set; }

        [DataMember]
        public string DosageUnit { get; set; }

        /// <summary>Dose of one quantity unit.</summary>
        [DataMember]
        public double DosagePerUnit { get; set; }

        [DataMember]
        public Interval IntervalType { get; set; }

        [DataMember]
        public string Interval { get; set; }

        [DataMember]
        public CustomDosageOrderIntervalUnit IntervalUnit { get; set; }

        [DataMember]
        public string Duration { get; set; }

        [DataMember]
        public CustomDosageOrderIntervalUnit DurationUnit { get; set; }

        [DataMember]
        public string AdditionalText { get; set; }
    }
}
