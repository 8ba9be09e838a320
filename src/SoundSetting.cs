/*
 * Applies the music volume from SettingsManager to the AudioSource on the object tagged Music. A
 * static flag lets only the first instance subscribe to scene loads, music slider input and save
 * loading. On each scene load the music object is looked up again, and Start handles the scene
 * that is already open straight away.
 */
using UnityEngine;
using Telranex;

public class SoundSetting : MonoBehaviour
{
    float MusicVolume
    {
        get { return SettingsManager.Instance.curMusicVolume; }
        set { SettingsManager.Instance.curMusicVolume = value; }
    }

    float SoundsVolume
    {
        get { return SettingsManager.Instance.curSoundsVolume; }
        set { SettingsManager.Instance.curSoundsVolume = value; }
    }
    AudioSource musicAudioSource;
    /// <summary>
    /// The flag is static, so after the first Start later instances subscribe to nothing.
    /// </summary>
    static bool isInited = false;

    void Start()
    {    
        if (isInited)
            return;

        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        Telranex.Input.SetMusicSliderEvent += UpdateMusicVolume;
        SaveManager.LoadEndEvent += UpdateMusicVolume;
        // The handler is called directly for the scene already open. It does not use the scene or
        // the mode passed in.
        OnSceneLoaded(UnityEngine.SceneManagement.SceneManager.GetActiveScene(), UnityEngine.SceneManagement.LoadSceneMode.Single);

        isInited = true;
    }

    void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        Telranex.Input.SetMusicSliderEvent -= UpdateMusicVolume;
        SaveManager.LoadEndEvent -= UpdateMusicVolume;
    }

    void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
    {
        var music = GameObject.FindWithTag("Music");
        // Without a tagged object, the previous source reference is kept unchanged.
        if (music != null)
        {
            musicAudioSource = music.GetComponent<AudioSource>();
            UpdateMusicVolume();
        }
    }

    /// <summary>
    /// A source with a MusicController is left to it: the controller scales the volume it started
    /// with, which a change here would alter first.
    /// </summary>
    void UpdateMusicVolume()
    {
        if (musicAudioSource != null && musicAudioSource.GetComponent<MusicController>() == null)
            musicAudioSource.volume = MusicVolume;
    }
}
