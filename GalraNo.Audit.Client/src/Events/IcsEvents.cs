/*
 * Audit events registered with the base under "Ics", for scanned documents and their pages. Each
 * method passes Record the person, then a document or image id with no name after it, and a trail
 * of named values built by Value.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about scanned (ICS) documents and their pages.</summary>
    public sealed class IcsEvents : AuditEvents
    {
        internal IcsEvents(AuditContext context) : base(context, "Ics") { }

        /// <summary>
        /// The patient image id is the id argument, while the ics id, collection location and page
        /// number go only into the trail.
        /// </summary>
        public void PageViewed(Guid legacyPatientId, Guid patientIcsImageId, Guid icsId, string patientFullName, int collectionLocation, int pageNumber) =>
            Record(legacyPatientId, patientFullName, patientIcsImageId, null, new[] { Value("icsId", icsId), Value("collectionLocation", collectionLocation), Value("pageNumber", pageNumber) });
        /// <summary>
        /// The three portal document events take identical arguments: the document id as the id
        /// argument and the page id as the single trail value.
        /// </summary>
        public void DocSentToPortalAllPagesViewed(Guid personId, Guid documentId, Guid pageId, string personName) => Record(personId, personName, documentId, null, new[] { Value("pageId", pageId) });
        public void PortalDocRecalledImageNotViewed(Guid personId, Guid documentId, Guid pageId, string personName) => Record(personId, personName, documentId, null, new[] { Value("pageId", pageId) });
        public void PortalDocRecalledImageViewed(Guid personId, Guid documentId, Guid pageId, string personName) => Record(personId, personName, documentId, null, new[] { Value("pageId", pageId) });
    }
}
