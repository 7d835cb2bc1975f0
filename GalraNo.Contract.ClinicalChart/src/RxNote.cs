/*
 * Maps one medication note row to a serializable object. Column attributes name the table columns,
 * DataMember exposes each property under its own name, and ExtensionData carries unknown members
 * through.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A note on a patient medication (a row of med_rx_notes).
    /// </summary>
    [DataContract(Name = "RxNote", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class RxNote : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("note_id")]
        public Guid NoteId { get; set; }

        [DataMember, Column("medication_id")]
        public Guid MedicationId { get; set; }

        /// <summary>
        /// NoteType is typed as RxNoteTypeId, the same id RxNoteType pairs with display text.
        /// </summary>
        [DataMember, Column("note_type")]
        public RxNoteTypeId NoteType { get; set; }

        [DataMember, Column("note")]
        public string Note { get; set; }
    }
}
