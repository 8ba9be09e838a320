/*
 * On/off button for the FPS display setting; each press flips the flag, then swaps the button
 * sprite and shows or hides the FPS panel to match.
 */
using UnityEngine;
using UnityEngine.UI;
using Telranex;

public class DisplayFPSPanel : MonoBehaviour, IInitializableUI
{
	[SerializeField]
	Sprite onSprite;
	[SerializeField]
    Sprite offSprite;
	[SerializeField]
	Button myButton;
	[SerializeField]
	GameObject fpsPanel;
	
	public void OnInitializeUI()
    {
		UpdateGraphic();
	}
	
	public void SwitchDisplayFPS()
    {
        ManagerBase<SettingsManager>.Instance.displayFPS = !ManagerBase<SettingsManager>.Instance.displayFPS;
        UpdateGraphic();
    }
	
	void UpdateGraphic ()
    {
        if (ManagerBase<SettingsManager>.Instance.displayFPS)
            myButton.image.sprite = onSprite;
        else
            myButton.image.sprite = offSprite;

        // Panel visibility follows the flag directly, so it is also set correctly on UI init.
        fpsPanel.SetActive(ManagerBase<SettingsManager>.Instance.displayFPS);
    }
}
