using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.OrganizationalUnits
{
    /// <summary>
    /// A location (site) where encounters take place.
    /// </summary>
    [DataContract(Name = "Location", Namespace = "GalraNo.Contract.OrganizationalUnits")]
    public class Location
    {
        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
