/*
 * Drives one task through the mobile tasking service over WCF. Two users sign in through a
 * TestHost that hosts the user security and tasking managers. Ann adds a task assigned to bob, and
 * bob accepts and then completes it. Each step is checked through bob's all-tasks tab and his
 * limited list, and at the end through ann's list of all tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.ClinicalTasking;
using GalraNo.Manager.Mobile.ClinicalTasking;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;
using IClinicalTaskingManager = GalraNo.Contract.Mobile.ClinicalTasking.IClinicalTaskingManager;

namespace GalraNo.Tests.Tasks
{
    /// <summary>The mobile clinical tasks (ClinicalTaskingManager, 038) over WCF through the real host framework.</summary>
    [Collection("Database")]
    public class ClinicalTaskingTests
    {
        [Fact]
        public void TaskAddedByOneUserShowsInTheAssigneesTabAndMovesOnAcceptAndComplete()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalTaskingManager)))
            {
                TestHost.AddUser(db, 7, "ann", "enc-pw", "0001");
                TestHost.AddUser(db, 8, "bob", "enc-pw", "0001");
                var ann = host.Client<IClinicalTaskingManager>(host.SignIn("ann", "enc-pw", "00001", "0001"));
                var bob = host.Client<IClinicalTaskingManager>(host.SignIn("bob", "enc-pw", "00001", "0001"));
                // The task is due tomorrow, and the query window runs from yesterday to three days
                // ahead, so it covers the due date.
                DateTime due = DateTime.Today.AddDays(1), from = due.AddDays(-2), to = due.AddDays(2);

                ClinicalTask added = ann.Add(new ClinicalTask
                {
                    Subject = "Call back", DueDate = due, Priority = TaskPriority.High,
                    AssignedUsers = new List<SimpleUser> { new SimpleUser { UserId = 8 } }, AssignedGroups = new List<TaskWorkgroup>()
                });
                // Bob's all-tasks tab id comes from his settings. inBobsTab queries that tab again
                // on each call, so every assertion sees the task's current state.
                Guid allTab = bob.GetSettings().AllTasksTabId;
                Func<ToDoTask> inBobsTab = () => bob.GetTasksByTab(from, to, true, allTab).SingleOrDefault(t => t.UniqueId == added.UniqueId);

                Assert.Equal(TaskStatus.Assigned, inBobsTab().Status);
                // While the task is only assigned, UserId is the creator, ann (7). After the
                // accept, OwnerId is bob (8).
                Assert.Equal(7, inBobsTab().UserId);
                Assert.True(bob.GetDetails(added.UniqueId).CanAccept);

                bob.Accept(added.UniqueId);
                Assert.Equal(TaskStatus.Accepted, inBobsTab().Status);
                Assert.Equal(8, inBobsTab().OwnerId);
                // The limited list holds the accepted task but is empty once it is completed. The
                // completed task still shows in bob's tab and in ann's list.
                Assert.Single(bob.GetLimitedTasksByTab(from, to, 5));

                bob.Complete(added.UniqueId);
                Assert.Equal(TaskStatus.Completed, inBobsTab().Status);
                Assert.Empty(bob.GetLimitedTasksByTab(from, to, 5));
                Assert.Equal(TaskStatus.Completed, ann.GetAllTasks(from, to, true).Single().Status);
            }
        }
    }
}
