using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// What an encounter holds, as checked against the chart.
    /// </summary>
    [DataContract(Name = "EncounterSummary", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class EncounterSummary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public bool HasAllergies { get; set; }
    }
}
