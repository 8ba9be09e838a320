/*
 * Lets a slider set the game's time scale and shows the value rounded to one decimal place. Start
 * seeds the slider from the current time scale, and ChangeTimeScale passes each new slider value
 * to TimeScaleSetting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class TimeScaleSlider : MonoBehaviour
{
    private Slider slider;
    [SerializeField] private Text sliderValueText;

    private void Start()
    {
        slider = GetComponent<Slider>();
        slider.value = Time.timeScale;
        sliderValueText.text = Math.Round(slider.value, 1).ToString();
    }

    public void ChangeTimeScale()
    {
        sliderValueText.text = Math.Round(slider.value, 1).ToString();
        TimeScaleSetting.ChangeTimeScale(slider.value);
    }
}
