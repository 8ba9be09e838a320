/*
 * Shows a signal-strength icon for a Photon player, chosen from the "PING" value in that player's
 * custom properties. The value is rechecked on a cooldown rather than every frame. The panel
 * starts hidden and is shown on a multiplayer switch only when not offline. The player defaults to
 * the local player at initialization, and other code can reassign this public field.
 */
using I2.Loc;
using UnityEngine;

public class PingWifiPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    private Localize pingLoc;

    [SerializeField]
    private GameObject wifiZeroIcon;

    [SerializeField]
    private GameObject wifiLowIcon;

    [SerializeField]
    private GameObject wifiMedIcon;

    [SerializeField]
    private GameObject wifiHighIcon;

    [SerializeField]
    private float wifiX1;

    [SerializeField]
    private float wifiX2 = 90f;

    [SerializeField]
    private float wifiX3 = 120f;

    /// <summary>
    /// Через каждые X секунд проверять Пинг
    /// </summary>
    [SerializeField]
    [Tooltip("Через каждые X секунд проверять Пинг")]
    private float timeToCheckPing = 0.5f;

    /// <summary>
    /// Seconds accumulated since the last check, compared against timeToCheckPing.
    /// </summary>
    private float pingCooldown;
    
    public PhotonPlayer player;

    public void OnInitializeUI()
    {
        NetworkManager.SwitchMultiplayerEvent += UpdatePanelState;

        player = PhotonNetwork.player;
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        NetworkManager.SwitchMultiplayerEvent -= UpdatePanelState;
    }

    private void UpdatePanelState()
    {
        gameObject.SetActive(!PhotonNetwork.offlineMode);
    }

    private void Update()
    {
        if (player == null)
        {
            return;
        }

        // Nothing changes until the player has published a ping value.
        if (!player.CustomProperties.ContainsKey("PING"))
        {
            return;
        }
        
        // With the default interval of 0.5, a check runs once the summed deltaTime reaches 0.5,
        // and then the counter restarts at zero. The checking frame does not add its own
        // deltaTime.
        if (pingCooldown >= timeToCheckPing)
        {
            pingCooldown = 0f;

            var ping = (int)player.CustomProperties["PING"];

            // An inactive player shows the zero icon whatever the ping.
            if (player.IsInactive)
            {
                wifiZeroIcon.SetActive(true);
                wifiLowIcon.SetActive(false);
                wifiMedIcon.SetActive(false);
                wifiHighIcon.SetActive(false);
            }
            else if (ping > wifiX1 && ping < wifiX2)
            {
                wifiZeroIcon.SetActive(false);
                wifiLowIcon.SetActive(false);
                wifiMedIcon.SetActive(false);
                wifiHighIcon.SetActive(true);
            }
            else if (ping >= wifiX2 && ping < wifiX3)
            {
                wifiZeroIcon.SetActive(false);
                wifiLowIcon.SetActive(false);
                wifiMedIcon.SetActive(true);
                wifiHighIcon.SetActive(false);
            }
            else
            {
                wifiZeroIcon.SetActive(false);
                wifiLowIcon.SetActive(true);
                wifiMedIcon.SetActive(false);
                wifiHighIcon.SetActive(false);
            }

            if (pingLoc != null)
            {
                // Re-runs localization of the ping label each time the icons are updated.
                pingLoc.OnLocalize(true);
            }
        }
        else
        {
            pingCooldown += Time.deltaTime;
        }
    }
}
