/*
 * Request payload for SaveMobileNote: a content string plus the encounter's id, timestamp and
 * location id, serialized as a WCF data contract.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.MobileNote {
    [DataContract(Name = "MobileNoteSaveRequest", Namespace = "GalraNo.Contract.Mobile.MobileNote")]
    public class MobileNoteSaveRequest : IExtensibleDataObject {
        /// <summary>
        /// Keeps unrecognized incoming members so they survive a deserialize-then-serialize round
        /// trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public Guid EncounterId { get; set; }

        [DataMember]
        public DateTime EncounterTimestamp { get; set; }

        [DataMember]
        public Guid EncounterLocationId { get; set; }
    }
}
