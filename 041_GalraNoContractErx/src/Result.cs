/*
 * Reports an operation's outcome as a data contract: a success flag plus a sequence of error
 * texts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Erx
{
    [DataContract(Name = "Result", Namespace = "GalraNo.Contract.Erx")]
    public class Result : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        /// <summary>
        /// Nothing here ties Errors to Succeeded, so the two properties are set independently of
        /// each other.
        /// </summary>
        [DataMember]
        public IEnumerable<string> Errors { get; set; }
    }
}
