using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// Selects lab results, for example to follow one result over time: by result name and by the
    /// time the specimen was collected. An empty filter selects every result.
    /// </summary>
    [DataContract(Name = "ResultsFilter", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ResultsFilter : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The names of the results to keep; none keeps all.
        /// </summary>
        [DataMember]
        public List<string> ResultNames { get; set; }

        /// <summary>
        /// Panels collected before this time are left out.
        /// </summary>
        [DataMember]
        public DateTime? FromDate { get; set; }

        /// <summary>
        /// Panels collected after this time are left out.
        /// </summary>
        [DataMember]
        public DateTime? ToDate { get; set; }
    }
}
