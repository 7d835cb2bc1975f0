using System.Runtime.Serialization;

namespace GalraNo.Contract.Fax
{
    /// <summary>
    /// Represents the fax preferences.
    /// </summary>
    [DataContract(Namespace = "GalraNo.Contract.Fax", Name = "FaxPreferences")]
    public class FaxPreferences
    {
        /// <summary>
        /// Obtains or sets the extended data.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Gets or sets whether the cover is enabled.
        /// </summary>
        [DataMember]
        public bool EnableFaxCoverPage { get; set; }

        /// <summary>
        /// Gets or sets whether the cover page is sent by default.
        /// </summary>
        [DataMember]
        public bool SendFaxCoverPageByDefault { get; set; }
    }
}
