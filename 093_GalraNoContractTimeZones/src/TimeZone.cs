/*
 * Data contract naming a time zone and its Windows counterpart, serialized in the same namespace
 * as Country.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.TimeZones
{
    [DataContract(Namespace = "GalraNo.Contract.TimeZones", Name = "TimeZone")]
    public class TimeZone : IExtensibleDataObject
    {      
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string ZoneName { get; set; }

        /// <summary>
        /// Relates a zone to a Country only by matching this value to Country.CountryCode, with no
        /// object reference between them.
        /// </summary>
        [DataMember]
        public string CountryCode { get; set; }

        [DataMember]
        public string WindowsZoneName { get; set; }
    }
}
