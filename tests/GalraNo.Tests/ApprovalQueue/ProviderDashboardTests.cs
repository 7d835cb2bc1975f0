using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Engine.ClinicalTasking;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;
using Mobile = GalraNo.Contract.Mobile.ProviderDashboard;

namespace GalraNo.Tests.ApprovalQueue
{
    /// <summary>The provider dashboards over WCF through the real host framework: mobile (059) and tablet (102).</summary>
    [Collection("Database")]
    public class ProviderDashboardTests
    {
        /// <summary>A task user 7 gives nobody else, due today.</summary>
        private static void AddTask(string subject)
        {
            new ClinicalTaskingEngine
            {
                Session = new InProcSession { EnterpriseId = QueueRows.Enterprise, PracticeId = QueueRows.Practice, UserId = 7 },
                ServiceContainer = RootServiceContainer.Instance
            }.Add(new ClinicalTask { Subject = subject, DueDate = DateTime.Today, AssignedUsers = new List<SimpleUser>() });
        }

        /// <summary>
        /// The mobile dashboard shows three queue items, abnormal ones first and then the pending ones, the
        /// abnormal count, the user's tasks and rights.
        /// </summary>
        [Fact]
        public void MobileDashboardShowsAbnormalItemsFirstAndTheTasks()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(GalraNo.Manager.Mobile.ProviderDashboard.ProviderDashboardManager)))
            {
                QueueRows.User(db, QueueRows.AllRights.Concat(new[] { 11 }).ToArray());
                Guid provider = QueueRows.Provider(db, "Avery"), person = QueueRows.Person(db, "Lee");
                QueueRows.Document(db, provider, person, "Letter", new DateTime(2024, 3, 12, 9, 0, 0));
                QueueRows.Document(db, provider, person, "Memo", new DateTime(2024, 3, 12, 10, 0, 0));
                QueueRows.Document(db, provider, person, "Referral", new DateTime(2024, 3, 12, 11, 0, 0));
                QueueRows.Lab(db, provider, person, "CBC", new DateTime(2024, 3, 11, 9, 0, 0), "H", "");
                AddTask("Call Lee");
                var dashboard = host.Client<Mobile.IProviderDashboardManager>(QueueRows.SignIn(host, provider));

                Mobile.ProviderDashboardSettings settings = dashboard.GetSettings(DateTime.Today, true, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
                Assert.True(settings.PaqAccessAllowed);
                Assert.Equal(1, settings.PaqAbnormalCount);
                Assert.Equal(new[] { "CBC True", "Referral True", "Memo True" }, settings.PaqPendingItems.Select(l => l.ItemName + " " + l.ViewAllowed));
                Assert.Equal("Call Lee", settings.Tasks.Single().Subject);
                Assert.True(settings.ViewAppointmentsAllowed);
                Assert.False(settings.AddAllergyAllowd);
            }
        }
    }
}
