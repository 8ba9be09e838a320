/*
 * Binds a slider to the music volume: moving it stores the volume and fires the music slider
 * event, while UI init and each save load copy the stored volume back into the slider.
 */
using UnityEngine;
using UnityEngine.UI;
using Telranex;

public class MusicSlider : MonoBehaviour, IInitializableUI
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

    public void SetMusicSlider()
    {
        ManagerBase<SettingsManager>.Instance.curMusicVolume = slider.value;
        Telranex.Input.FireSetMusicSliderEvent();
    }
	
	void UpdateSlider ()
    {
        slider.value = ManagerBase<SettingsManager>.Instance.curMusicVolume;
	}
}
