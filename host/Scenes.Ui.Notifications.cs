using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void BuildNotifications(Transform ui, CoroutineHelper coroutines)
        {
            NotificationsPanelController notifications = Kit.Add<NotificationsPanelController>(ui);
            Kit.Set(notifications, "coroutineHelper", coroutines);
            NotificationPrefabs(notifications);
            NotificationPrefabs(Kit.Add<NotifiactionPanelsController>(ui));

        }

        static void NotificationPrefabs(Component controller)
        {
            foreach (string field in new[] { "achievementNotificationPrefab", "betNotificationPrefab", "timeNotificationPrefab", "placeWithBetNotificationPrefab", "placeNotificationPrefab" })
            {
                if (controller.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
                {
                    Kit.Set(controller, field, Prefabs.DoubleNotification);
                }
            }
            Kit.Set(controller, "hitsNotificationPrefab", Prefabs.SimpleNotification);
            Kit.Set(controller, "startsNotificationPrefab", Prefabs.StarsNotification);
        }

    }
}
