/*
 * Records events about the sections of a chart summary under category ChartSummary. Every member
 * forwards to AuditEvents.Record with the person's id and name. Apart from the ViewAll members,
 * each also passes the section record's Guid as item id and its text as description, so within a
 * section only the action column tells the events apart. Members taking params DataTrail[] pass
 * the caller's entries unchanged, such as arrays from DataTrailHelper.ToDataTrail or CompareTo.
 * Called with no extra arguments they get an empty array and write no trail rows.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about the sections of a patient's chart summary: problems, diagnoses, medications, allergies, procedures and documents.</summary>
    public sealed class ChartSummaryEvents : AuditEvents
    {
        internal ChartSummaryEvents(AuditContext context) : base(context, "ChartSummary") { }

        /// <summary>
        /// ViewAll events name only the person; item id, description and trail stay NULL or empty.
        /// </summary>
        public void ProblemViewAll(Guid personId, string personName) => Record(personId, personName, null, null, null);
        /// <summary>
        /// The Guid item id is written with ToString, so it is stored as its 36-character
        /// hyphenated text.
        /// </summary>
        public void ProblemAdded(Guid personId, Guid problemId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, problemId, description, dataTrail);
        public void ProblemModified(Guid personId, Guid problemId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, problemId, description, dataTrail);
        public void ProblemRemoved(Guid personId, Guid problemId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, problemId, description, dataTrail);

        public void DiagnosisViewAll(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void DiagnosisAdded(Guid personId, Guid diagnosisId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, diagnosisId, description, dataTrail);
        public void DiagnosisModified(Guid personId, Guid diagnosisId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, diagnosisId, description, dataTrail);
        /// <summary>
        /// Resolving is its own action, distinct from Modified; only the caller's trail shows which
        /// fields changed.
        /// </summary>
        public void DiagnosisResolved(Guid personId, Guid diagnosisId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, diagnosisId, description, dataTrail);
        public void DiagnosisRemoved(Guid personId, Guid diagnosisId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, diagnosisId, description, dataTrail);

        public void MedicationViewAll(Guid personId, string personName) => Record(personId, personName, null, null, null);
        /// <summary>
        /// For medications the name, not a description, fills the description column.
        /// </summary>
        public void MedicationAdded(Guid personId, Guid medicationId, string personName, string medicationName, params DataTrail[] dataTrail) => Record(personId, personName, medicationId, medicationName, dataTrail);
        public void MedicationModified(Guid personId, Guid medicationId, string personName, string medicationName, params DataTrail[] dataTrail) => Record(personId, personName, medicationId, medicationName, dataTrail);
        public void MedicationStopped(Guid personId, Guid medicationId, string personName, string medicationName, params DataTrail[] dataTrail) => Record(personId, personName, medicationId, medicationName, dataTrail);
        public void MedicationRenewed(Guid personId, Guid medicationId, string personName, string medicationName, params DataTrail[] dataTrail) => Record(personId, personName, medicationId, medicationName, dataTrail);
        public void MedicationPrinted(Guid personId, Guid medicationId, string personName, string medicationName, params DataTrail[] dataTrail) => Record(personId, personName, medicationId, medicationName, dataTrail);
        /// <summary>
        /// Renewal request events take no trail, so they write only the event row.
        /// </summary>
        public void MedicationRenewalRequestSent(Guid personId, Guid medicationId, string personName, string medicationName) => Record(personId, personName, medicationId, medicationName, null);
        public void MedicationRenewalRequestResponded(Guid personId, Guid medicationId, string personName, string medicationName) => Record(personId, personName, medicationId, medicationName, null);

        public void AllergyViewAll(Guid personId, string personName) => Record(personId, personName, null, null, null);
        /// <summary>
        /// Adding, resolved-adding, modifying, resolving and removing share one shape; the trail is
        /// whatever the caller passes.
        /// </summary>
        public void AllergyAdded(Guid personId, Guid allergyId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, allergyId, description, dataTrail);
        public void AllergyResolvedAdded(Guid personId, Guid allergyId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, allergyId, description, dataTrail);
        public void AllergyModified(Guid personId, Guid allergyId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, allergyId, description, dataTrail);
        public void AllergyResolved(Guid personId, Guid allergyId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, allergyId, description, dataTrail);
        public void AllergyRemoved(Guid personId, Guid allergyId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, allergyId, description, dataTrail);

        public void ProcedureViewAll(Guid personId, string personName) => Record(personId, personName, null, null, null);
        /// <summary>
        /// Procedure events follow the same pattern as problems: Guid item, description text and
        /// the caller's trail.
        /// </summary>
        public void ProcedureAdded(Guid personId, Guid procedureId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, procedureId, description, dataTrail);
        public void ProcedureModified(Guid personId, Guid procedureId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, procedureId, description, dataTrail);
        public void ProcedureRemoved(Guid personId, Guid procedureId, string personName, string description, params DataTrail[] dataTrail) => Record(personId, personName, procedureId, description, dataTrail);

        /// <summary>
        /// The encounter time goes to the trail under encounterTime, formatted as invariant
        /// date-time text.
        /// </summary>
        public void DocumentCreated(Guid personId, string personName, Guid documentId, string description, DateTime encounterTime) => Record(personId, personName, documentId, description, new[] { Value("encounterTime", encounterTime) });
        /// <summary>
        /// The dos argument is written to the trail under dateOfService, formatted like any
        /// DateTime value.
        /// </summary>
        public void DocumentViewed(Guid pid, string patName, Guid docId, string desc, DateTime dos) => Record(pid, patName, docId, desc, new[] { Value("dateOfService", dos) });
        /// <summary>
        /// Same columns and trail as DocumentViewed; only the action name differs.
        /// </summary>
        public void ImageViewed(Guid pid, string patName, Guid docId, string desc, DateTime dos) => Record(pid, patName, docId, desc, new[] { Value("dateOfService", dos) });
        /// <summary>
        /// The document type, not a document name, fills the description; the provider name goes to
        /// the trail.
        /// </summary>
        public void DocumentSentByProvider(Guid personId, string personName, string providerName, Guid documentId, string documentType) => Record(personId, personName, documentId, documentType, new[] { Value("providerName", providerName) });
        /// <summary>
        /// A read by the patient adds no trail, since the person columns already name the reader.
        /// </summary>
        public void DocumentReadByPatient(Guid personId, string personName, Guid documentId, string documentName) => Record(personId, personName, documentId, documentName, null);
        /// <summary>
        /// A guardian's read adds guardianName to the trail, so the row records who read the
        /// document besides the person it belongs to.
        /// </summary>
        public void DocumentReadByGuardian(Guid personId, string personName, string guardianName, Guid documentId, string documentName) => Record(personId, personName, documentId, documentName, new[] { Value("guardianName", guardianName) });
    }
}
