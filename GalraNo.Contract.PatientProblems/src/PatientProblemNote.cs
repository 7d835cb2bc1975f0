/*
 * Carries one note on a patient problem as a data contract; ProblemId matches the Id of its
 * PatientProblemRecord, and the created and modified fields record who wrote or changed the note
 * and when.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.PatientProblems
{
    /// <summary>
    /// A note attached to a patient problem (a row of problem_note_xref).
    /// </summary>
    [DataContract(Name = "PatientProblemNote", Namespace = "GalraNo.Contract.PatientProblems")]
    public class PatientProblemNote : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps any received members this contract does not declare, so they go back out unchanged
        /// when the note is serialized again.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid NoteId { get; set; }

        [DataMember]
        public Guid ProblemId { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime CreateTimestamp { get; set; }

        [DataMember]
        public int CreateTimestampTimeZone { get; set; }

        [DataMember]
        public int ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifyTimestamp { get; set; }

        [DataMember]
        public int ModifyTimestampTimeZone { get; set; }
    }
}
