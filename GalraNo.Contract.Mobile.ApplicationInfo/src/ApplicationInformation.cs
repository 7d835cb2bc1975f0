using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ApplicationInfo
{
    /// <summary>
    /// The server's versions, site and licence state as the mobile app shows them.
    /// </summary>
    [DataContract(Namespace = "GalraNo.Contract.Mobile.ApplicationInfo")]
    public class ApplicationInformation
    {
        [DataMember]
        public Guid SiteID { get; set; }

        [DataMember]
        public string ReleaseVersion { get; set; }

        [DataMember]
        public ComponentVersion[] ComponentVersions { get; set; }

        [DataMember]
        public string LicenseKey { get; set; }

        [DataMember]
        public bool LicenseKeyValid { get; set; }

        /// <summary>True unless the signed-in user holds a mobile licence.</summary>
        [DataMember]
        public bool EpmOnly { get; set; }
    }

    [DataContract(Namespace = "GalraNo.Contract.Mobile.ApplicationInfo")]
    public class ComponentVersion
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }
    }
}
