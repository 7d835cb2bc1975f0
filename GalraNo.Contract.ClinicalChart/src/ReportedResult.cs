using System;
using System.Linq;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// One reported result (observation) of a lab panel.
    /// </summary>
    [DataContract(Name = "ReportedResult", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ReportedResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid PanelID { get; set; }

        [DataMember]
        public string ObservationID { get; set; }

        [DataMember]
        public int ObxSequence { get; set; }

        [DataMember]
        public int DisplaySequence { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ClinicalName { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Units { get; set; }

        /// <summary>
        /// The reference range.
        /// </summary>
        [DataMember]
        public string Range { get; set; }

        /// <summary>
        /// The abnormal flag code (see <see cref="AbnormalResultFlags"/>).
        /// </summary>
        [DataMember]
        public string Flag { get; set; }

        [DataMember]
        public ResultStatus ResultStatus { get; set; }

        [DataMember]
        public DateTime ObsDateTime { get; set; }

        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// True when the filter leaves this result out: the filter names results and neither the
        /// description nor the clinical name of this one matches a name, compared ignoring case as
        /// the match mode says.
        /// </summary>
        public bool IsFiltered(ResultsFilter filter, ResultsMatchingMode matchMode)
        {
            if (filter == null || filter.ResultNames == null || !filter.ResultNames.Any())
                return false;
            return !filter.ResultNames.Any(name => Matches(Description, name, matchMode) || Matches(ClinicalName, name, matchMode));
        }

        private static bool Matches(string text, string name, ResultsMatchingMode matchMode)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(name))
                return false;
            return matchMode == ResultsMatchingMode.Contains
                ? text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                : string.Equals(text.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
