/*
 * Carries a user's mobile settings as returned by IUserSettingsManager.Get: the chosen enterprise,
 * practice, location and provider, each as an id with a display name, plus time zone details.
 * Implementing IExtensibleDataObject lets members this type does not declare survive a
 * read-modify-write round trip.
 */
using System.Runtime.Serialization;
using GalraNo.Contract.TimeZones;
using GalraNo.Contract.OrganizationalUnits;
using GalraNo.Contract.Providers;
using GalraNo.iFX.Contract;
using Enterprise = GalraNo.Contract.OrganizationalUnits.Enterprise;
using Location = GalraNo.Contract.OrganizationalUnits.Location;
using Practice = GalraNo.Contract.OrganizationalUnits.Practice;

namespace GalraNo.Contract.Mobile.UserSettings
{
    /// <summary>
    /// Name and Namespace fix the serialized identity, so renaming the class leaves the wire format
    /// intact but editing these strings does not.
    /// </summary>
    [DataContract(Namespace = "GalraNo.Contract.Mobile.UserSettings", Name = "UserSettings")]
    public class UserSettings : IExtensibleDataObject
    {
        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string EnterpriseName { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        [DataMember]
        public string PracticeName { get; set; }

        /// <summary>
        /// Guid is a value type, so an unset location or provider serializes as Guid.Empty rather
        /// than null.
        /// </summary>
        [DataMember]
        public System.Guid LocationId { get; set; }

        [DataMember]
        public string LocationName { get; set; }

        [DataMember]
        public System.Guid ProviderId { get; set; }

        [DataMember]
        public string ProviderName { get; set; }

        [DataMember]
        public string TimeZoneName { get; set; }

        [DataMember]
        public string WindowsTimeZone { get; set; }

        [DataMember]
        public System.TimeSpan ServerUTCOffset { get; set; }

        [DataMember]
        public bool TimeZonesEnabled { get; set; }

        [DataMember]
        public System.TimeSpan LocalTimeZoneOffset { get; set; }

        [DataMember]
        public string TimeZoneAbbreviation { get; set; }

        [DataMember]
        public int TimeZoneReferenceId { get; set; }

        /// <summary>
        /// The serializer fills this with unrecognized members on read and writes them back out on
        /// the next serialization.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
