/*
 * Defines the WCF service contract that mobile clients call to fetch notification summaries for a
 * batch of users.
 */
using System.Collections.Generic;
using GalraNo.iFX.Contract;
using System.ServiceModel;

namespace GalraNo.Contract.Mobile.Notifications
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface INotificationsManager : IService
    {
        [OperationContract]
        IEnumerable<UserNotification> GetNotifications(IEnumerable<UserInfo> userList);
    }
}
