/*
 * Data contract pairing a country name with its code, so it can be sent through the data contract
 * serializer.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.TimeZones
{
    [DataContract(Namespace = "GalraNo.Contract.TimeZones", Name = "Country")]
    public class Country : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members the serializer does not recognise on read, so they are written back out
        /// when the object is serialized again.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string CountryName { get; set; }

        [DataMember]
        public string CountryCode { get; set; }
    }
}
