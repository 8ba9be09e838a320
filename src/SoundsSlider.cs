/*
 * Binds a slider to the sound effects volume: moves store the value directly, and UI init plus
 * every save load copy the stored volume back into the slider.
 */
using UnityEngine;
using UnityEngine.UI;
using Telranex;

public class SoundsSlider : MonoBehaviour, IInitializableUI
{
	[SerializeField]
	Slider slider;

    public void OnInitializeUI()
    {
        SaveManager.LoadEndEvent += UpdateSlider;
        UpdateSlider();
    }

    private void OnDestroy()
    {
        SaveManager.LoadEndEvent -= UpdateSlider;
    }

    public void SetSoundsSlider()
    {
        ManagerBase<SettingsManager>.Instance.curSoundsVolume = slider.value;
    }
	
	void UpdateSlider ()
    {
        slider.value = ManagerBase<SettingsManager>.Instance.curSoundsVolume;
	}
}
