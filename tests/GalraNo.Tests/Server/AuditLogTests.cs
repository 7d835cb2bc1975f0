/*
 * Writes audit events through AuditLog's per-session context and reads them back with SQL from
 * audit_event joined to audit_event_trail. Settings are loaded for a fresh session against the
 * test database before any event is written, and the context is removed before the reads.
 */
using System;
using GalraNo.Audit.Client;
using GalraNo.Data;
using GalraNo.Tests.Data;
using Xunit;

namespace GalraNo.Tests.Server
{
    [Collection("Database")]
    public class AuditLogTests
    {
        [Fact]
        public void ContextEventIsWrittenWithItsTrail()
        {
            using (var db = new TestDatabase())
            using (DatabaseClient client = db.Client())
            {
                string session = Guid.NewGuid().ToString();
                Guid personId = Guid.NewGuid();
                AuditLog.LoadAuditSettings(session, TestDatabase.Driver, db.ConnectionString);
                // Status Ok shows the settings loaded, so the events below have a context to go
                // to.
                Assert.Equal(AuditStatus.Ok, AuditLog.Status);

                AuditLog.Context[session].ApplicationAccess.SuccessfulLogOn("Mobile", "00001", "0001", 42, 1, "Doe, John");
                AuditLog.Context[session].Person.PHIFieldAccessed(personId, "Roe, Jane", "City", "Malvern", "Exton");
                // Reads happen only after RemoveContext, so the rows must be in the tables by
                // then.
                AuditLog.RemoveContext(session);

                // Each read filters on this session and the PHIFieldAccessed action, which leaves
                // out the logon event. It takes a select list and returns the first value as a
                // string.
                Func<string, string> read = sql => client.ExecuteSmartValue(
                    sql + " FROM audit_event e LEFT JOIN audit_event_trail t ON t.audit_id = e.audit_id WHERE e.context_name = @session AND e.action = 'PHIFieldAccessed'",
                    new SmartParam("@session", session)).GetString();
                Assert.Equal("Person", read("SELECT e.category"));
                Assert.Equal(personId.ToString(), read("SELECT e.person_id"));
                // User 42 was set by the logon event and still appears on the later PHI event.
                Assert.Equal("42", read("SELECT e.user_id"));
                Assert.Equal("City", read("SELECT t.field"));
                Assert.Equal("Malvern", read("SELECT t.old_value"));
                Assert.Equal("Exton", read("SELECT t.new_value"));
            }
        }
    }
}
