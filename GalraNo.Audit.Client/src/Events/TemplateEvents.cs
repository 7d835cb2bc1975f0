/*
 * Audit events registered under "Template". The integer template id is the id argument for every
 * event, no person is recorded, and set values or the application name go into the trail.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about templates and template sets.</summary>
    public sealed class TemplateEvents : AuditEvents
    {
        internal TemplateEvents(AuditContext context) : base(context, "Template") { }

        /// <summary>
        /// Assigning or publishing a set leaves the name argument null; the set id and name travel
        /// only in the trail.
        /// </summary>
        public void TemplateSetAssigned(int templateId, Guid setId, string setName) => Record(null, null, templateId, null, new[] { Value("setId", setId), Value("setName", setName) });
        public void TemplateSetPublished(int templateId, Guid setId, string setName) => Record(null, null, templateId, null, new[] { Value("setId", setId), Value("setName", setName) });
        /// <summary>
        /// Adding or removing a template also fills the name argument with the template name, with
        /// the set kept in the trail.
        /// </summary>
        public void TemplateAddedToTemplateSet(int templateId, Guid setId, string templateName, string setName) => Record(null, null, templateId, templateName, new[] { Value("setId", setId), Value("setName", setName) });
        public void TemplateRemovedFromTemplateSet(int templateId, Guid setId, string templateName, string setName) => Record(null, null, templateId, templateName, new[] { Value("setId", setId), Value("setName", setName) });
        /// <summary>
        /// Import completion has no set, so only the application name is in the trail.
        /// </summary>
        public void TemplateImportCompleted(int templateId, string templateName, string appName) => Record(null, null, templateId, templateName, new[] { Value("appName", appName) });
    }
}
