/*
 * Reports whether an approve or deny call succeeded. With no constructor, Succeeded defaults to
 * false and Errors to null, so check Errors before enumerating it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ErxRefills
{
    [DataContract(Name = "RefillResult", Namespace = "GalraNo.Contract.ErxRefills")]
    public class RefillResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public IEnumerable<string> Errors { get; set; }
    }
}
