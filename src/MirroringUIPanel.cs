/*
 * Switches the interface between right- and left-hand layouts: a press flips
 * SettingsManager.handUse, updates the button sprite and raises the static mirroringUIEvent for
 * listeners; save loads only refresh the sprite and do not raise the event.
 */
using UnityEngine;
using UnityEngine.UI;

public class MirroringUIPanel : MonoBehaviour, IInitializableUI
{
    public delegate void MirroringUIHandler();
    public static event MirroringUIHandler mirroringUIEvent;
    [SerializeField]
    Sprite onSprite;
    [SerializeField]
    Sprite offSprite;
    [SerializeField]
    Button currentButton;
	
	public void OnInitializeUI()
    {
        UpdateButton();
        SaveManager.LoadEndEvent += UpdateButton;
    }
	
	public void SwitchMirroringUI()
    {
        // Only RightHand switches to LeftHand; any other value, LeftHand included, becomes
        // RightHand.
        if (ManagerBase<SettingsManager>.Instance.handUse == InterfaceMirroringController.HandUse.RightHand)
        {
            ManagerBase<SettingsManager>.Instance.handUse = InterfaceMirroringController.HandUse.LeftHand;
        }
        else
        {
            ManagerBase<SettingsManager>.Instance.handUse = InterfaceMirroringController.HandUse.RightHand;
        }
        UpdateButton();

        if (mirroringUIEvent != null)
            mirroringUIEvent();
    }
	
	void UpdateButton ()
    {
        // The right-hand layout shows the off sprite; every other value shows the on sprite.
        if (ManagerBase<SettingsManager>.Instance.handUse == InterfaceMirroringController.HandUse.RightHand)
            currentButton.image.sprite = offSprite;
        else
            currentButton.image.sprite = onSprite;
	}

    void OnDestroy()
    {
        SaveManager.LoadEndEvent -= UpdateButton;
    }
}
