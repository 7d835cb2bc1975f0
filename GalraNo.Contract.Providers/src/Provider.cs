/*
 * Carries a provider's name parts, Degree, Description, City and State as a DataContract with no
 * Column attributes. Nothing here builds a display name from the parts, so any display name must
 * be composed by the reader.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Providers
{
    /// <summary>
    /// A rendering or referring provider as the client lists it.
    /// </summary>
    [DataContract(Name = "Provider", Namespace = "GalraNo.Contract.Providers")]
    public class Provider
    {
        /// <summary>
        /// Reads as Guid.Empty when unset.
        /// </summary>
        [DataMember]
        public Guid ProviderId { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string Degree { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }
    }
}
