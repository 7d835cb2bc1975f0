/*
 * Tests patient alerts two ways. The first test signs in through a hosted UserSecurityManager and
 * calls IAlertManager through a client proxy. The other two call AlertDataAccess directly over an
 * in-process session. All three work on the same person id.
 */
using System;
using System.Linq;
using GalraNo.Contract.Alerts;
using GalraNo.DataAccess.Alerts;
using GalraNo.Manager.Mobile.Alerts;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Alerts
{
    /// <summary>Patient alerts: the mobile AlertManager (127) over WCF, and the alert data access rules (128).</summary>
    [Collection("Database")]
    public class AlertTests
    {
        /// <summary>
        /// One random person id for the whole test run, shared by all three tests; every alert row
        /// they insert or read carries it.
        /// </summary>
        private static readonly Guid Person = Guid.NewGuid();

        /// <summary>
        /// Each call builds a new data access over a session of enterprise 00001, practice 0001 and
        /// user 7, the same user id the hosted test signs in as.
        /// </summary>
        private static AlertDataAccess Access()
        {
            return new AlertDataAccess { Session = new InProcSession { EnterpriseId = "00001", PracticeId = "0001", UserId = 7 } };
        }

        [Fact]
        public void AlertInsertedAndAcknowledged()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(AlertManager)))
            {
                // User 7 must exist before the sign-in below, which uses the same name, password
                // and practice.
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                Guid type = Guid.NewGuid();
                // The description 'Clinical' on this type row is what the read-back alert reports
                // as its AlertTypeDescription.
                db.Execute("INSERT INTO ehr_alerttypes_mstr (alerttype_id, alerttype_description, order_nbr) VALUES (@id, 'Clinical', 1)", "@id", type);
                var alerts = host.Client<IAlertManager>(host.SignIn("ann", "enc-pw", "00001", "0001"));

                alerts.InsertAlert(new Alert { AlertTypeId = type, UserDescription = "Latex allergy", ShouldAcknowledge = true }, Person);
                Alert alert = alerts.Alerts(Person).Single();
                Assert.Equal("Latex allergy", alert.Description);
                Assert.Equal("Clinical", alert.AlertTypeDescription);
                Assert.True(alert.ShouldAcknowledge);
                Assert.Null(alert.AcknowledgedBy);

                // Acknowledging records the signed-in user, so AcknowledgedBy then reads back as
                // user id 7 in string form.
                alerts.Acknowledge(alert.AlertId);
                Assert.Equal("7", alerts.Alerts(Person).Single().AcknowledgedBy);
            }
        }

        /// <summary>Removing only flags the alert; each change adds the next history row.</summary>
        [Fact]
        public void RemovedAlertIsHiddenAndItsHistoryNumbered()
        {
            using (var db = new TestDatabase())
            {
                Guid type = Guid.NewGuid();
                db.Execute("INSERT INTO ehr_alerttypes_mstr (alerttype_id, alerttype_description, order_nbr) VALUES (@id, 'Clinical', 1)", "@id", type);
                var alert = new Alert { AlertTypeId = type, UserDescription = "Fall risk" };
                Access().InsertAlert(alert, Person);
                // The deleted flag is set on the object before RemoveAlert, and the row is then
                // expected to remain with delete_ind 'Y' rather than be gone.
                alert.IsDeleted = 'Y';

                Access().RemoveAlert(alert, Person);
                Assert.Empty(Access().Alerts(Person));
                Assert.Equal("Y", db.Client().ExecuteSmartValue("SELECT delete_ind FROM patient_alerts_ehr").GetString());
                // The insert and the removal each add the next history row, so seq_num values 1
                // and 2 sum to 3.
                Assert.Equal(3, (int)db.Client().ExecuteScalar("SELECT SUM(seq_num) FROM patient_alerts_ehr_history"));
            }
        }

        /// <summary>Billing-side alerts come from ng_get_alert_msgs, in force today, with their type codes named.</summary>
        [Fact]
        public void EpmAlertsInForceTodayWithTheirTypesNamed()
        {
            using (var db = new TestDatabase())
            {
                // Start and end dates are 'yyyyMMdd' strings built from the local clock of the
                // test run.
                string today = DateTime.Now.ToString("yyyyMMdd"), yesterday = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
                const string Sql = "INSERT INTO epm_alerts (enterprise_id, practice_id, person_id, msg_type, alertmessage, view_ind, start_date, end_date, delete_ind) VALUES ('00001', '0001', @person, @type, @text, 'C', @start, @end, 'N')";
                // Three rows: type A started yesterday with no end date, QQ lasts only today, and
                // C ended yesterday, so only C is out of force.
                db.Execute(Sql, "@person", Person, "@type", "A", "@text", "Balance due", "@start", yesterday, "@end", "");
                db.Execute(Sql, "@person", Person, "@type", "QQ", "@text", "Other", "@start", today, "@end", today);
                db.Execute(Sql, "@person", Person, "@type", "C", "@text", "Expired", "@start", yesterday, "@end", yesterday);
                // Practice 0001 turns billing alerts off for the info bar, which
                // GetEPMAlertsPreference reports as false.
                db.Execute("INSERT INTO patient_info_bar_settings (practice_id, show_epm_alerts_ind) VALUES ('0001', 'N')");

                var shown = Access().GetEPMAlerts(Person).ToList();
                // Code A is named Account and the unmapped code QQ falls back to 'Unknown Type';
                // the expired C row is absent and the A row comes first.
                Assert.Equal(new[] { "Account", "Unknown Type" }, shown.Select(a => a.AlertMessageType));
                Assert.Equal("Balance due", shown[0].AlertMessage);
                Assert.False(Access().GetEPMAlertsPreference());
            }
        }
    }
}
