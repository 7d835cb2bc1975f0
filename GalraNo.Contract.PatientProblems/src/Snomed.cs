using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.PatientProblems
{
    /// <summary>
    /// A SNOMED concept found by the problem search (ng_search_snomed); the caller files the one
    /// chosen as a <see cref="PatientProblemRecord"/> with the same concept, description and name.
    /// </summary>
    [DataContract(Name = "Snomed", Namespace = "GalraNo.Contract.PatientProblems")]
    public class Snomed : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        [Column("concept_id")]
        public string ConceptId { get; set; }

        [DataMember]
        [Column("description")]
        public string Description { get; set; }

        [DataMember]
        [Column("fully_specified_name")]
        public string FullySpecifiedName { get; set; }
    }
}
