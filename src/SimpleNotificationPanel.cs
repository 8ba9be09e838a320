using UnityEngine;
using UnityEngine.UI;

// For panel with simple content - only text.
public class SimpleNotificationPanel : MonoBehaviour
{
    public Text notificationText;
    public I2.Loc.Localize notificationLoc;
    public I2.Loc.LocalizationParamsManager notificationLocParams;
    public bool isHitNotification;
}
