/*
 * Data contract for one selectable diagnosis status: a Guid id, a description and a note, shaped
 * like DiagnosisSeverity but serialized under its own contract name.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A diagnosis status choice.
    /// </summary>
    [DataContract(Name = "DiagnosisStatus", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class DiagnosisStatus : IExtensibleDataObject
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
