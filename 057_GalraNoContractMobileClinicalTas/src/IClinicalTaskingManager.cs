using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.ClinicalTasking
{
	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface IClinicalTaskingManager : IService
	{
		[OperationContract]
		ClinicalTaskingSettings GetSettings();
        [OperationContract]
        IEnumerable<ToDoTask> GetAllTasks(DateTime startDate, DateTime endDate, bool showCompleted);
        [OperationContract]
        IEnumerable<ToDoTask> GetTasksByTab(DateTime startDate, DateTime endDate, bool showCompleted, Guid selectedTab);
        /// <summary>
        /// Unlike the other list queries, this one takes neither a showCompleted flag nor a tab id.
        /// </summary>
        [OperationContract]
        IEnumerable<ToDoTask> GetLimitedTasksByTab(DateTime startDate, DateTime endDate, int limitTasks);
        /// <summary>
        /// Unlike Update, this returns a ClinicalTask, so the caller gets back the service's
        /// version of the added task.
        /// </summary>
        [OperationContract]
        ClinicalTask Add(ClinicalTask task);
        [OperationContract]
        void Update(ClinicalTask task);
        [OperationContract]
        void Accept(Guid taskId);
        [OperationContract]
        void Reject(Guid taskId);
        [OperationContract]
        void Complete(Guid taskId);
        [OperationContract]
        ClinicalTask GetDetails(Guid taskId);
        [OperationContract]
        IEnumerable<SimpleUser> SearchUsers(string search);
        [OperationContract]
        void ReAssignTaskDetail(ClinicalTask taskDetail);
    }
}
