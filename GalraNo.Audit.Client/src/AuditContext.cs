/*
 * Holds one audit context's identity and target database, and writes each event as one audit_event
 * row plus numbered audit_event_trail rows. The constructor builds the event groups and hands each
 * this context. Their members funnel through AuditEvents.Record into AuditContext.Record, carrying
 * the group's category and the calling member's name as action. SetIdentity and Load change shared
 * fields under m_Lock. Record copies those fields under the same lock and then writes without
 * holding it, so an identity change during a write affects only later events. Until a Load
 * succeeds, events go to the main database named in Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GalraNo.Contract.Audit.Common;
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.Data;
using GalraNo.iFX.Core;

namespace GalraNo.Audit.Client
{
    /// <summary>
    /// One audit context: who events are recorded for and the database they are written to, with
    /// the event groups callers record through.
    /// </summary>
    public sealed class AuditContext
    {
        /// <summary>
        /// Parameterised insert of the event row; the audit_id written here is the key that ties
        /// the InsertTrail rows to it.
        /// </summary>
        private const string InsertEvent =
            "INSERT INTO audit_event (audit_id, context_name, event_time, category, action, product_id, enterprise_id, practice_id, user_id, user_name, person_id, person_name, item_id, item_description) " +
            "VALUES (@audit_id, @context_name, @event_time, @category, @action, @product_id, @enterprise_id, @practice_id, @user_id, @user_name, @person_id, @person_name, @item_id, @item_description)";
        /// <summary>
        /// One row per trail entry; seq numbers the entries from 1 in the order Record receives
        /// them.
        /// </summary>
        private const string InsertTrail =
            "INSERT INTO audit_event_trail (audit_id, seq, location, field, old_value, new_value, description) " +
            "VALUES (@audit_id, @seq, @location, @field, @old_value, @new_value, @description)";

        /// <summary>
        /// Guards the database and identity fields, so Record reads them as one consistent snapshot
        /// while SetIdentity or Load may run on another thread.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Provider invariant name (Item1) and connection string (Item2), set by a successful Load;
        /// while null, Record falls back to the main database settings.
        /// </summary>
        private Tuple<string, string> m_Database;
        /// <summary>
        /// Who later events are recorded for: null until SetIdentity, and set back to null by
        /// UserLogOff.
        /// </summary>
        private string m_ProductId, m_EnterpriseId, m_PracticeId, m_UserName;
        /// <summary>
        /// Nullable so that UserLogOff can clear it along with the other identity fields.
        /// </summary>
        private int? m_UserId;

        /// <summary>
        /// Every group receives this instance, so events recorded through any group share this
        /// context's identity and database.
        /// </summary>
        internal AuditContext(string name)
        {
            Name = name;
            Person = new PersonEvents(this);
            Chart = new ChartEvents(this);
            ChartSummary = new ChartSummaryEvents(this);
            SystemAudit = new SystemAuditEvents(this);
            ApplicationAccess = new ApplicationAccessEvents(this);
            Order = new OrderEvents(this);
            Ics = new IcsEvents(this);
            Paq = new PaqEvents(this);
            Template = new TemplateEvents(this);
            Account = new AccountEvents(this);
            OnlinePracticeSettings = new OnlinePracticeSettingsEvents(this);
            Encounter = new EncounterEvents(this);
        }

        public string Name { get; }
        public PersonEvents Person { get; }
        public ChartEvents Chart { get; }
        public ChartSummaryEvents ChartSummary { get; }
        public SystemAuditEvents SystemAudit { get; }
        public ApplicationAccessEvents ApplicationAccess { get; }
        public OrderEvents Order { get; }
        public IcsEvents Ics { get; }
        public PaqEvents Paq { get; }
        public TemplateEvents Template { get; }
        public AccountEvents Account { get; }
        public OnlinePracticeSettingsEvents OnlinePracticeSettings { get; }
        public EncounterEvents Encounter { get; }

        /// <summary>
        /// One lock around all five writes, so Record never sees a mix of an old and a new
        /// identity.
        /// </summary>
        internal void SetIdentity(string productId, string enterpriseId, string practiceId, int? userId, string userName)
        {
            lock (m_Lock)
            {
                m_ProductId = productId;
                m_EnterpriseId = enterpriseId;
                m_PracticeId = practiceId;
                m_UserId = userId;
                m_UserName = userName;
            }
        }

        /// <summary>Takes the database when its audit table answers; returns whether it did.</summary>
        internal bool Load(string driver, string connectionString)
        {
            // Any failure, from opening the connection or from the query, is logged and returns
            // false, leaving any earlier database in place.
            try
            {
                using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, driver, connectionString))
                {
                    // With WHERE 1 = 0 no rows match, so the query only proves that the connection
                    // works and that audit_event exists.
                    db.ExecuteScalar("SELECT COUNT(*) FROM audit_event WHERE 1 = 0");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Audit - settings of context '" + Name + "' not loaded: " + ex.Message);
                return false;
            }
            // Stored only after the check passed, so a failed Load never points events at a
            // database that did not answer.
            lock (m_Lock)
            {
                m_Database = Tuple.Create(driver, connectionString);
            }
            return true;
        }

        /// <summary>Writes one event row and its trail rows.</summary>
        internal void Record(string category, string action, Guid? personId, string personName, object itemId, string description, IEnumerable<DataTrail> trail)
        {
            Tuple<string, string> database;
            object[] who;
            lock (m_Lock)
            {
                // Settings and identity are copied under the lock and used afterwards, so a slow
                // database write does not block SetIdentity or Load.
                database = m_Database ?? Tuple.Create(Settings.MainDbDriver, Settings.MainDbConnectionString);
                who = new object[] { m_ProductId, m_EnterpriseId, m_PracticeId, m_UserId, m_UserName };
            }
            // A fresh GUID per call keys this event's row and all of its trail rows.
            string auditId = Guid.NewGuid().ToString();
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, database.Item1, database.Item2))
            {
                // The event row and its trail rows go in one transaction; if any insert throws,
                // CommitSmartTransaction is not reached.
                db.BeginSmartTransaction();
                // event_time is the UTC time of writing, not a time taken from the caller; null
                // identity or item values become SQL NULL through Param.
                db.ExecuteNonQuery(InsertEvent,
                    Param("@audit_id", auditId),
                    Param("@context_name", Name),
                    Param("@event_time", DateTime.UtcNow),
                    Param("@category", category),
                    Param("@action", action),
                    Param("@product_id", who[0]),
                    Param("@enterprise_id", who[1]),
                    Param("@practice_id", who[2]),
                    Param("@user_id", who[3]),
                    Param("@user_name", who[4]),
                    Param("@person_id", personId?.ToString()),
                    Param("@person_name", personName),
                    Param("@item_id", itemId?.ToString()),
                    Param("@item_description", description));
                // A null trail writes no trail rows. Null entries are skipped without using up a
                // number, so a trail of [a, null, b] gets seq 1 and 2.
                int seq = 0;
                foreach (DataTrail entry in (trail ?? Enumerable.Empty<DataTrail>()).Where(t => t != null))
                {
                    db.ExecuteNonQuery(InsertTrail,
                        Param("@audit_id", auditId),
                        Param("@seq", ++seq),
                        Param("@location", entry.Location),
                        Param("@field", entry.Field),
                        Param("@old_value", entry.OldValue),
                        Param("@new_value", entry.NewValue),
                        Param("@description", entry.Description));
                }
                db.CommitSmartTransaction();
            }
        }

        /// <summary>
        /// Turns null into DBNull.Value, so a missing value is written as SQL NULL.
        /// </summary>
        private static SmartParam Param(string name, object value)
        {
            return new SmartParam(name, value ?? DBNull.Value);
        }
    }

    /// <summary>
    /// A group of audit events of one context; each member records the event named after it.
    /// </summary>
    public abstract class AuditEvents
    {
        private readonly AuditContext m_Context;
        private readonly string m_Category;

        /// <summary>
        /// The category is fixed for the group and fills the category column of every event it
        /// records.
        /// </summary>
        internal AuditEvents(AuditContext context, string category)
        {
            m_Context = context;
            m_Category = category;
        }

        /// <summary>
        /// Lets a group reach its context, as ApplicationAccessEvents does to change the identity.
        /// </summary>
        internal AuditContext Context => m_Context;

        /// <summary>Records the calling member's event about a person and an item.</summary>
        protected void Record(Guid? personId, string personName, object itemId, string description, IEnumerable<DataTrail> trail, [CallerMemberName] string action = null)
        {
            // The action comes from CallerMemberName. An event method that calls Record directly
            // records its own name, e.g. ChartAccessed gives action ChartAccessed.
            m_Context.Record(m_Category, action, personId, personName, itemId, description, trail);
        }

        /// <summary>A trail entry holding one value the event was given.</summary>
        protected static DataTrail Value(string field, object value)
        {
            // The value goes to NewValue through DataTrailHelper.Format, so a DateTime becomes
            // invariant yyyy-MM-dd HH:mm:ss text and null stays null.
            return new DataTrail { Field = field, NewValue = DataTrailHelper.Format(value) };
        }

        /// <summary>The values, then the trail the caller gave.</summary>
        protected static IEnumerable<DataTrail> With(DataTrail[] given, params DataTrail[] values)
        {
            // The event's own values come first, then the caller's entries. A null array counts as
            // none, so With(null, Value("a", 1)) yields just that one entry.
            return values.Concat(given ?? new DataTrail[0]);
        }
    }
}
