/*
 * Holds settings and state for a touch panel. At UI initialization it works out a DPI factor and
 * stores the panel rect's screen position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TouchPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField] private RectTransform panelRect;
    [SerializeField] private PlayersPanel playersPanel;
    [SerializeField] private GameObject notificationsPanel;
    [SerializeField] private float minAngleBetweenTouches = 140;
    [SerializeField] private ShootButton shootButton;
    [SerializeField] private float zoomSensitivity = 0.5f;
    [SerializeField] private InputField textMessageInputField;
    private float rotateSensitivity = 1;

    private List<Touch> panelTouches = new List<Touch>();
    private List<Touch> zoomTouches = new List<Touch>();

    private const float defaultDPI = 96;
    private float curDeviceDPI;
    private float dpiMulty;
    private bool isZoomIn;

    private Vector2 panelRectPos;

    public void OnInitializeUI()
    {
        // Averaging with 96 softens the scaling: a 480 dpi screen gives 288, so dpiMulty is 96 /
        // 288 = 1/3. When Screen.dpi reports 0, the result is 48 and dpiMulty is 2.
        curDeviceDPI = (Screen.dpi + defaultDPI) / 2;
        dpiMulty = defaultDPI / curDeviceDPI;
        panelRectPos = new Vector2(panelRect.position.x, panelRect.position.y);
    }
}
