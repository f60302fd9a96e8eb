// Stand-in for the maker's push-notification library (Zensatra.Notification.NotificationManager):
// there is no notification service here, so registering is only logged.
using UnityEngine;

namespace Zensatra.Notification
{
    public class NotificationManager
    {
        static NotificationManager _instance;

        public static NotificationManager instance
        {
            get { return _instance ?? (_instance = new NotificationManager()); }
        }

        public void Regist()
        {
            Debug.Log("[NotificationManager] Regist");
        }

        public void UnRegist()
        {
            Debug.Log("[NotificationManager] UnRegist");
        }
    }
}
