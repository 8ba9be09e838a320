/*
 * Keeps the field of view of the cameras under the object tagged MainCamera in step with the value
 * stored in SettingsManager. Each scene load rebuilds the camera list from that object. If the
 * scene has no such object, the list stays empty until BallCameraSpawner raises its spawn event,
 * and then the cameras are collected. The field of view is applied again on scene load, on a
 * spawn, on a field-of-view change from input and when a save finishes loading.
 */
using System.Collections.Generic;
using UnityEngine;
using Telranex;

public class CameraSetting : MonoBehaviour
{
    /// <summary>
    /// Holds inactive child cameras as well, because GetComponentsInChildren is called with true,
    /// and is cleared on every scene load.
    /// </summary>
    List<Camera> sceneCams = new List<Camera>();
    void Start()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        Telranex.Input.ChangeFieldOfViewEvent += UpdateCamSettings;
        SaveManager.LoadEndEvent += UpdateCamSettings;
    }

    void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        Telranex.Input.ChangeFieldOfViewEvent -= UpdateCamSettings;
        SaveManager.LoadEndEvent -= UpdateCamSettings;
        // OnSceneLoaded may have added the spawn handler, so it is removed here as well.
        BallCameraSpawner.spawnCameraEvent -= OnSpawnCamera;
    }

    void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
    {
        sceneCams.Clear();
        
        var cam = GameObject.FindWithTag("MainCamera");
        if (cam != null)
        {
            sceneCams.AddRange(cam.GetComponentsInChildren<Camera>(true));
        }
        else
        {
            // The scene has no main camera yet, so wait for BallCameraSpawner to spawn one, with one
            // handler however many such scenes load.
            BallCameraSpawner.spawnCameraEvent -= OnSpawnCamera;
            BallCameraSpawner.spawnCameraEvent += OnSpawnCamera;
        }
        
        // When no camera was found the list is empty and this call changes nothing.
        UpdateCamSettings();
    }

    private void OnSpawnCamera()
    {
        // The tag is looked up again because the spawn event passes no camera.
        var cam = GameObject.FindWithTag("MainCamera");
        if (cam != null)
        {
            sceneCams.AddRange(cam.GetComponentsInChildren<Camera>(true));
        }

        UpdateCamSettings();
    }
    
    void UpdateCamSettings()
    {
        foreach(var cam in sceneCams)
        {
            // The value is compared first, so the property is written only when it differs.
            if(cam.fieldOfView != SettingsManager.Instance.curFieldOfView)
                cam.fieldOfView = SettingsManager.Instance.curFieldOfView;
        }
    }
}
