/*
 * Calls the tasking engine and data access in process as different users, and checks how stored
 * task codes convert to the contract enums. AddTask adds user 7 and the assignees, then has 7
 * create the task. Tasks reads a user's list straight through data access, so each check sees what
 * the preceding rule left in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.DataAccess.ClinicalTasking;
using GalraNo.Engine.ClinicalTasking;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server;
using RenvoVo.Server.SessionManagement;
using Xunit;

namespace GalraNo.Tests.Tasks
{
    /// <summary>The stored task codes and the engine's accept, reject and reassign rules, on the stand-in database.</summary>
    [Collection("Database")]
    public class TaskRulesTests
    {
        /// <summary>
        /// A new engine or data access is built on every call, bound to the given user of practice
        /// 0001. Nothing carries over between calls except the database.
        /// </summary>
        private static T As<T>(int userId) where T : InProcServiceBase, new()
        {
            return new T
            {
                Session = new InProcSession { EnterpriseId = "00001", PracticeId = "0001", UserId = userId },
                ServiceContainer = RootServiceContainer.Instance
            };
        }

        /// <summary>
        /// User 7 is always added and always creates the task. The Guid returned is the new task's
        /// UniqueId.
        /// </summary>
        private static Guid AddTask(TestDatabase db, params int[] assignees)
        {
            foreach (int id in new[] { 7 }.Concat(assignees))
            {
                TestHost.AddUser(db, id, "user" + id, "enc-pw", "0001");
            }
            return As<ClinicalTaskingEngine>(7).Add(new ClinicalTask
            {
                Subject = "Refill", DueDate = DateTime.Today,
                AssignedUsers = assignees.Select(id => new SimpleUser { UserId = id }).ToList()
            }).UniqueId;
        }

        private static IEnumerable<ToDoTask> Tasks(int userId)
        {
            // Every user's list is read with the same fixed arguments, so differences between
            // users come only from the task's state.
            return As<ClinicalTaskingDataAccess>(userId).GetTasks(null, null, true, false, true, null, 0);
        }

        [Fact]
        public void StoredCodesReadBackAsTheContractValues()
        {
            // Reject is stored as D or X depending on the flag. D reads back as Rejected only when
            // the flag is set; without it the result is None.
            Assert.Equal('D', TaskEnumConverter.ToChar(TaskResponse.Reject, true));
            Assert.Equal('X', TaskEnumConverter.ToChar(TaskResponse.Reject, false));
            Assert.Equal(TaskResponse.Rejected, TaskEnumConverter.ToResponse('D', true));
            Assert.Equal(TaskResponse.None, TaskEnumConverter.ToResponse('D', false));
            // ICSImage round-trips to InClinicImage, so the two share a stored code. Message is
            // stored as a space, and Critical priority as 1.
            Assert.Equal(PatientItemType.InClinicImage, TaskEnumConverter.ToItemType(TaskEnumConverter.ToChar(PatientItemType.ICSImage)));
            Assert.Equal(' ', TaskEnumConverter.ToChar(PatientItemType.Message));
            Assert.Equal(1, TaskEnumConverter.ToInt(TaskPriority.Critical));
            // Status depends on the two flags as well as the stored assign code: AssignAccepted
            // with both flags set reads as Rejected, and AssignGroup with neither reads as
            // Assigned.
            Assert.Equal(TaskStatus.Rejected, TaskEnumConverter.ToStatus(TaskEnumConverter.AssignAccepted, true, true));
            Assert.Equal(TaskStatus.Assigned, TaskEnumConverter.ToStatus(TaskEnumConverter.AssignGroup, false, false));
        }

        /// <summary>The task is rejected only when its last assignee rejects it; the creator then reassigns it.</summary>
        [Fact]
        public void RejectedByTheLastAssigneeAndReassigned()
        {
            using (var db = new TestDatabase())
            {
                Guid task = AddTask(db, 8, 9);

                // After 8 rejects, 9 still holds the task, so the creator sees it as Assigned and
                // it drops out of 8's list.
                As<ClinicalTaskingEngine>(8).Reject(task, 8);
                Assert.Equal(TaskStatus.Assigned, Tasks(7).Single().Status);
                Assert.Empty(Tasks(8));
                // The last assignee's rejection makes the task Rejected for the creator, whose
                // details then allow a reassign.
                As<ClinicalTaskingEngine>(9).Reject(task, 9);
                Assert.Equal(TaskStatus.Rejected, Tasks(7).Single().Status);
                Assert.True(As<ClinicalTaskingEngine>(7).GetDetails(As<ClinicalTaskingDataAccess>(7).Get(task)).CanReassign);

                TestHost.AddUser(db, 10, "user10", "enc-pw", "0001");
                // Reassigning to user 10 shows the task as Assigned for 10, removes it from 9's
                // list and clears IsRejected in the creator's view.
                As<ClinicalTaskingEngine>(7).ReAssignTaskDetail(new ClinicalTask { UniqueId = task, AssignedUsers = new List<SimpleUser> { new SimpleUser { UserId = 10 } } });
                Assert.Equal(TaskStatus.Assigned, Tasks(10).Single().Status);
                Assert.Empty(Tasks(9));
                Assert.False(Tasks(7).Single().IsRejected);
            }
        }

        [Fact]
        public void AcceptedTaskCannotBeAcceptedByAnotherAssignee()
        {
            using (var db = new TestDatabase())
            {
                Guid task = AddTask(db, 8, 9);

                // Once 8 accepts, 9's accept throws ApplicationException. The task disappears from
                // 9's list, and 8 stays its owner.
                As<ClinicalTaskingEngine>(8).Accept(task, 8);
                Assert.Throws<ApplicationException>(() => As<ClinicalTaskingEngine>(9).Accept(task, 9));
                Assert.Empty(Tasks(9));
                Assert.Equal(8, Tasks(8).Single().OwnerId);
            }
        }
    }
}
