/*
 * Adds the notification controller to the UI root, hands it the coroutine helper, and fills its
 * prefab and colour fields by name.
 */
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
        }

        static void NotificationPrefabs(Component controller)
        {
            foreach (string field in new[] { "achievementNotificationPrefab", "betNotificationPrefab", "timeNotificationPrefab", "placeWithBetNotificationPrefab", "placeNotificationPrefab" })
            {
                // Each of these five fields is set only when the controller's type declares it as
                // a non-public instance field; absent ones are skipped.
                if (controller.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
                {
                    // Names starting with "time" or "placeNotification" get the simple prefab and
                    // the rest get the double one. placeWithBetNotificationPrefab starts with
                    // "placeWith", so it gets the double prefab.
                    Kit.Set(controller, field, field.StartsWith("time") || field.StartsWith("placeNotification") ? Prefabs.SimpleNotification : Prefabs.DoubleNotification);
                }
            }
            Kit.Set(controller, "hitsNotificationPrefab", Prefabs.HitsNotification);
            Kit.Set(controller, "startsNotificationPrefab", Prefabs.StarsNotification);
            Kit.Set(controller, "greenTextColor", new Color(0.2f, 0.8f, 0.2f));
            Kit.Set(controller, "redTextColor", new Color(0.9f, 0.2f, 0.2f));
        }

    }
}
