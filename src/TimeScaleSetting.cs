using System;
using UnityEngine;
using Telranex;

public class TimeScaleSetting : MonoBehaviour
{
    public static event Action ChangeTimeScaleEvent;

    /// <summary>
    /// Sets the global time scale, then notifies any listeners.
    /// </summary>
    public static void ChangeTimeScale(float value)
    {
        Time.timeScale = value;
        if (ChangeTimeScaleEvent != null) ChangeTimeScaleEvent();
    }
}
