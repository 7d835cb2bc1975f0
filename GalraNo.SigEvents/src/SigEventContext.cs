/*
 * Builds and writes one log line for each significant event of a session. A SigEventContext holds
 * the session id and the user text set at sign-in. Each of the three event classes holds that
 * context and passes an event name plus name, value pairs to Record. SetUser and Record lock the
 * same object, so a line written while another thread signs in or out carries either the old user
 * text or the new one. ValidLogin sets the user before recording, and ValidLogoutEHR records
 * before clearing it, so both lines carry the user.
 */
using System;
using System.Globalization;
using System.Text;
using GalraNo.Core.Logging;

namespace GalraNo.SigEvents
{
    /// <summary>
    /// The events of one session. A line reads
    /// "SigEvent Category.Event session=... user=... enterprise=... practice=... name=value ...";
    /// the user part appears between a valid login and the logout.
    /// </summary>
    public sealed class SigEventContext
    {
        /// <summary>
        /// Guards reads and writes of user, the only state that changes after construction.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Null while no one is signed in. Appending null adds nothing, so the line then has no
        /// user part.
        /// </summary>
        private string user;

        internal SigEventContext(string sessionId)
        {
            SessionId = sessionId;
            ApplicationAccess = new ApplicationAccessEvents(this);
            Chart = new ChartEvents(this);
            ChartSummary = new ChartSummaryEvents(this);
        }

        public string SessionId { get; private set; }

        public ApplicationAccessEvents ApplicationAccess { get; private set; }

        public ChartEvents Chart { get; private set; }

        public ChartSummaryEvents ChartSummary { get; private set; }

        internal void SetUser(string enterpriseId, string practiceId, int? userId)
        {
            lock (sync)
            {
                // For example, enterprise "E1", practice "P2" and user 7 give " user=7
                // enterprise=E1 practice=P2"; the leading space keeps it apart from the session
                // value.
                user = userId == null ? null
                    : string.Format(CultureInfo.InvariantCulture, " user={0} enterprise={1} practice={2}", userId, enterpriseId, practiceId);
            }
        }

        /// <summary>Writes the event line; fields come as name, value pairs.</summary>
        internal void Record(string name, params object[] fields)
        {
            // SessionId is set only in the constructor, so it is read without the lock.
            var line = new StringBuilder("SigEvent ").Append(name).Append(" session=").Append(SessionId);
            lock (sync)
            {
                line.Append(user);
            }
            // Fields are read two at a time; with an odd count the last name has no value and is
            // skipped. For example, three fields write only the first pair.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                // Convert.ToString turns a null value into an empty string, giving "name=". The
                // invariant culture keeps numbers and dates in the same form whatever the thread's
                // culture.
                line.Append(' ').Append(fields[i]).Append('=').Append(Convert.ToString(fields[i + 1], CultureInfo.InvariantCulture));
            }
            Logger.Info(line.ToString());
        }
    }

    /// <summary>Sign-in and sign-out events.</summary>
    public sealed class ApplicationAccessEvents
    {
        private readonly SigEventContext context;

        internal ApplicationAccessEvents(SigEventContext context)
        {
            this.context = context;
        }

        /// <summary>A user signed in; later events of the session carry the user.</summary>
        public void ValidLogin(string enterpriseId, string practiceId, int userId, string userName, string workstation, string ipAddress)
        {
            // The user is set first so that the login line already carries it.
            context.SetUser(enterpriseId, practiceId, userId);
            context.Record("ApplicationAccess.ValidLogin", "userName", userName, "workstation", workstation, "ipAddress", ipAddress);
        }

        /// <summary>The user signed out of the clinical application.</summary>
        public void ValidLogoutEHR()
        {
            // The line is written before the user is cleared, so the logout line still names who
            // signed out.
            context.Record("ApplicationAccess.ValidLogoutEHR");
            context.SetUser(null, null, null);
        }
    }

    /// <summary>Events about opening a patient's chart.</summary>
    public sealed class ChartEvents
    {
        private readonly SigEventContext context;

        internal ChartEvents(SigEventContext context)
        {
            this.context = context;
        }

        public void ChartAccessed(Guid personId, string patientName, string medRecNumber)
        {
            context.Record("Chart.ChartAccessed", "personId", personId, "patientName", patientName, "medRecNumber", medRecNumber);
        }
    }

    /// <summary>Events about items of a patient's chart summary; ids are written as the caller holds them.</summary>
    public sealed class ChartSummaryEvents
    {
        private readonly SigEventContext context;

        internal ChartSummaryEvents(SigEventContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// encounterId is taken as object and written through Convert.ToString, so it appears in
        /// whatever type the caller passed.
        /// </summary>
        public void MedicationStopped(Guid personId, object encounterId, string medicationName, string stopDate)
        {
            context.Record("ChartSummary.MedicationStopped", "personId", personId, "encounterId", encounterId, "medication", medicationName, "stopDate", stopDate);
        }

        public void MedicationRenewed(Guid personId, object encounterId, string medicationName, object refillsLeft)
        {
            context.Record("ChartSummary.MedicationRenewed", "personId", personId, "encounterId", encounterId, "medication", medicationName, "refillsLeft", refillsLeft);
        }

        /// <summary>
        /// Every argument is written in the order given, including the audit id and the free-text
        /// comment.
        /// </summary>
        public void AllergyDeleted(object allergyId, Guid personId, object encounterId, object allergyTypeId, string reaction, string dateOnset, string comment, string dateResolved, object auditId)
        {
            context.Record("ChartSummary.AllergyDeleted", "allergyId", allergyId, "personId", personId, "encounterId", encounterId, "allergyTypeId", allergyTypeId,
                "reaction", reaction, "dateOnset", dateOnset, "comment", comment, "dateResolved", dateResolved, "auditId", auditId);
        }

        public void AllergyResolved(Guid personId, object encounterId, string description)
        {
            context.Record("ChartSummary.AllergyResolved", "personId", personId, "encounterId", encounterId, "description", description);
        }

        public void DiagnosisResolved(Guid personId, object encounterId, string description)
        {
            context.Record("ChartSummary.DiagnosisResolved", "personId", personId, "encounterId", encounterId, "description", description);
        }
    }
}
