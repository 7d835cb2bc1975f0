/*
 * Audit events registered under "SystemAudit". Account and message events pass the person id and
 * name with no id argument, and extra facts such as apps or a waiting period become named trail
 * values built by Value. The settings and search events pass nothing but a caller-supplied trail.
 * MessageRead is the exception: it passes a message id as the id argument and no person id.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>System events: passwords, account locks, portal messages and practice settings.</summary>
    public sealed class SystemAuditEvents : AuditEvents
    {
        internal SystemAuditEvents(AuditContext context) : base(context, "SystemAudit") { }

        public void PasswordResetByPractice(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void PasswordResetByPatient(Guid personId, string personName, string destinationApp) => Record(personId, personName, null, null, new[] { Value("destinationApp", destinationApp) });
        public void AccountLockedByPractice(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void AccountUnLockedByPractice(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void AccountLockedByFailedLogins(Guid personId, string personName) => Record(personId, personName, null, null, null);
        /// <summary>
        /// The waiting period is passed and recorded as text, so its unit and format are whatever
        /// the caller writes.
        /// </summary>
        public void AccountUnlockedAfterFailedLoginWaitingPeriod(Guid personId, string personName, string waitingPeriod) => Record(personId, personName, null, null, new[] { Value("waitingPeriod", waitingPeriod) });

        /// <summary>
        /// Sent and forwarded messages record both the source and the destination app, in that
        /// order in the trail.
        /// </summary>
        public void MessageSent(Guid personId, string personName, string sourceApp, string destinationApp) => Record(personId, personName, null, null, new[] { Value("sourceApp", sourceApp), Value("destinationApp", destinationApp) });
        public void MessageForwarded(Guid personId, string personName, string sourceApp, string destinationApp) => Record(personId, personName, null, null, new[] { Value("sourceApp", sourceApp), Value("destinationApp", destinationApp) });
        /// <summary>Unlike its neighbours, the first argument names the message read.</summary>
        public void MessageRead(Guid messageId, string personName, string appName) => Record(null, personName, messageId, null, new[] { Value("appName", appName) });
        /// <summary>
        /// Only the destination app is recorded here; the designated period itself is not among the
        /// arguments.
        /// </summary>
        public void MessageUnreadWithDesignatedPeriod(Guid personId, string personName, string destinationApp) => Record(personId, personName, null, null, new[] { Value("destinationApp", destinationApp) });
        /// <summary>
        /// Deletion events, like MessageRead, record the app under the name appName rather than
        /// sourceApp or destinationApp.
        /// </summary>
        public void MessageDeletedBySender(Guid personId, string personName, string appName) => Record(personId, personName, null, null, new[] { Value("appName", appName) });
        public void MessageDeletedByRecipient(Guid personId, string personName, string appName) => Record(personId, personName, null, null, new[] { Value("appName", appName) });
        public void MessageMarkedCompleted(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void MessageMarkedUnCompleted(Guid personId, string personName) => Record(personId, personName, null, null, null);

        /// <summary>
        /// Settings and payment configuration changes have no person or id: the caller's DataTrail
        /// entries, with their Location, Field, OldValue and NewValue, make up the whole record.
        /// </summary>
        public void PracticeSettingsChange(params DataTrail[] dataTrail) => Record(null, null, null, null, dataTrail);
        public void PaymentConfigurationChange(params DataTrail[] dataTrail) => Record(null, null, null, null, dataTrail);
        /// <summary>The criteria of a person search.</summary>
        public void PersonLookupSearchCriteria(params DataTrail[] dataTrail) => Record(null, null, null, null, dataTrail);
    }
}
