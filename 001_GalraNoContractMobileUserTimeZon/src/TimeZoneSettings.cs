/*
 * Data contract bundling time zone settings: an enable flag, name and Windows zone strings, an
 * integer reference id, an abbreviation and two TimeSpan offsets.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.UserTimeZone
{
  [DataContract(Name = "TimeZoneSettings", Namespace = "GalraNo.Contract.Mobile.UserTimeZone")]
  public class TimeZoneSettings : IExtensibleDataObject
  {
    /// <summary>
    /// Keeps members not declared here so they survive a deserialize and serialize round trip.
    /// </summary>
    public ExtensionDataObject ExtensionData { get; set; }
    
    [DataMember]
    public bool TimeZonesEnabled { get; set; }

    [DataMember]
    public string TimeZoneName { get; set; }

    [DataMember]
    public string WindowsTimeZone { get; set; }

    [DataMember]
    public TimeSpan ServerUTCOffset { get; set; }

    [DataMember]
    public int TimeZoneReferenceId { get; set; }

    [DataMember]
    public string TimeZoneAbbreviation { get; set; }

    [DataMember]
    public TimeSpan LocalTimeZoneOffset { get; set; }
  }
}
