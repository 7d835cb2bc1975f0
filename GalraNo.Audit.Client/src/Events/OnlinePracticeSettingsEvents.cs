/*
 * One audit event registered under "OnlinePracticeSettings": no person is recorded, the web
 * setting name fills the id argument, and With combines the user name with any trail entries the
 * caller supplies.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about a practice's online (portal) settings.</summary>
    public sealed class OnlinePracticeSettingsEvents : AuditEvents
    {
        internal OnlinePracticeSettingsEvents(AuditContext context) : base(context, "OnlinePracticeSettings") { }

        public void OnlinePracticeSettingsWebModules(string webSetting, string userName, params DataTrail[] dataTrail) => Record(null, null, webSetting, null, With(dataTrail, Value("userName", userName)));
    }
}
