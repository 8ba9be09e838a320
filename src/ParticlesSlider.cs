/*
 * Drives the particle percentage through its own Slider, ranged by the settings' min and max;
 * changes go out through the particles slider input event rather than being written here, and save
 * loads reset the slider from the stored percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using Telranex;
using I2.Loc;

[RequireComponent(typeof(Slider))]
public class ParticlesSlider : MonoBehaviour, IInitializableUI 
{
    Slider mySlider;
    [SerializeField]
    Localize sliderTextLoc;

    public void OnInitializeUI()
    {
        SaveManager.LoadEndEvent += UpdateSlider;

        mySlider = GetComponent<Slider>();
        mySlider.minValue = ManagerBase<SettingsManager>.Instance.minParticlesPerc;
        mySlider.maxValue = ManagerBase<SettingsManager>.Instance.maxParticlesPerc;

        UpdateSlider();
        // The listener is added after the initial value is set, so syncing from settings does not
        // fire the particles event.
        mySlider.onValueChanged.AddListener(OnSliderChanged);
    }

    void OnDestroy()
    {
        SaveManager.LoadEndEvent -= UpdateSlider;
    }

    void OnSliderChanged(float sliderVal)
    {
        Telranex.Input.FirePressParticlesSliderEvent(mySlider.value);
        sliderTextLoc.OnLocalize(true);
    }

    void UpdateSlider()
    {
        mySlider.value = ManagerBase<SettingsManager>.Instance.curParticlesPercent;
        sliderTextLoc.OnLocalize(true);
    }
}
