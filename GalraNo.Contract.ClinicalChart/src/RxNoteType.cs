/*
 * Pairs a note type id with its display text. Both are set by the constructor and serialized under
 * their property names.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A medication note type with its display text.
    /// </summary>
    [DataContract(Name = "RxNoteType", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class RxNoteType : IExtensibleDataObject
    {
        /// <summary>
        /// DataContractSerializer does not run constructors when it deserializes, so after
        /// deserialization both properties come from the message, not from this code.
        /// </summary>
        public RxNoteType(RxNoteTypeId noteTypeId, string noteTypeDescription)
        {
            NoteTypeId = noteTypeId;
            NoteTypeDescription = noteTypeDescription;
        }

        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public RxNoteTypeId NoteTypeId { get; set; }

        [DataMember]
        public string NoteTypeDescription { get; set; }
    }
}
