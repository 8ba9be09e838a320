/*
 * Mirrors the aim sensitivity setting in a slider: copied into it on UI init and written back
 * whenever the slider moves.
 */
using UnityEngine;
using UnityEngine.UI;

public class AimSensitivitySlider : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    Slider slider;
	
	public void OnInitializeUI()
    {
        slider.value = ManagerBase<SettingsManager>.Instance.Sensitivity;
	}
    
    public void OnSliderMove()
    {
        ManagerBase<SettingsManager>.Instance.Sensitivity = slider.value;
    }
}
