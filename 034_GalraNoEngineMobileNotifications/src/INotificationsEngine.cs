/*
 * Service contract exposing a single operation that maps a list of users to user notification
 * summaries.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Mobile.Notifications;
using GalraNo.iFX.Contract;

namespace GalraNo.Engine.Mobile.Notifications
{
	[ServiceContract(Namespace = "http://www.galrano.com")]
	public interface INotificationsEngine : IService
	{

		[OperationContract]
		IEnumerable<UserNotification> GetNotifications(IEnumerable<UserInfo> userList);
	}
}
