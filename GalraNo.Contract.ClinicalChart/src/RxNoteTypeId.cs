using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The type of a note on a patient medication, as stored with the note.
    /// </summary>
    [DataContract(Name = "RxNoteTypeId", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum RxNoteTypeId
    {
        /// <summary>
        /// No type chosen yet.
        /// </summary>
        [EnumMember]
        None = 0,
        [EnumMember]
        General,
        [EnumMember]
        Patient,
        [EnumMember]
        Prescribe,
        [EnumMember]
        Stop,
        /// <summary>
        /// The medication has no note.
        /// </summary>
        [EnumMember]
        Blank
    }
}
