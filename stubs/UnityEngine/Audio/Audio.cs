// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and AudioSettings: a source keeps its clip, volume and play position (advancing with AudioSettings.dspTime times pitch) and remembers its one-shots; nothing is heard.
using System;

namespace UnityEngine
{
    public static class AudioSettings
    {
        // The audio clock: seconds of real time since start-up (it ignores Time.timeScale).
        public static double dspTime => Time.realtimeSinceStartupAsDouble;
    }

    public sealed class AudioClip : Object
    {
        AudioClip()
        {
        }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public int samples { get; private set; }

        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        AudioClip clipValue;
        float volumeValue = 1f;
        float pitchValue = 1f;
        bool loopValue;
        [NonSerialized] bool playing;
        [NonSerialized] double startDsp;
        [NonSerialized] float startPosition;
        [NonSerialized] float stoppedPosition;
        [NonSerialized] AudioClip lastOneShotClip;
        [NonSerialized] float lastOneShotVolume;
        [NonSerialized] int oneShotCount;

        public AudioClip clip
        {
            get => clipValue;
            set
            {
                if (clipValue != value)
                {
                    playing = false;
                    stoppedPosition = 0f;
                }
                clipValue = value;
            }
        }

        public float volume
        {
            get => volumeValue;
            set => volumeValue = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => pitchValue;
            set
            {
                Rebase();
                pitchValue = value;
            }
        }

        public bool loop
        {
            get => loopValue;
            set
            {
                Rebase();
                loopValue = value;
            }
        }

        // Playing from Play, or from the dspTime that PlayScheduled named, until Stop or the clip's end (unless it loops).
        public bool isPlaying
        {
            get
            {
                Refresh();
                return playing && AudioSettings.dspTime >= startDsp;
            }
        }

        // The play position in seconds.
        public float time
        {
            get
            {
                if (clipValue == null)
                {
                    return 0f;
                }
                Refresh();
                if (!playing)
                {
                    return stoppedPosition;
                }
                double now = AudioSettings.dspTime;
                if (now < startDsp)
                {
                    return startPosition;
                }
                float t = startPosition + (float)(now - startDsp) * pitchValue;
                return loopValue && clipValue.length > 0f ? Mathf.Repeat(t, clipValue.length) : t;
            }
            set
            {
                float t = clipValue == null ? 0f : Mathf.Clamp(value, 0f, clipValue.length);
                if (!playing)
                {
                    stoppedPosition = t;
                    return;
                }
                startPosition = t;
                startDsp = Math.Max(startDsp, AudioSettings.dspTime);
            }
        }

        /// <summary>Stand-in only (tests): the clip of the last PlayOneShot call.</summary>
        public AudioClip LastOneShotClip => lastOneShotClip;

        /// <summary>Stand-in only (tests): the volume scale of the last PlayOneShot call.</summary>
        public float LastOneShotVolume => lastOneShotVolume;

        /// <summary>Stand-in only (tests): how many one-shots this source has played.</summary>
        public int OneShotCount => oneShotCount;

        public void Play() => Begin(AudioSettings.dspTime);

        public void PlayScheduled(double time) => Begin(Math.Max(time, AudioSettings.dspTime));

        public void Stop()
        {
            playing = false;
            stoppedPosition = 0f;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            lastOneShotClip = clip;
            lastOneShotVolume = volumeScale;
            oneShotCount++;
        }

        void Begin(double atDsp)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clipValue == null)
            {
                return;
            }
            startPosition = playing ? 0f : stoppedPosition;
            stoppedPosition = 0f;
            startDsp = atDsp;
            playing = true;
        }

        // A clip that does not loop ends by itself.
        void Refresh()
        {
            if (playing && !loopValue && clipValue != null)
            {
                double now = AudioSettings.dspTime;
                if (now >= startDsp && startPosition + (now - startDsp) * pitchValue >= clipValue.length)
                {
                    playing = false;
                    stoppedPosition = 0f;
                }
            }
        }

        // Keeps the play position when the rate of advance changes.
        void Rebase()
        {
            if (clipValue != null && AudioSettings.dspTime >= startDsp)
            {
                float t = time;
                if (playing)
                {
                    startPosition = t;
                    startDsp = AudioSettings.dspTime;
                }
            }
        }
    }
}
