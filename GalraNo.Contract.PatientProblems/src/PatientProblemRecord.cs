using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.PatientProblems
{
    /// <summary>
    /// A problem on the patient's problem list (a row of patient_problems), coded by a SNOMED
    /// concept. Dates are kept as the yyyyMMdd text the table stores; indicators as "Y"/"N".
    /// </summary>
    [DataContract(Name = "PatientProblemRecord", Namespace = "GalraNo.Contract.PatientProblems")]
    public class PatientProblemRecord : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        [DataMember]
        public Guid PersonId { get; set; }

        /// <summary>The SNOMED concept code.</summary>
        [DataMember]
        public string ConceptId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string FullySpecifiedName { get; set; }

        [DataMember]
        public string SideId { get; set; }

        [DataMember]
        public string Site { get; set; }

        [DataMember]
        public string DateOnset { get; set; }

        [DataMember]
        public string LastAddressed { get; set; }

        /// <summary>Empty or null while the problem is unresolved.</summary>
        [DataMember]
        public string DateResolved { get; set; }

        [DataMember]
        public string ResolvedReason { get; set; }

        /// <summary>The user who resolved the problem; null while unresolved.</summary>
        [DataMember]
        public int? ResolvedBy { get; set; }

        [DataMember]
        public string ResolvedByUserName { get; set; }

        [DataMember]
        public string ProblemStatusId { get; set; }

        [DataMember]
        public Guid ClinicalStatusId { get; set; }

        [DataMember]
        public string ChronicIndicator { get; set; }

        [DataMember]
        public string SecondaryConditionIndicator { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public Guid ProviderId { get; set; }

        [DataMember]
        public string RecordedElsewhereIndicator { get; set; }

        [DataMember]
        public string RecordedElsewhereSource { get; set; }

        /// <summary>"Y" when the signed-in user tracks this problem.</summary>
        [DataMember]
        public string TrackedIndicator { get; set; }

        [DataMember]
        public string SnomedConceptEffectiveDate { get; set; }

        [DataMember]
        public string SnomedConceptExpiredDate { get; set; }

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
