using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// An encounter as listed in the chart summary, with its time in the user's time zone.
    /// </summary>
    [DataContract(Name = "PatientEncounterListing", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientEncounterListing : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid EncounterId { get; set; }

        [DataMember]
        public DateTime EncounterTimestamp { get; set; }

        [DataMember]
        public string TimeZoneAbbreviation { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }
    }
}
