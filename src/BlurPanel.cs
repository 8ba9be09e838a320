/*
 * Toggle button for the blur effect setting: each press flips the flag in SettingsManager,
 * announces the new value through the input blur event, then swaps the button sprite.
 */
using Telranex;
using UnityEngine;
using UnityEngine.UI;

public class BlurPanel : MonoBehaviour, IInitializableUI
{
	[SerializeField]
    Sprite onSprite;
    [SerializeField]
    Sprite offSprite;
    [SerializeField]
    Button myButton;
	
	public void OnInitializeUI()
    {
        UpdateGraphic();
    }
	
    public void SwitchBlurEffect()
    {
        ManagerBase<SettingsManager>.Instance.blurEffect = !ManagerBase<SettingsManager>.Instance.blurEffect;
        Telranex.Input.FireChangeBlurEffectEvent(ManagerBase<SettingsManager>.Instance.blurEffect);
        UpdateGraphic();
    }

    /// <summary>
    /// Picks the on or off sprite from the current flag, so on UI init the button shows whatever
    /// value is already stored.
    /// </summary>
    void UpdateGraphic ()
    {
		if (ManagerBase<SettingsManager>.Instance.blurEffect)
            myButton.image.sprite = onSprite;
        else
            myButton.image.sprite = offSprite;
	}
}
