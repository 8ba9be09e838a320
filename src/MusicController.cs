/*
 * Plays a looping music track. When syncMusic is set, the track's playback position is tied to the
 * shared network clock, so clients hear the same point in it. Outside the "Menu" scene, a synced
 * controller waits for a room join that is not a reconnect before starting; in every other case it
 * starts at once. SyncAndPlay sets the position from network time modulo a loop length trimmed to
 * whole 2.25 s units, and starts a fade-in if the source is silent. Update seeks again whenever
 * drift exceeds timeDifferenceLimit. The settings volume is applied directly only while no fade is
 * running.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class MusicController : Photon.PunBehaviour
{
    [SerializeField]
    private float timeDifferenceLimit = 0.15f;
    [SerializeField]
    private bool enableStartVolumeGrow = true;
    [SerializeField]
    private float volumeGrowSpeed = 1f;
    [SerializeField]
    private float loadingMaxVolumePart = 0.4f;

    private AudioSource audioSource;
    [SerializeField]
    private bool syncMusic;
    [SerializeField]
    private float offsetSec; //для фикса слышности синхронизации
    /// <summary>
    /// A 10 s clip gives 10 minus 1, which is 9 s; the loop ignores the leftover tail.
    /// </summary>
    private float ClipLength { get { return audioSource.clip.length - audioSource.clip.length % 2.25f; } }
    private float startVolume;
    private Coroutine startPlayCor;

    public static event Action SyncEvent;

    void Start()
    {
        audioSource = GetComponentInChildren<AudioSource>(true);
        startVolume = audioSource.volume;

        audioSource.Stop();

        if (syncMusic)
        {
            if (SceneManager.GetActiveScene().name != "Menu")
            {
                if (PhotonNetwork.inRoom)
                {
                    OnJoinRoom(NetworkManager.JoinRoomType.Join);
                }
                else
                {
                    NetworkManager.JoinRoomEvent += OnJoinRoom;
                }
            }
            else
            {
                SyncAndPlay();
            }
        }
        else
        {
            SyncAndPlay();
        }

        Telranex.Input.SetMusicSliderEvent += UpdateVolume;
        UpdateVolume();
    }

    void OnDestroy()
    {
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
        Telranex.Input.SetMusicSliderEvent -= UpdateVolume;
    }

    void OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        if (joinType != NetworkManager.JoinRoomType.Reconnect)
        {
            SyncAndPlay();
        }
    }

    /// <summary>
    /// Skipped during a fade, which reads the settings volume on its own.
    /// </summary>
    void UpdateVolume()
    {
        if (startPlayCor == null)
        {
            audioSource.volume = startVolume * SettingsManager.Instance.curMusicVolume;
        }
    }

    void Update()
    {
        // Only a source that has started is kept in sync; Start decides when it starts.
        if (syncMusic && audioSource.isPlaying)
        {
            // With network time 20, ClipLength 9 and offsetSec 0.2, this gives 2.2. A negative
            // offset that pushes the value below zero is wrapped by adding ClipLength.
            float curTime = Convert.ToSingle(NetworkTimer.Instance.GetTime() % ClipLength + offsetSec);
            if (curTime < 0)
            {
                curTime = ClipLength + curTime;
            }

            // Also seeks once the source plays past the trimmed length, so the track loops at
            // ClipLength rather than at the clip's end.
            if (Mathf.Abs(curTime - audioSource.time) > timeDifferenceLimit || audioSource.time > ClipLength)
            {
                SyncAndPlay();
            }
        }
    }

    void SyncAndPlay()
    {
        float newTime = Convert.ToSingle(NetworkTimer.Instance.GetTime() % ClipLength) + offsetSec;

        if (newTime < 0)
        {
            newTime = ClipLength + newTime;
        }

        if (newTime >= 0)
        {
            if (!audioSource.isPlaying)
            {
                // The fade starts only when the source is silent; seeks during playback keep the
                // current volume.
                startPlayCor = StartCoroutine(StartPlay());
            }
            audioSource.time = newTime;
        }

        // Raised on every call, including re-seeks for drift.
        if (SyncEvent != null)
            SyncEvent();
    }

    IEnumerator StartPlay()
    {
        audioSource.volume = 0f;

        if (!audioSource.isPlaying)
            audioSource.Play();

        if (enableStartVolumeGrow)
        {
            // The loop ends only when full volume is reached. Outside the Playing and InMenu
            // states, volume is capped at loadingMaxVolumePart. For example, with start volume 1,
            // music volume 0.5 and part 0.4, it holds at 0.2 until the state changes, then rises
            // to 0.5 at volumeGrowSpeed per second.
            while (audioSource.volume < startVolume * SettingsManager.Instance.curMusicVolume)
            {
                if (MatchManager.Instance.MyState == MatchManager.State.Playing ||
                    MatchManager.Instance.MyState == MatchManager.State.InMenu)
                {
                    audioSource.volume = Mathf.Clamp(audioSource.volume + Time.deltaTime * volumeGrowSpeed, 0f, startVolume * SettingsManager.Instance.curMusicVolume);
                }
                else
                {
                    audioSource.volume = Mathf.Clamp(audioSource.volume + Time.deltaTime * volumeGrowSpeed, 0f, startVolume * SettingsManager.Instance.curMusicVolume * loadingMaxVolumePart);
                }
                yield return null;
            }
        }
        else
        {
            audioSource.volume = startVolume * SettingsManager.Instance.curMusicVolume;
        }

        // Clearing the handle lets UpdateVolume and later slider changes set the volume again.
        startPlayCor = null;
        // A slider lowered below the volume already reached ends the fade above it.
        UpdateVolume();
    }
}
