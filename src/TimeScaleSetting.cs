using System;
using UnityEngine;
using Telranex;

public class TimeScaleSetting : MonoBehaviour
{
    public static event Action ChangeTimeScaleEvent;

    /// <summary>
    /// The saved time scale is applied at start.
    /// </summary>
    void Start()
    {
        ChangeTimeScale(SettingsManager.Instance.timeScale);
    }

    /// <summary>
    /// Sets and stores the global time scale, then notifies any listeners.
    /// </summary>
    public static void ChangeTimeScale(float value)
    {
        Time.timeScale = SettingsManager.Instance.timeScale = value;
        if (ChangeTimeScaleEvent != null) ChangeTimeScaleEvent();
    }
}
