/*
 * Data contract for one selectable diagnosis severity: a Guid id, a description and a note, shaped
 * like DiagnosisStatus but serialized under its own contract name.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A diagnosis severity choice.
    /// </summary>
    [DataContract(Name = "DiagnosisSeverity", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class DiagnosisSeverity : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid UniqueId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Note { get; set; }
    }
}
