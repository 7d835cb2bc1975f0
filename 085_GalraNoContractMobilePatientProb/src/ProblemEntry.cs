/*
 * Holds one patient problem as a flat record for mobile clients, exchanged through data-contract
 * serialization. Each property is marked as a data member, so all of them travel on the wire. Many
 * facts come as a pair: an identifier plus a matching display text (side, problem status, clinical
 * status, provider, location, creator, modifier). Nullable dates and the nullable resolver id can
 * be absent. Non-nullable DateTime and Guid members arrive as their defaults when not set.
 */
using System;

namespace GalraNo.Contract.Mobile.PatientProblems
{
    /// <summary>
    /// The explicit Namespace and Name fix the wire identity, so renaming or moving the class does
    /// not change what serialized clients expect.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "GalraNo.Contract.Mobile.PatientProblems", Name = "ProblemEntry")]
    public class ProblemEntry
    {
        /// <summary>
        /// The record and its practice and enterprise identifiers are strings here, unlike the Guid
        /// provider and location identifiers further down.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public string Id { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string PracticeId { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string EnterpriseId { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string Description { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string FullySpecifiedName { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string ConceptId { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string SideId { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string Side { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string Site { get; set; }
        /// <summary>
        /// Null means the value was not supplied; a zero-valued DateTime is never used for that
        /// here.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public DateTime? LastAddressed { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string ProblemStatusId { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string ProblemStatus { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string ClinicalStatusId { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string ClinicalStatus { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public bool Chronic { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public bool SecondaryCondition { get; set; }
        /// <summary>
        /// RecordedElsewhereSource below carries the source text when this flag is set; the two are
        /// separate members and nothing here ties them together.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public bool RecordedElsewhere { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string RecordedElsewhereSource { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public DateTime? OnsetDate { get; set; }
        /// <summary>
        /// The resolution group (date, reason, resolver id and name) is all optional, so an
        /// unresolved problem can leave every one of them null.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public DateTime? ResolvedDate { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string ResolvedReason { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public int? ResolvedById { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string ResolvedBy { get; set; }
        /// <summary>
        /// Being a non-nullable Guid, an unset provider serializes as Guid.Empty rather than being
        /// omitted; LocationId behaves the same way.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public Guid ProviderId { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string Provider { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public Guid LocationId { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string Location { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public int CreatedById { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string CreatedBy { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public DateTime CreateTimestamp { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public int ModifiedById { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public string ModifiedBy { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public DateTime ModifyTimestamp { get; set; }
        /// <summary>
        /// These SNOMED concept dates are non-nullable, so an unset value serializes as
        /// DateTime.MinValue.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public DateTime SnomedConceptEffectiveDate { get; set; }
        [System.Runtime.Serialization.DataMember()]
        public DateTime SnomedConceptExpiredDate { get; set; }
        /// <summary>
        /// Get or Sets whether the given problem is to be tracked in risk factors and future plan
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public bool Tracked { get; set; }
    }
}
