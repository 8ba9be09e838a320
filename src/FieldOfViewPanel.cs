/*
 * Binds a slider and a localized label to the field-of-view setting: moving the slider stores the
 * value, fires the field-of-view change event and refreshes the label, and after each save load
 * the slider is reset from the setting and the same event fires.
 */
using UnityEngine;
using UnityEngine.UI;
using Telranex;
using I2.Loc;

public class FieldOfViewPanel : MonoBehaviour, IInitializableUI
{
	[SerializeField]
	Slider slider;
    [SerializeField]
    Localize sliderTextLoc;
	
	public void OnInitializeUI()
    {
        SaveManager.LoadEndEvent += UpdateSlider;

        // Range is set before the value because a Slider clamps its value to the current min and
        // max.
        slider.minValue = ManagerBase<SettingsManager>.Instance.minFieldOfView;
        slider.maxValue = ManagerBase<SettingsManager>.Instance.maxFieldOfView;
        slider.value = ManagerBase<SettingsManager>.Instance.curFieldOfView;
        sliderTextLoc.OnLocalize(true);
	}

	void OnDestroy()
    {
        SaveManager.LoadEndEvent -= UpdateSlider;
	}
	
	public void SetSlider()
    {
        ManagerBase<SettingsManager>.Instance.curFieldOfView = slider.value;
        Telranex.Input.FireChangeFieldOfViewEvent();
        sliderTextLoc.OnLocalize(true);
    }
	
	void UpdateSlider ()
    {
        slider.value = ManagerBase<SettingsManager>.Instance.curFieldOfView;
        Telranex.Input.FireChangeFieldOfViewEvent();
        sliderTextLoc.OnLocalize(true);
	}
}
