using System;
using System.Collections.Concurrent;

namespace GalraNo.Audit.Client
{
    /// <summary>Outcome of the last <see cref="AuditLog.LoadAuditSettings"/>.</summary>
    public enum AuditStatus
    {
        Ok,
        Error
    }

    /// <summary>
    /// Records audit events as rows of the audit tables. Events go through a named context (one per
    /// session in the hosts, see <see cref="Context"/>) or, through the static members, the default
    /// context. A context writes to the database its loaded settings name, else to the main database.
    /// </summary>
    public static class AuditLog
    {
        private static readonly AuditContext s_Default = new AuditContext(string.Empty);

        /// <summary>The named contexts; an unknown name is added on first use.</summary>
        public static AuditContextCollection Context { get; } = new AuditContextCollection();

        /// <summary>Whether the last <see cref="LoadAuditSettings"/> reached the audit tables.</summary>
        public static AuditStatus Status { get; private set; } = AuditStatus.Ok;

        public static void AddContext(string name)
        {
            Context.Add(name);
        }

        public static void RemoveContext(string name)
        {
            Context.Remove(name);
        }

        /// <summary>Sets who the context's later events are recorded for.</summary>
        public static void SetContext(string name, string productId, string enterpriseId, string practiceId, int userId, string userName)
        {
            Context[name].SetIdentity(productId, enterpriseId, practiceId, userId, userName);
        }

        /// <summary>
        /// Points the context (added when missing) at the database (ADO.NET provider invariant name
        /// and connection string) and checks that its audit
        /// tables answer; <see cref="Status"/> tells the outcome.
        /// </summary>
        public static void LoadAuditSettings(string name, string driver, string connectionString)
        {
            Status = Context[name].Load(driver, connectionString) ? AuditStatus.Ok : AuditStatus.Error;
        }

        public static PersonEvents Person => s_Default.Person;
        public static ChartEvents Chart => s_Default.Chart;
        public static ChartSummaryEvents ChartSummary => s_Default.ChartSummary;
        public static SystemAuditEvents SystemAudit => s_Default.SystemAudit;
        public static ApplicationAccessEvents ApplicationAccess => s_Default.ApplicationAccess;
        public static OrderEvents Order => s_Default.Order;
        public static IcsEvents Ics => s_Default.Ics;
        public static TemplateEvents Template => s_Default.Template;
        public static AccountEvents Account => s_Default.Account;
        public static OnlinePracticeSettingsEvents OnlinePracticeSettings => s_Default.OnlinePracticeSettings;
        public static EncounterEvents Encounter => s_Default.Encounter;
    }

    /// <summary>The named audit contexts.</summary>
    public sealed class AuditContextCollection
    {
        private readonly ConcurrentDictionary<string, AuditContext> m_Contexts = new ConcurrentDictionary<string, AuditContext>();

        public AuditContext this[string name]
        {
            get { return Add(name); }
        }

        internal AuditContext Add(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            return m_Contexts.GetOrAdd(name, n => new AuditContext(n));
        }

        internal void Remove(string name)
        {
            AuditContext removed;
            if (name != null)
            {
                m_Contexts.TryRemove(name, out removed);
            }
        }
    }
}
