/*
 * Shows and edits the sensPow setting with a slider and a text readout filled in Start; SetSensPow
 * ignores its argument and reads the slider instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class SensPowSlider : MonoBehaviour
{
	[SerializeField]
	Slider slider;
	[SerializeField]
	Text textUI;
	
	void Start()
    {
        slider.value = ManagerBase<SettingsManager>.Instance.sensPow;
        textUI.text = slider.value.ToString();
    }
	
	public void SetSensPow(float uselessValue)
    {
        ManagerBase<SettingsManager>.Instance.sensPow = slider.value;
        textUI.text = slider.value.ToString();
    }
}
