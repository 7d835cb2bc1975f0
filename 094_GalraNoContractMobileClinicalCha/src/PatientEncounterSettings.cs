/*
 * Contract carrying a set of locations, active encounter listings keyed by Guid, a selected
 * LocationId, a time zone abbreviation with its offset, and an AddAllowed switch.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.OrganizationalUnits;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientEncounterSettings", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientEncounterSettings : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public IEnumerable<Location> Locations { get; set; }

        /// <summary>
        /// DataContractSerializer writes the dictionary as a list of key/value entries. A key that
        /// is present with no encounters still appears, holding an empty or null list.
        /// </summary>
        [DataMember]
        public Dictionary<Guid, List<PatientEncounterListing>> ActiveEncounters { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public string TimeZoneAbbreviation { get; set; }
        
        /// <summary>
        /// The offset travels as a TimeSpan beside the abbreviation. For example, a zone five hours
        /// behind UTC is sent as -05:00.
        /// </summary>
        [DataMember]
        public TimeSpan LocalTimeZoneOffset { get; set; }
        
        [DataMember]
        public bool AddAllowed { get; set; }
    }
}
