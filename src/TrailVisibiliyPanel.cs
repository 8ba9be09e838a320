/*
 * Toggles whether the local player's trail is shown; the flag lives in WorkshopManager rather than
 * in the settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrailVisibiliyPanel : MonoBehaviour, IInitializableUI
{
	[SerializeField]
	Button button;
	[SerializeField]
	Sprite switchOffSprite, switchOnSprite;
	
	public void OnInitializeUI()
    {
        UpdateTrailVisibility();
    }
	
	public void SwitchTrailVisibility()
    {
        ManagerBase<WorkshopManager>.Instance.localPlayerTrailEnabled = !ManagerBase<WorkshopManager>.Instance.localPlayerTrailEnabled;
        UpdateTrailVisibility();
    }
	
	void UpdateTrailVisibility()
    {
        if (ManagerBase<WorkshopManager>.Instance.localPlayerTrailEnabled)
            button.image.sprite = switchOnSprite;
        else
            button.image.sprite = switchOffSprite;

        // Every refresh, including the one on UI init, also publishes the flag as the local Photon
        // player's trail custom property, so other clients receive the current value.
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, PlayerCustomProperty.TRAIL_VISIBILITY, ManagerBase<WorkshopManager>.Instance.localPlayerTrailEnabled);
    }
}
