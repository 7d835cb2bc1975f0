using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A reported lab panel (an observation request of an order) with its results.
    /// </summary>
    [DataContract(Name = "ReportedPanel", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ReportedPanel : IExtensibleDataObject
    {
        public ReportedPanel()
        {
            Results = new List<ReportedResult>();
        }

        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid PanelID { get; set; }

        [DataMember]
        public Guid OrderID { get; set; }

        [DataMember]
        public Guid EncounterId { get; set; }

        [DataMember]
        public string PracticeID { get; set; }

        /// <summary>
        /// The lab's id of the test battery.
        /// </summary>
        [DataMember]
        public string ObsBatteryID { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// The practice's own description of the test, when it has one.
        /// </summary>
        [DataMember]
        public string GalraNoDescription { get; set; }

        [DataMember]
        public string PanelComment { get; set; }

        [DataMember]
        public ResultStatus ResultStatus { get; set; }

        /// <summary>
        /// The highest abnormal flag index of the panel's results (see Orders.Convert.ToAbnormalFlagIndex).
        /// </summary>
        [DataMember]
        public int AbnormalFlagIndex { get; set; }

        [DataMember]
        public DateTime CreateDate { get; set; }

        [DataMember]
        public DateTime OrderCreateDateTime { get; set; }

        [DataMember]
        public string OrderCreateTimeZoneAbbreviation { get; set; }

        /// <summary>
        /// When the specimen was collected; null when the lab did not report it.
        /// </summary>
        [DataMember]
        public DateTime? CollectionDateTime { get; set; }

        [DataMember]
        public string CollectionTimeZoneAbbreviation { get; set; }

        [DataMember]
        public string LabId { get; set; }

        [DataMember]
        public PerformingLabAddress LabAddress { get; set; }

        [DataMember]
        public List<LabSpecimen> Specimens { get; set; }

        [DataMember]
        public List<ReportedResult> Results { get; set; }

        /// <summary>
        /// Copies the panel. A deep copy has its own result and specimen lists, so removing
        /// results from it leaves this panel as it is; the results themselves are shared.
        /// </summary>
        public ReportedPanel Clone(bool deep)
        {
            var clone = (ReportedPanel)MemberwiseClone();
            if (deep)
            {
                clone.Results = Results == null ? null : new List<ReportedResult>(Results);
                clone.Specimens = Specimens == null ? null : new List<LabSpecimen>(Specimens);
            }
            return clone;
        }

        /// <summary>
        /// True when the filter leaves the whole panel out: its collection time (the order time
        /// when no collection time was reported) falls outside the filter's date range.
        /// </summary>
        public bool IsFiltered(ResultsFilter filter, ResultsMatchingMode matchMode)
        {
            if (filter == null)
                return false;
            var when = CollectionDateTime ?? OrderCreateDateTime;
            return (filter.FromDate.HasValue && when < filter.FromDate.Value)
                || (filter.ToDate.HasValue && when > filter.ToDate.Value);
        }
    }
}
