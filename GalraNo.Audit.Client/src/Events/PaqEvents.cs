/*
 * Audit events registered under "Paq". Each of the ten accept, reject or reassign methods passes
 * the person id and the queue item id, leaves the person name null, and builds its trail through
 * Item. As a result, they carry the same user and provider entries and differ only in the method
 * called. The three ICS image methods add the image id to that trail. QueueViewed names no person
 * or item.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events of the provider approval queue: items accepted, rejected or reassigned by a user for a provider.</summary>
    public sealed class PaqEvents : AuditEvents
    {
        internal PaqEvents(AuditContext context) : base(context, "Paq") { }

        /// <summary>
        /// Viewing the queue is tied only to a provider, so both provider values go into the trail
        /// and every other Record argument is null.
        /// </summary>
        public void QueueViewed(Guid providerId, string providerName) => Record(null, null, null, null, new[] { Value("providerId", providerId), Value("providerName", providerName) });

        /// <summary>
        /// Accept, reject and reassign share one argument shape, so nothing in the data passed
        /// distinguishes them apart from the method invoked.
        /// </summary>
        public void DocumentAccepted(Guid personId, string userName, Guid itemId, Guid providerId, string providerName) => Record(personId, null, itemId, null, Item(userName, providerId, providerName));
        public void DocumentRejected(Guid personId, string userName, Guid itemId, Guid providerId, string providerName) => Record(personId, null, itemId, null, Item(userName, providerId, providerName));
        public void DocumentReassigned(Guid personId, string userName, Guid itemId, Guid providerId, string providerName) => Record(personId, null, itemId, null, Item(userName, providerId, providerName));
        public void ImageAccepted(Guid personId, string userName, Guid itemId, Guid providerId, string providerName) => Record(personId, null, itemId, null, Item(userName, providerId, providerName));
        public void ImageRejected(Guid personId, string userName, Guid itemId, Guid providerId, string providerName) => Record(personId, null, itemId, null, Item(userName, providerId, providerName));
        public void ImageReassigned(Guid personId, string userName, Guid itemId, Guid providerId, string providerName) => Record(personId, null, itemId, null, Item(userName, providerId, providerName));
        public void OrderAccepted(Guid personId, string userName, Guid itemId, Guid providerId, string providerName) => Record(personId, null, itemId, null, Item(userName, providerId, providerName));
        public void ICSImageAccepted(Guid personId, string userName, Guid itemId, Guid providerId, string providerName, Guid icsImageId) => Record(personId, null, itemId, null, Item(userName, providerId, providerName, icsImageId));
        public void ICSImageRejected(Guid personId, string userName, Guid itemId, Guid providerId, string providerName, Guid icsImageId) => Record(personId, null, itemId, null, Item(userName, providerId, providerName, icsImageId));
        public void ICSImageReassigned(Guid personId, string userName, Guid itemId, Guid providerId, string providerName, Guid icsImageId) => Record(personId, null, itemId, null, Item(userName, providerId, providerName, icsImageId));

        /// <summary>
        /// Builds the trail shared by the item methods: user name, provider id and provider name,
        /// in that order. For example, DocumentAccepted yields those three entries, while
        /// ICSImageAccepted yields userName, providerId, providerName, icsImageId.
        /// </summary>
        private static DataTrail[] Item(string userName, Guid providerId, string providerName, Guid? icsImageId = null)
        {
            var trail = new[] { Value("userName", userName), Value("providerId", providerId), Value("providerName", providerName) };
            // The null test is on the optional Guid? parameter, so only the ICS methods, which
            // always pass a Guid, reach the branch that copies the first three entries into a
            // four-entry array.
            return icsImageId == null ? trail : new[] { trail[0], trail[1], trail[2], Value("icsImageId", icsImageId) };
        }
    }
}
