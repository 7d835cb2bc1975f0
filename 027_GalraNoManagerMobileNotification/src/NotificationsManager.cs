/*
 * Serves notification requests for a list of users by handing the list to a notifications engine
 * obtained for the call and releasing that engine afterward.
 */
namespace GalraNo.Manager.Mobile.Notifications
{
    [global::RenvoVo.Server.IntranetServiceBehavior]
    public class NotificationsManager : global::RenvoVo.Server.ServiceBase, global::GalraNo.Contract.Mobile.Notifications.INotificationsManager
    {
        public global::System.Collections.Generic.IEnumerable<global::GalraNo.Contract.Mobile.Notifications.UserNotification> GetNotifications(global::System.Collections.Generic.IEnumerable<global::GalraNo.Contract.Mobile.Notifications.UserInfo> userList)
        {
            // The engine is obtained once per request from the base service and is held only for
            // this call.
            global::GalraNo.Engine.Mobile.Notifications.INotificationsEngine notificationsEngine = base.CreateService<global::GalraNo.Engine.Mobile.Notifications.INotificationsEngine>();
            // The finally block disposes the engine through its service interface whether the
            // engine call returns or throws.
            try
            {
                return notificationsEngine.GetNotifications(userList);
            }
            finally
            {
                ((global::GalraNo.iFX.Contract.IService)notificationsEngine).Dispose();
            }
        }
    }
}
