using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Fax
{
    /// <summary>
    /// Represents the provider details.
    /// </summary>
	[DataContract(Namespace = "GalraNo.Contract.Fax", Name = "ProviderDetails")]
    public class ProviderDetails : IExtensibleDataObject
    {
        /// <summary>
        /// Obtains or sets the extended data.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Gets or sets the Provider Id.
        /// </summary>
        [DataMember]
        public Guid ProviderId { get; set; }

        /// <summary>
        /// Gets or sets the Provider first name.
        /// </summary>
        [DataMember]
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last Name.
        /// </summary>
        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the Provider middle Name.
        /// </summary>
        [DataMember]
        public string MiddleName { get; set; }

        /// <summary>
        /// Gets or sets the Provider Degree.
        /// </summary>
        [DataMember]
        public string Degree { get; set; }

        /// <summary>
        /// Gets or sets the Enterprise Name.
        /// </summary>
        [DataMember]
        public string EnterpriseName { get; set; }

        /// <summary>
        /// Gets or sets the Enterprise Id.
        /// </summary>
        [DataMember]
        public string EnterpriseId { get; set; }
    }
}
