/*
 * Toggle for keeping the timer always visible: a press flips the setting, swaps the button sprite
 * and raises the static SwitchAlwaysVisibleEvent; save loads refresh only the sprite, without
 * raising the event.
 */
using UnityEngine;
using UnityEngine.UI;
using Telranex;
using System;

public class TimerVisiblePanel : MonoBehaviour, IInitializableUI
{
    public static event Action SwitchAlwaysVisibleEvent;
    [SerializeField]
    Sprite onSprite;
    [SerializeField]
    Sprite offSprite;
    [SerializeField]
    Button myButton;
	
	public void OnInitializeUI()
    {
        UpdateButton();
        SaveManager.LoadEndEvent += UpdateButton;
    }
	
	public void SwitchTimerVisible()
    {
        ManagerBase<SettingsManager>.Instance.isTimerAlwaysVisible = !ManagerBase<SettingsManager>.Instance.isTimerAlwaysVisible;
        UpdateButton();

        // The null check covers the case where nothing has subscribed yet.
        if (SwitchAlwaysVisibleEvent != null)
            SwitchAlwaysVisibleEvent();
    }
	
	void UpdateButton ()
    {
		if (ManagerBase<SettingsManager>.Instance.isTimerAlwaysVisible)
            myButton.image.sprite = onSprite;
        else
            myButton.image.sprite = offSprite;
	}

    void OnDestroy()
    {
        SaveManager.LoadEndEvent -= UpdateButton;
    }
}
