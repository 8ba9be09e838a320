/*
 * Applies the particle percentage from SettingsManager to every ParticleSystemHelper in the loaded
 * scene, and stores slider changes back into that setting. Because of the static isInited flag,
 * only the first instance subscribes to scene loads, slider input and save loading, and Start
 * returns early in later instances. On each scene load the helpers are found again and the current
 * percentage is applied.
 */
using System.Collections.Generic;
using UnityEngine;
using Telranex;

public class ParticlesSetting : MonoBehaviour
{
    float ParticlesPercent
    {
        get { return SettingsManager.Instance.curParticlesPercent; }
        set { SettingsManager.Instance.curParticlesPercent = value; }
    }
    List<ParticleSystemHelper> particleSystemHelpers = new List<ParticleSystemHelper>();
    /// <summary>
    /// The flag is static, so it stays set across scenes for every instance.
    /// </summary>
    static bool isInited = false;

    void Start()
    {
        if (isInited)
            return;

        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        Telranex.Input.PressParticlesSliderEvent += OnParticlesPercentChange;
        SaveManager.LoadEndEvent += UpdateParticles;
        // The helpers are gathered here as well as in OnSceneLoaded, so the scene already open
        // gets the percentage too.
        particleSystemHelpers.Clear();
        particleSystemHelpers.AddRange(FindObjectsOfType<ParticleSystemHelper>());
        OnParticlesPercentChange(ParticlesPercent);
        
        isInited = true;
    }

    void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        Telranex.Input.PressParticlesSliderEvent -= OnParticlesPercentChange;
        SaveManager.LoadEndEvent -= UpdateParticles;
    }

    void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
    {
        particleSystemHelpers.Clear();
        particleSystemHelpers.AddRange(FindObjectsOfType<ParticleSystemHelper>());
        OnParticlesPercentChange(ParticlesPercent);
    }

    void OnParticlesPercentChange(float particlesPercent)
    {
        // The value is written to SettingsManager before it is applied, so a slider move becomes
        // the stored setting.
        ParticlesPercent = particlesPercent;
        foreach(var ps in particleSystemHelpers)
        {
            ps.SetParticlesPercent(ParticlesPercent);
        }
    }

    void UpdateParticles()
    {
        // After a load, the percentage that SettingsManager now holds is applied again.
        OnParticlesPercentChange(ParticlesPercent);
    }
}
