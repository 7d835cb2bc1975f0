using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The outcome of a chart change: whether it succeeded and the errors when it did not.
    /// </summary>
    [DataContract(Name = "ClinicalChartResult", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ClinicalChartResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public List<string> Errors { get; set; }
    }
}
