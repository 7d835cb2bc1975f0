/*
 * Records audit events about a patient's orders and lab results by forwarding each call's person,
 * optional test id, text and any named extra values to the inherited Record. The shared context
 * and the name "Order" are handed to the base constructor once, at construction.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about a patient's orders and lab results.</summary>
    public sealed class OrderEvents : AuditEvents
    {
        /// <summary>
        /// Internal, so only code in this assembly can build one; the base receives the context and
        /// "Order" with no other setup.
        /// </summary>
        internal OrderEvents(AuditContext context) : base(context, "Order") { }

        public void OrdersViewed(Guid personId, string personName, string location) => Record(personId, personName, null, location, null);
        public void LabResultReadByPatient(Guid personId, string personName, Guid testId, string procedureName) => Record(personId, personName, testId, procedureName, null);
        /// <summary>
        /// Same shape as LabResultReadByPatient plus one named value holding the guardian's name;
        /// OrdersViewed instead passes null and its location.
        /// </summary>
        public void LabResultReadByGuardian(Guid personId, string personName, string guardianName, Guid testId, string procedureName) => Record(personId, personName, testId, procedureName, new[] { Value("guardianName", guardianName) });
        public void LabResultSentByProvider(Guid personId, string personName, string providerName, Guid testId, string procedureName) => Record(personId, personName, testId, procedureName, new[] { Value("providerName", providerName) });
    }
}
