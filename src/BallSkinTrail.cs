/*
 * Drives the trail renderers on a player's ball skin: each physics step it follows the matching
 * BallSkinTransform, and it decides whether the trails should show. Visibility is the conjunction
 * computed by IsEnabled from ball movement, the last-hit flag, the position-reset flag, the user
 * preference and outside disable requests. Each event handler snapshots IsEnabled, changes one
 * flag, and calls UpdateTrailStateRPC on all targets only when the result flips. That call passes
 * either zero for an instant switch or removeTrailTime for a fade. Gameplay events are subscribed
 * only on the potential sync controller or in the Menu scene, while the RPCs run on every client.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BallSkinTrail : SkinBase<BallSkinTrail>, IRestartable
{
    /// <summary>
    /// Each behaviour in this list holds the trail off. SwitchTrailState adds or removes entries
    /// without duplicates, and FixedUpdate drops destroyed ones so they stop blocking.
    /// </summary>
    private List<MonoBehaviour> disableBehs = new List<MonoBehaviour>();
    private float updateTrailPause = 0.5f;

    /// <summary>
    /// The transform whose position this trail copies. It is found by owner in OnModelSpawn,
    /// replaced by the backup instance in OnSwitchBackupState, and set to LocalInstance in the Menu
    /// scene when still null.
    /// </summary>
    private BallSkinTransform mySkinTransform;

    public List<Trail> trails; // Шлейф
    [SerializeField] private float removeTrailTime = 0.3f; // За сколько секунд будет удалена шлейфа

    [System.Serializable]
    public class Trail
    {
        public TrailRenderer trailRenderer;
        /// <summary>
        /// The renderer's configured time, captured in OnInit. It is restored on enable and is the
        /// start length of the fade in TrailRemoving.
        /// </summary>
        public float startTrailTime = 1;
    }

    private List<Animator> m_animators;

    /// <summary>
    /// lastHit is set when no hits remain, resetingPos while the ball is being put back, and moving
    /// while the ball reports the Moving state; any one of them can hide the trail through
    /// IsEnabled.
    /// </summary>
    private bool lastHit;
    private bool resetingPos;
    private bool moving;
    private Vector3 prevPos;
    /// <summary>
    /// Handle of the running fade, stopped before any new state is applied so a fade never overlaps
    /// another fade or an enable.
    /// </summary>
    private Coroutine trailRemovingCor;
    private Coroutine delayedUpdateTrailCor;

    public List<Animator> Animators
    {
        get
        {
            // Built on first access from all child animators, inactive ones included, then cached.
            if (m_animators == null)
                m_animators = new List<Animator>(GetComponentsInChildren<Animator>(true));
            return m_animators;
        }
    }

    public bool IsEnabled
    {
        get
        {
            // All five conditions must hold. For example, a moving ball on its last hit stays
            // hidden until OnBallPush clears lastHit.
            return !lastHit && !resetingPos && moving && !IsDisabled && enabledByUser;
        }
    }

    private bool enabledByUser
    {
        get
        {
            // With no network owner the workshop setting is read; otherwise the owner's
            // TRAIL_VISIBILITY custom property is cast straight to bool.
            if (photonView.owner == null)
            {
                return ManagerBase<WorkshopManager>.Instance.localPlayerTrailEnabled;
            }

            return (bool)photonView.owner.CustomProperties["TRAIL_VISIBILITY"];
        }
    }

    private bool IsDisabled => disableBehs.Count > 0;

    protected override void OnInit()
    {
        if (IsSyncController && BallSpawner.Ball != null)
            transform.position = BallSpawner.Ball.transform.position;
        // Rebuilds the list from every child TrailRenderer, inactive ones included, and records
        // each renderer's configured time as its full length.
        trails = new List<Trail>();
        foreach (TrailRenderer trailRenderer in GetComponentsInChildren<TrailRenderer>(true))
        {
            Trail newTrail = new Trail();
            newTrail.trailRenderer = trailRenderer;
            newTrail.startTrailTime = trailRenderer.time;
            trails.Add(newTrail);
        }
        BallSkinTransform.SpawnEvent += OnModelSpawn;
        // Called once directly as well, so a skin transform that spawned before this subscription
        // is still found.
        OnModelSpawn();
        if (IsPotentialSyncController || SceneManager.GetActiveScene().name == "Menu")
        {
            BallMovement.ChangeMoveStateEvent += OnBallChangeMoveState;
            BallMovement.PushEvent += OnBallPush;
            BallReseter.outEvent += OnBallOut;
            BallSkinTransform.SkinTeleportEvent += OnSkinTeleport;
            LevelRestarter.UpdateHitsCountEvent += OnUpdateHitsCount;
            NetworkManager.playerConnectEvent += OnPlayerConnect;
            BallHoleBeh.SetControlPointEvent += OnSetControlPoint;
            // Pushes the initial visibility to every client with no fade.
            RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, 0f);
        }
    }
    /// <summary>
    /// Removing a handler that was never added has no effect in C#, so every handler is removed
    /// whichever branch subscribed it.
    /// </summary>
    protected override void OnDestroyInherit()
    {
        BallSkinTransform.SpawnEvent -= OnModelSpawn;
        BallMovement.ChangeMoveStateEvent -= OnBallChangeMoveState;
        LevelRestarter.UpdateHitsCountEvent -= OnUpdateHitsCount;
        BallMovement.PushEvent -= OnBallPush;
        BallReseter.outEvent -= OnBallOut;
        NetworkManager.playerConnectEvent -= OnPlayerConnect;
        BallSkinTransform.SkinTeleportEvent -= OnSkinTeleport;
        BallHoleBeh.SetControlPointEvent -= OnSetControlPoint;
    }

    /// <summary>
    /// Entering backup state re-broadcasts the current visibility; mySkinTransform is pointed at
    /// the BallSkinTransform backup instance in both states.
    /// </summary>
    protected override void OnSwitchBackupState()
    {
        if (IsBackupState)
        {
            RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, 0f);
        }
        mySkinTransform = SkinBase<BallSkinTransform>.BackupInstance;
    }

    protected override void OnRestoreFromBackup()
    {
        // Flags are rebuilt from the live game: lastHit from the remaining hits and moving from
        // the ball's current state. Only resetingPos is copied from the backup instance, then the
        // result is sent without a fade.
        lastHit = LevelRestarter.Instance.GetRemainingHits() == 0;
        resetingPos = BackupInstance.resetingPos;
        OnBallChangeMoveState(BallSpawner.Ball.GetComponent<BallMovement>().CurMovementState);
        RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, 0f);
    }

    private void OnSetControlPoint(GolfHole golfHole)
    {
        bool wasEnabled = IsEnabled;
        // Reaching a control point counts as a reset; OnBallChangeMoveState clears it once the
        // ball stops.
        resetingPos = true;
        if (wasEnabled != IsEnabled)
        {
            RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, 0f);
        }
    }

    private void OnModelSpawn()
    {
        // Pairs by network owner; two null owners also match each other.
        mySkinTransform = SkinBase<BallSkinTransform>.instances.Find(x => x.photonView.owner == photonView.owner);
        if (mySkinTransform != null)
        {
            transform.position = mySkinTransform.transform.position;
            // Clearing old points keeps the trail from drawing a streak from the previous position
            // to the new model.
            trails.ForEach(x => { x.trailRenderer.Clear(); x.trailRenderer.enabled = true; });
        }
    }

    private void OnBallPush(BallMovement ballMovement)
    {
        // Only the first push after the last hit changes anything here.
        if (lastHit)
        {
            bool wasEnabled = IsEnabled;
            lastHit = false;
            if (wasEnabled != IsEnabled)
            {
                RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, removeTrailTime);
            }
        }
    }

    private void OnUpdateHitsCount()
    {
        // Zero remaining hits marks the last hit, and the trail fades out over removeTrailTime.
        if (LevelRestarter.Instance.GetRemainingHits() == 0)
        {
            bool wasEnabled = IsEnabled;
            lastHit = true;
            if (wasEnabled != IsEnabled)
            {
                RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, removeTrailTime);
            }
        }
    }

    private void OnBallOut()
    {
        bool wasEnabled = IsEnabled;
        resetingPos = true;
        if (wasEnabled != IsEnabled)
        {
            RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, removeTrailTime);
        }
    }

    private void OnPlayerConnect(PhotonPlayer player)
    {
        // Resends the state even if unchanged, so a newly joined player receives it.
        RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, removeTrailTime);
    }

    private void OnSkinTeleport()
    {
        // Clears on every client so a teleport leaves no line across the jump.
        RPC("ClearTrailRPC", PhotonTargets.All);
    }

    private void OnEnable()
    {
    }

    private void OnBallChangeMoveState(BallMovement.MovementState movementState)
    {
        bool wasEnabled = IsEnabled;
        moving = movementState == BallMovement.MovementState.Moving;
        if (wasEnabled != IsEnabled)
        {
            RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, removeTrailTime);
        }

        // resetingPos is cleared only after the flip check, so the stop that ends a reset keeps
        // the trail hidden and the next Moving state can show it again.
        if (movementState == BallMovement.MovementState.Stopped && resetingPos)
            resetingPos = false;
    }

    private void FixedUpdate()
    {
        var lastState = IsEnabled;
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            if (mySkinTransform == null)
            {
                mySkinTransform = BallSkinTransform.LocalInstance;
            }
            // Compares the position left by the last step's follow with the one recorded before
            // it, so movement is detected one step late.
            moving = prevPos != transform.position;
            if (lastState != IsEnabled)
            {
                RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, removeTrailTime);
            }
            prevPos = transform.position;
        }
        // A backup copy that is not the active backup mirrors LocalInstance's position and
        // rotation. Any other copy follows only its skin transform's position.
        if (IsBackupObj && !IsBackupState)
        {
            if (LocalInstance != null)
            {
                transform.position = LocalInstance.transform.position;
                transform.transform.rotation = LocalInstance.transform.rotation;
            }
        }
        else
        {
            if (mySkinTransform != null)
            {
                transform.position = mySkinTransform.transform.position;
            }
        }

        lastState = IsEnabled;
        // Unity's == treats destroyed objects as null, so purging them can re-enable the trail
        // without an explicit call; that change is sent with no fade.
        disableBehs.RemoveAll(x => x == null);
        if (lastState != IsEnabled)
        {
            RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, 0f);
        }
    }

    [PunRPC]
    private void UpdateTrailStateRPC(bool trailEnabled, float disableTime)
    {
        Initialize();
        if (!trailEnabled)
        {
            if (trailRemovingCor != null)
                StopCoroutine(trailRemovingCor);
            // Fades only while some renderer still has length; if all are already at zero, they
            // are just disabled.
            if (trails.Any(x => x.trailRenderer.time != 0))
            {
                trailRemovingCor = StartCoroutine(TrailRemoving(disableTime));
            }
            else
            {
                trails.ForEach(x => { x.trailRenderer.enabled = false; x.trailRenderer.time = 0; });
            }
        }
        else
        {
            if (trailRemovingCor != null)
                StopCoroutine(trailRemovingCor);
            // Enabling is immediate: any fade is stopped and each renderer's time is put back to
            // its start value.
            trails.ForEach(x => { x.trailRenderer.enabled = true; if (x.trailRenderer.time != x.startTrailTime) { x.trailRenderer.time = x.startTrailTime; } });
        }
    }

    [PunRPC]
    private void ClearTrailRPC()
    {
        Initialize();
        // Runs one follow step first so the trail sits at the new position before its old points
        // are cleared.
        FixedUpdate();
        trails.ForEach(trail => trail.trailRenderer.Clear());
    }

    IEnumerator TrailRemoving(float removeTime)
    {
        float curTime = 0;
        // A zero removeTime skips the loop, and with it the division, so the trails vanish at
        // once.
        if (removeTime != 0)
            while (trails.All(x => x.trailRenderer.time != 0))
            {
                curTime += Time.deltaTime;
                // Example: startTrailTime 1 and removeTime 0.3 give a target of 1*(1-0.15/0.3) =
                // 0.5 after 0.15 s. Using the current time as the clamp's upper bound means a
                // length can only shrink.
                trails.ForEach(x => x.trailRenderer.time = Mathf.Clamp(x.startTrailTime * (1 - curTime / removeTime), 0, x.trailRenderer.time));
                yield return null;
            }
        trails.ForEach(x =>
        {
            x.trailRenderer.time = 0;
            x.trailRenderer.enabled = false;
            x.trailRenderer.Clear();
        });
        // Reset so later calls know that no fade is running.
        trailRemovingCor = null;
    }

    #region IRestartable
    public void Restart()
    {
        // Skips the restart when trails has not been set up.
        if (trails == null)
            return;
        bool wasEnabled = IsEnabled;
        lastHit = false;
        if (wasEnabled != IsEnabled)
        {
            RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, removeTrailTime);
        }
    }
    #endregion

    /// <summary>
    /// Lets any behaviour veto the trail, which stays off while at least one veto remains. Turning
    /// on is always instant; turning off fades unless disableInstant is set.
    /// </summary>
    public void SwitchTrailState(MonoBehaviour disableBeh, bool isEnabled, bool disableInstant = false)
    {
        bool wasEnabled = IsEnabled;
        if (isEnabled)
        {
            if (disableBehs.Contains(disableBeh))
                disableBehs.Remove(disableBeh);
        }
        else
        {
            if (!disableBehs.Contains(disableBeh))
                disableBehs.Add(disableBeh);
        }

        if (IsEnabled != wasEnabled)
        {
            if (IsEnabled || disableInstant)
                RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, 0f);
            else
                RPC("UpdateTrailStateRPC", PhotonTargets.All, IsEnabled, removeTrailTime);
        }
    }
}
