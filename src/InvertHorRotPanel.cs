/*
 * Toggle button for inverting horizontal rotation: a press flips the setting and swaps the sprite,
 * the sprite is also refreshed after each save load, and the load subscription is removed on
 * destroy.
 */
using Telranex;
using UnityEngine;
using UnityEngine.UI;

public class InvertHorRotPanel : MonoBehaviour, IInitializableUI
{
	[SerializeField]
	Sprite onSprite;
	[SerializeField]
    Sprite offSprite;
	[SerializeField]
	Button myButton;
	
	public void OnInitializeUI()
    {
        SaveManager.LoadEndEvent += UpdateButton;
        UpdateButton();
    }
	
	public void Switch()
    {
        ManagerBase<SettingsManager>.Instance.invertRotation = !ManagerBase<SettingsManager>.Instance.invertRotation;
        UpdateButton();
    }
	
	void UpdateButton ()
    {
		if (ManagerBase<SettingsManager>.Instance.invertRotation)
            myButton.image.sprite = onSprite;
        else
            myButton.image.sprite = offSprite;
	}

    void OnDestroy()
    {
        SaveManager.LoadEndEvent -= UpdateButton;
    }
}
