/*
 * Holds no filter fields of its own. Through ExtensionData it keeps members this contract does not
 * declare across a serialize round trip.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// Narrows an encounter summary.
    /// </summary>
    [DataContract(Name = "SummaryFilterCriteria", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class SummaryFilterCriteria : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
