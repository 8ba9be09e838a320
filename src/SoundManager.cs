/*
 * Holds the clip lists and audio sources used for sounds. Plays the UI button sound, scaled by the
 * sound volume setting, and plays a countdown clip. PlayCountdown finds an AudioSource under the
 * main camera and starts a coroutine. The coroutine schedules the clip on the audio clock and
 * stops it once the network timer has advanced by the wait time. OnInit does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telranex;

public class SoundManager : ManagerBase<SoundManager>, ISaveable
{
    [Serializable]
    public class UISound
    {
        public AudioSource source;
        public AudioClipVolume clip;
    }

    [Serializable]
    public class PhysMatClips
    {
        public List<PhysicMaterial> physicMaterials;
        public List<AudioClipVolume> audioClips;
    }

    public List<AudioClipVolume> holeAudioClips;
    public List<PhysMatClips> physMatClipsList;
    public UISound uiSound;
    [Header("Общие звуки для всех скинов дронов")]
    public List<AudioClipVolume> ballPushClips;
    public List<AudioClipVolume> ballOutClips;
    public List<AudioClipVolume> ballLastHitClips;
    public List<AudioClipVolume> ballLooseArenaClips;
    public List<AudioClipVolume> laserBlowClips;
    public List<AudioClipVolume> burningWallHitClips;

    [SerializeField] private AudioClipVolume countdownClip;

    [Serializable]
    public class AchievmentsSound
    {
        public AudioClipVolume achivmentClip;
        public AudioSource audioSource;
    }

    public AchievmentsSound achievmentSound;

    protected override void OnInit()
    {
    }

    public void PlayCountdown(float preplayWaitTime)
    {
        // The start delay is what is needed to round the wait up to a whole second: a wait of 3.4
        // s gives 4 − 3.4 = 0.6 s.
        var playbackStartTime = Mathf.CeilToInt(preplayWaitTime) - preplayWaitTime;
        var playbackEndTime = preplayWaitTime;

        if (Camera.main != null)
        {
            // Inactive children are included. With no main camera or no source, no countdown
            // plays.
            var audioSource = Camera.main.GetComponentInChildren<AudioSource>(true);
            if (audioSource != null)
            {
                StartCoroutine(CountdownPlaying(audioSource, playbackStartTime, playbackEndTime));
            }
        }
    }

    IEnumerator CountdownPlaying(AudioSource audioSource, float playbackStartTime, float playbackEndTime)
    {
        // The countdown is skipped when it would stop before it starts. This happens for any wait
        // of 0.5 s or less: a wait of 0.3 s gives a start delay of 0.7 s.
        if (playbackEndTime <= playbackStartTime) yield break;

        audioSource.clip = countdownClip.clip;
        audioSource.volume = countdownClip.volume;
        // PlayScheduled takes a time of the audio clock, so the delay is added to its current time.
        audioSource.PlayScheduled(AudioSettings.dspTime + playbackStartTime);

        var time = NetworkTimer.Instance.GetTime();
        // The stop time is measured on the network timer: the clip plays from 0.6 s to 3.4 s, for
        // 3.4 − 0.6 = 2.8 s.
        var endTime = time + playbackEndTime;
        while (NetworkTimer.Instance.GetTime() < endTime)
        {
            yield return null;
        }

        audioSource.Stop();
    }

    public void PlayButtonSound()
    {
        if (uiSound != null && uiSound.source != null && uiSound.clip.clip != null)
        {
            // The clip volume is multiplied by the sound setting, so a clip volume of 0.8 at a
            // setting of 0.5 plays at 0.4.
            uiSound.source.PlayOneShot(uiSound.clip.clip, uiSound.clip.volume * SettingsManager.Instance.curSoundsVolume); 
        }
    }
}
