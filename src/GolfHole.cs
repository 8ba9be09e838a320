/*
 * Represents one hole or control point of a level and keeps a static registry of all holes, sorted
 * by holeId. The registry is built lazily by the first Start or Instances access, which also runs
 * each hole's Init. Init classifies the hole as start, finish or control point and sets its
 * materials and animator. The animation methods fire animator triggers and store one completion
 * callback, which the End methods or the next animation call run at most once. Setting IsCPSaved
 * toggles the hole's collider and raises changeSaveStateEvent only when the value actually
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GolfHole : MonoBehaviour
{
    public delegate void ChangeSaveStateHandler(GolfHole golfHole);
    /// <summary>
    /// Static, so one subscription hears every hole; the handler gets the hole whose saved state
    /// flipped.
    /// </summary>
    public static event ChangeSaveStateHandler changeSaveStateEvent;

    private static List<GolfHole> instances;
    public static List<GolfHole> Instances
    {
        get
        {
            InitInstances();
            return instances;
        }
    }
    private static void InitInstances()
    {
        if (instances == null)
        {
            instances = new List<GolfHole>(FindObjectsOfType<GolfHole>());
            // Registry order follows holeId, not scene order.
            instances.Sort((hole1, hole2) => hole1.holeId.CompareTo(hole2.holeId));

            // Every hole is initialised here, so a hole reached through Instances is ready even
            // before its own Start runs; the isInited guard turns later calls into no-ops.
            foreach (var instance in instances)
            {
                instance.Init();
            }
        }
    }

    private static GolfHole _finishHole;
    public static GolfHole FinishHole
    {
        get
        {
            // A failed search leaves the cache null, so it is retried on the next access.
            if (_finishHole == null)
            {
                _finishHole = Instances.Find((x) => x.IsFinishHole);
            }

            return _finishHole;
        }
    }

    private static GolfHole _startHole;
    public static GolfHole StartHole
    {
        get
        {
            if (_startHole == null)
            {
                _startHole = Instances.Find((x) => x.IsStartHole);
            }

            return _startHole;
        }
    }

    [SerializeField]
    private int holeId;
    public int HoleId
    {
        get { return holeId; }
    }
    public bool IsStartHole { get; private set; }
    public bool IsFinishHole { get; private set; }

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Material offMaterial;
    [SerializeField]
    private Material onMaterial;

    [SerializeField]
    private GameObject cpFlagGO;
    [SerializeField]
    private GameObject finishFlagGO;
    [SerializeField]
    private GameObject ballPos; 
    [SerializeField] 
    private GameObject holePlatform;

    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private List<AudioClipVolume> audioClips;

    private List<Renderer> renderers;

    /// <summary>
    /// Holds at most one pending callback; running it clears it first.
    /// </summary>
    private Action AnimationEndCallback;

    private bool _isCPSaved;
    public bool IsCPSaved
    {
        get { return _isCPSaved; }
        set
        {
            var lastIsCpSaved = _isCPSaved;

            _isCPSaved = value;
            // The collider is off while the point is saved, so the hole gets no collisions until
            // it is reset.
            MyCol.enabled = !_isCPSaved;

            if(lastIsCpSaved != value)
            {
                changeSaveStateEvent?.Invoke(this);
            }
        }
    }

    public GameObject BallPosGO
    {
        get { return ballPos; }
    }

    public Vector3 PlatformPos
    {
        get
        {
            return holePlatform.transform.position;
        }
    }

    private Collider myCol;
    public bool IsGolfHoleUsed { get; private set; }

    private Collider MyCol
    {
        get
        {
            if(myCol == null)
            {
                myCol = GetComponent<Collider>();
            }
            return myCol;
        }
    }

    private bool isInited;

    private void Start()
    {
        InitInstances();
    }

    private void Init()
    {
        if (isInited)
        {
            return;
        }

        renderers = new List<Renderer>();
        GetComponentsInChildren(true, renderers);

        // Classification reads which flags are active in the hierarchy when Init runs: neither
        // flag means start, the finish flag means finish, and the cp flag alone means a control
        // point.
        IsStartHole = finishFlagGO.gameObject.activeInHierarchy == false && cpFlagGO.gameObject.activeInHierarchy == false;
        IsFinishHole = finishFlagGO.gameObject.activeInHierarchy;

        ChangeRenderersMat(IsStartHole);

        if (IsStartHole == false)
        {
            animator.SetTrigger("InitCP");
        }

        isInited = true;
    }

    /// <summary>
    /// Destroying any hole drops the whole registry, so the next access rebuilds it from the holes
    /// then present.
    /// </summary>
    private void OnDestroy()
    {
        if (instances != null)
        {
            instances = null;
        }
    }

    public void CloseCPInstantAnim()
    {
        animator.SetTrigger("CloseCPInstant");
    }

    public void SaveCPAnim(Action EndCallback)
    {
        // A callback still pending from an earlier animation runs before the new one is stored, so
        // starting an animation never drops it.
        InvokeAnimationEndCallback();

        IsGolfHoleUsed = true;

        AnimationEndCallback = EndCallback;
        ChangeRenderersMat(true);

        animator.SetTrigger("SaveCP");
    }

    public void UseCPAnim(Action EndCallback)
    {
        InvokeAnimationEndCallback();

        IsGolfHoleUsed = true;

        AnimationEndCallback = EndCallback;
        ChangeRenderersMat(true);

        animator.SetTrigger("UseCP");
    }

    public void CloseCPAnim()
    {
        InvokeAnimationEndCallback();

        IsGolfHoleUsed = false;

        ChangeRenderersMat(true);
         
        animator.SetTrigger("CloseCP");
    }

    public void FinishAnim(Action EndCallback)
    {
        InvokeAnimationEndCallback();

        IsGolfHoleUsed = false;

        AnimationEndCallback = EndCallback;
        ChangeRenderersMat(true);
        
        animator.SetTrigger("Finish");
    }

    /// <summary>
    /// Runs the stored callback after re-applying the on material.
    /// </summary>
    public void SaveControlPointEnd()
    {
        ChangeRenderersMat(true);
        InvokeAnimationEndCallback();
    }

    public void UseControlPointEnd()
    {
        // Marks the hole used again before running the callback.
        IsGolfHoleUsed = true;
        InvokeAnimationEndCallback();
    }

    public void FinishEnd()
    {
        InvokeAnimationEndCallback();
    }
     
    private void InvokeAnimationEndCallback()
    {
        if(AnimationEndCallback == null)
        {
            return;
        }

        // The field is cleared before the call, so a callback that starts another animation, which
        // calls this method too, cannot run twice.
        var tempAction = AnimationEndCallback;
        AnimationEndCallback = null;
        tempAction();
    }

    /// <summary>
    /// Returns the hole to its state after Init; a pending callback is discarded without running.
    /// </summary>
    public void RestartHole()
    {
        AnimationEndCallback = null;
        IsGolfHoleUsed = false;

        ChangeRenderersMat(IsStartHole);
        cpFlagGO.gameObject.SetActive(IsStartHole == false);
        animator.SetTrigger("InitCP");

        // Resetting the saved state last also re-enables the collider and notifies listeners if
        // the hole had been saved.
        IsCPSaved = false;
    }

    /// <summary>
    /// sharedMaterial is used, so no per-renderer copies are made; renderers include inactive
    /// children collected in Init.
    /// </summary>
    private void ChangeRenderersMat(bool isOnMaterial)
    {
        if (isOnMaterial)
        {
            foreach (var rend in renderers)
            {
                rend.sharedMaterial = onMaterial;
            }
        }
        else
        {
            foreach (var rend in renderers)
            {
                rend.sharedMaterial = offMaterial;
            }
        }
    }

    public void PlaySound(int soundIndex)
    {
        // An index past the end plays nothing; otherwise the clip's volume is scaled by the
        // current sounds setting.
        if(SoundManager.Instance.holeAudioClips.Count <= soundIndex)
        {
            return;
        }

        var audioClip = SoundManager.Instance.holeAudioClips[soundIndex];
        audioSource.PlayOneShot(audioClip.clip, audioClip.volume * SettingsManager.Instance.curSoundsVolume);
    }
}
