/*
 * Data contract pairing a DateTime with a time zone abbreviation string.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.UserTimeZone
{
  [DataContract(Name = "TimeZoneAdjustedDateTime", Namespace = "GalraNo.Contract.Mobile.UserTimeZone")]
  public class TimeZoneAdjustedDateTime : IExtensibleDataObject
  {
    /// <summary>
    /// Holds members this contract doesn't declare, so a round trip keeps them.
    /// </summary>
    public ExtensionDataObject ExtensionData { get; set; }

    [DataMember]
    public DateTime DateTime { get; set; }

    [DataMember]
    public string TimeZoneAbbreviation { get; set; }
  }
}
