/*
 * Audit events registered under "Person". Every method passes the person id and name first and
 * differs only in what follows: nothing, an id and name, a single named value, or a trail the
 * caller supplies through params. The PHI field change builds its DataTrail directly instead of
 * through Value, so it fills Field, OldValue and NewValue.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about a person: demographics, duplicates, portal enrollment and linked accounts.</summary>
    public sealed class PersonEvents : AuditEvents
    {
        internal PersonEvents(AuditContext context) : base(context, "Person") { }

        /// <summary>A protected health field of the person was changed from one value to another.</summary>
        public void PHIFieldAccessed(Guid personId, string personName, string fieldName, string oldValue, string newValue) => Record(personId, personName, null, fieldName, new[] { new DataTrail { Field = fieldName, OldValue = oldValue, NewValue = newValue } });
        /// <summary>
        /// Ignoring a suspected duplicate records only the person, with no other person or trail
        /// attached.
        /// </summary>
        public void DupePersonIgnoreClicked(Guid personId, string personName) => Record(personId, personName, null, null, null);

        /// <summary>
        /// The five enrollment steps pass identical arguments and differ only in which method is
        /// called.
        /// </summary>
        public void EnrollmentSent(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void EnrollmentCompleted(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void EnrollmentRequestReceived(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void EnrollmentRequestApproved(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void EnrollmentRequestDenied(Guid personId, string personName) => Record(personId, personName, null, null, null);
        /// <summary>
        /// Here the practice id and name fill the id and name arguments that the other enrollment
        /// events leave null.
        /// </summary>
        public void EnrollmentTokenReGenerated(Guid personId, string personName, string practiceId, string practiceName) => Record(personId, personName, practiceId, practiceName, null);
        public void UnEnrollFromPractice(Guid personId, string personName, string destinationApp) => Record(personId, personName, null, null, new[] { Value("destinationApp", destinationApp) });
        /// <summary>
        /// Unlike UnEnrollFromPractice, this variant accepts extra trail entries, and With merges
        /// destinationApp with them. A call with no extra entries passes an empty params array.
        /// </summary>
        public void UnEnrollPatientFromPractice(Guid personId, string personName, string destinationApp, params DataTrail[] dataTrail) => Record(personId, personName, null, null, With(dataTrail, Value("destinationApp", destinationApp)));

        /// <summary>
        /// Guardian, dependent and account-closure events pass the caller's params array straight
        /// through as the trail, so a call with no entries sends an empty array, not null.
        /// </summary>
        public void GuardianAdded(Guid personId, string personName, params DataTrail[] dataTrail) => Record(personId, personName, null, null, dataTrail);
        public void GuardianRemoved(Guid personId, string personName, params DataTrail[] dataTrail) => Record(personId, personName, null, null, dataTrail);
        public void DependentAdded(Guid personId, string personName, params DataTrail[] dataTrail) => Record(personId, personName, null, null, dataTrail);
        public void DependentRemoved(Guid personId, string personName, params DataTrail[] dataTrail) => Record(personId, personName, null, null, dataTrail);
        public void AccountClosedOrUnEnrollAll(Guid personId, string personName, params DataTrail[] dataTrail) => Record(personId, personName, null, null, dataTrail);

        /// <summary>
        /// The form id is the id argument, and the name argument after it stays null.
        /// </summary>
        public void IMHFormSent(Guid personId, string personName, string formId) => Record(personId, personName, formId, null, null);
        public void IMHFormCompleted(Guid personId, string personName, string formId) => Record(personId, personName, formId, null, null);
    }
}
