/*
 * Records chart-level events under category Chart, each tied to a person by id and name. The
 * identifier lands in different columns. Appointment ids and PHR document ids become the item id.
 * A recall's item text fills the description, with no item id. Times and extra details go to the
 * trail as formatted values.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about a patient's chart as a whole: access, appointments, personal health records and recalls.</summary>
    public sealed class ChartEvents : AuditEvents
    {
        internal ChartEvents(AuditContext context) : base(context, "Chart") { }

        /// <summary>
        /// Access and creation carry only the person; item, description and trail stay empty.
        /// </summary>
        public void ChartAccessed(Guid personId, string personName) => Record(personId, personName, null, null, null);
        public void ChartCreated(Guid personId, string personName) => Record(personId, personName, null, null, null);

        /// <summary>
        /// The appointment time goes in the trail as invariant text via Format. The event_time
        /// column holds the time of writing, not this value.
        /// </summary>
        public void AppointmentRequested(Guid personId, string personName, string appointmentId, DateTime appointmentTime) => Record(personId, personName, appointmentId, null, new[] { Value("appointmentTime", appointmentTime) });
        public void AppointmentRespondedToPatient(Guid personId, string personName, string appointmentId, DateTime appointmentTime, string status) => Record(personId, personName, appointmentId, null, new[] { Value("appointmentTime", appointmentTime), Value("status", status) });
        public void AppointmentReminderSent(Guid personId, string personName, string appointmentId, DateTime appointmentTime) => Record(personId, personName, appointmentId, null, new[] { Value("appointmentTime", appointmentTime) });
        public void AppointmentScheduledWithRealTime(Guid personId, string personName, string appointmentId, DateTime appointmentTime) => Record(personId, personName, appointmentId, null, new[] { Value("appointmentTime", appointmentTime) });
        /// <summary>
        /// The reason follows the appointment time in the trail, so these rows get seq 1 and 2.
        /// </summary>
        public void AppointmentCancelled(Guid personId, string personName, string appointmentId, DateTime appointmentTime, string reason) => Record(personId, personName, appointmentId, null, new[] { Value("appointmentTime", appointmentTime), Value("reason", reason) });

        /// <summary>
        /// The four PHR events differ only in action name; the document id string is the item and
        /// no trail is written.
        /// </summary>
        public void PHRRequest(Guid personId, string personName, string documentId) => Record(personId, personName, documentId, null, null);
        public void PHRRequestFailed(Guid personId, string personName, string documentId) => Record(personId, personName, documentId, null, null);
        public void PHRExport(Guid personId, string personName, string documentId) => Record(personId, personName, documentId, null, null);
        public void PHRRead(Guid personId, string personName, string documentId) => Record(personId, personName, documentId, null, null);

        /// <summary>
        /// The recall item fills the description column; sourceApp and destinationApp follow in the
        /// trail in that order.
        /// </summary>
        public void RecallSent(Guid personId, string personName, string recallItem, string sourceApp, string destinationApp) => Record(personId, personName, null, recallItem, new[] { Value("sourceApp", sourceApp), Value("destinationApp", destinationApp) });
        /// <summary>
        /// A read recall names only one application in the trail, under appName.
        /// </summary>
        public void RecallRead(Guid personId, string personName, string recallItem, string appName) => Record(personId, personName, null, recallItem, new[] { Value("appName", appName) });
    }
}
