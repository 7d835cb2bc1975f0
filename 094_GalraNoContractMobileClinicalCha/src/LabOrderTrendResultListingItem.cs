/*
 * Data contract for one observation in a lab trend listing. It carries the value with its
 * description, flag and flag colour, range, units, timestamp, performing lab address and
 * specimens. It holds no logic and keeps unknown members in ExtensionData.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.OrganizationalUnits;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "LabOrderTrendResultListingItem", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class LabOrderTrendResultListingItem : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        public LabOrderTrendResultListingItem()
        {

        }
        /// <summary>
        /// If PanelId and ObxSequence are left unset they are Guid.Empty and 0, and those default
        /// values are serialized like any other.
        /// </summary>
        [DataMember]
        public Guid PanelId { get; set; }
        [DataMember]
        public int ObxSequence { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public string FlagColor { get; set; }
        /// <summary>
        /// The DateTime does not carry the zone name. ObservationTimeZoneAbbreviation has to travel
        /// with it so the time can be shown with its zone.
        /// </summary>
        [DataMember]
        public DateTime ObservationDateTime { get; set; }
        [DataMember]
        public string ObservationTimeZoneAbbreviation { get; set; }
        [DataMember]
        public string Range { get; set; }
        [DataMember]
        public string Units { get; set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public string Flag { get; set; }
        [DataMember]
        public PerformingLabAddress LabAddress { get; set; }
        [DataMember]
        public List<LabSpecimen> Specimens { get; set; }
        [DataMember]
        public string LabId { get; set; }

    }
}
