/*
 * Moves the golf ball and decides whether it is moving or stopped. Every oneMeasurementInterval
 * the current speed is sampled into a fixed-size window, and the window's average is compared with
 * a stop threshold that is lowered briefly after the ball leaves a PrisonTrap-layer collider.
 * Input events set the hit power and push the ball when CanShoot allows it. While the ball is
 * frozen, assigned states are kept aside and applied on unfreeze. Init must run before Update,
 * since it computes the window size and the sampling interval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Скрипт мяча, отвечающий за его передвижения.
/// </summary>
public class BallMovement : MonoBehaviour, IInitializable, IRestartable
{
    public Rigidbody myRigidbody;                               //Компоненты.
    private BallAimer myAimer;
    private SphereCollider myCollider;
    private BallReseter myReseter;
    private BallHoleBeh myHoleBeh;
    [SerializeField, Header("Текущая средняя скорость"), ReadonlyInspector]
    private float curAvgSpeed;

    [SerializeField]
    private float power;

    [SerializeField, Header("Время замера средней скорости (сек)")]
    private float speedSelectionInterval = 1.0f;
    [SerializeField, Header("Кол-во замеров в сек.")]
    private int selectionFrequency = 5;

    [SerializeField, Header("Макс. скорость для остановки")] 
    private float _avgSpeedToStop = 0.5f;
    [SerializeField]
    private float _avgSpeedToStopOnPT = 0.15f;
    [SerializeField, Header("Время работы avgSpeedToStopOnPT")]
    private float ptStopSpeedTime = 1.0f; // время в течении которого изменяется watSpeedToStop при выходе из PrisonTrap

    /// <summary>
    /// Colliders currently touched. A non-empty list means the ball counts as grounded.
    /// </summary>
    private List<Collider> collisions = new List<Collider>();
    private List<float> speedSelection = new List<float>();       //Список замеров скорости.
    private float lastPushTime;
    private float reshotCooldown;

    private MovementState _curMovementState;
    private MovementState _freezeMovementState;
    private int speedSelectionCount;
    private float oneMeasurementInterval;
    private float curTime;
    /// <summary>
    /// Real time of the last exit from a PrisonTrap-layer collider; 0 means there has been none
    /// yet.
    /// </summary>
    float prisonTrapHitTime;
    private int prisonTrapLayer;

    /// <summary>
    /// Текущая сила удара.
    /// </summary>
    public float Power => power;
    public float MinPower => ManagerBase<BallManager>.Instance.minPower;
    public float MaxPower => ManagerBase<BallManager>.Instance.maxPower;
    public float CurSpeed => myRigidbody.velocity.magnitude;
    /// <summary>
    /// Текущая средняя скорость мяча.
    /// </summary>
    public float CurAvgSpeed
    {
        get
        {
            return curAvgSpeed;
        }
        private set
        {
            curAvgSpeed = value;
        }
    }
    private float AvgSpeedToStop
    {
        get
        {
            // Если только что вышли с Мышеловки - делаем avgSpeedToStop в несколько раз ниже
            if ((prisonTrapHitTime != 0) && (prisonTrapHitTime + ptStopSpeedTime > Time.realtimeSinceStartup))
            {
                // Example: with ptStopSpeedTime 1, for one real-time second after leaving the trap
                // the ball counts as stopped only below 0.15 instead of 0.5.
                return _avgSpeedToStopOnPT;
            }
            else
            {
                return _avgSpeedToStop;
            }
        }
    }

    /// <summary>
    /// Возможность использовать джойстик.
    /// </summary>
    public static bool IsReadyToControlStop { get; private set; } = false;
    /// <summary>
    /// Сила удара.
    /// </summary>
    public Vector3 HitVelocity { get; private set; }
    public bool IsBallFreezed { get; private set; }
    public MovementState CurMovementState
    {
        get => _curMovementState;
        set
        {
            // While frozen, the new state is only recorded and no event is raised. The constraint
            // handling below still runs in both cases.
            if (IsBallFreezed)
            {
                _freezeMovementState = value;
            }
            else
            {
                _curMovementState = value;

                ChangeMoveStateEvent?.Invoke(_curMovementState);
            }

            if (value == MovementState.Stopped)
            {
                // Skips the stopping coroutine when position and rotation are already locked,
                // which means one is already running. It is also skipped when the object is
                // inactive, because a coroutine cannot be started there.
                if (myRigidbody.constraints != (RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation)
                    && gameObject.activeSelf)
                {
                    StartCoroutine(BallStopping());
                }
                // Fills the speed window with zeros, so the average drops to 0 and the ball stays
                // stopped until new samples arrive.
                ForcedStop();
            }
            else if((value == MovementState.Moving) && (myRigidbody.constraints != RigidbodyConstraints.None))
            {
                myRigidbody.constraints = RigidbodyConstraints.None;
            }
        }
    }

    public bool IsGrounded
    {
        get
        {
            // Prunes contacts whose collider was disabled or deactivated, so they no longer count
            // as ground.
            collisions.RemoveAll(x => !x.enabled || !x.gameObject.activeInHierarchy);
            return collisions.Count() > 0;
        }
    }

    public static event ChangeMoveStateHandler ChangeMoveStateEvent;
    public static event Action<BallMovement> PushEvent;
    public event Action<Collision> BallColliderEnterEvent;
    public static event Action TeleportEvent;

    public void Init()
    {
        prisonTrapLayer = LayerMask.NameToLayer("PrisonTrap");

        // Example: 5 samples per second over 1 second gives a window of 5 samples, taken every 0.2
        // seconds.
        speedSelectionCount = (int)(selectionFrequency * speedSelectionInterval);
        oneMeasurementInterval = speedSelectionInterval / speedSelectionCount;
        // Backdates the last push by one cooldown, so a reshot is allowed right away.
        lastPushTime = Time.realtimeSinceStartup - ManagerBase<WorkshopManager>.Instance.reshotFrequency;

        myAimer = GetComponent<BallAimer>();
        myCollider = GetComponent<SphereCollider>();
        myReseter = GetComponent<BallReseter>();
        myHoleBeh = GetComponent<BallHoleBeh>();

        BallReseter.ResetToPosEvent += OnResetToPos;
        Telranex.Input.PressBallPushEvent += BallPush;
        Telranex.Input.SetBallPowerEvent += this.SetPower;
    }

    private void OnDestroy()
    {
        BallReseter.ResetToPosEvent -= OnResetToPos;
        Telranex.Input.PressBallPushEvent -= BallPush;
        Telranex.Input.SetBallPowerEvent -= this.SetPower;
    }

    private void OnResetToPos()
    {
        ForcedStop();
        UpdateAvgSpeed();
    }

    private void ForcedStop()
    {
        // Zeros the existing samples and pads the list up to the window size, so IsNeedToStop sees
        // a full window.
        for (int i = 0; i < speedSelection.Count; i++)
        {
            speedSelection[i] = 0.0f;
        }
        for (int i = speedSelection.Count; i < speedSelectionCount; i++)
        {
            speedSelection.Add(0.0f);
        }
    }

    private void BallPush()
    {
        if (!CanShoot()) return;

        myRigidbody.constraints = RigidbodyConstraints.None;
        // Emptying the window means the ball cannot be judged stopped again until a full window of
        // new samples exists, which takes about speedSelectionInterval seconds.
        speedSelection.Clear();
        CurMovementState = MovementState.Moving;
        float newPower = CurSpeed + power;
        newPower = Mathf.Clamp(newPower, 0, MaxPower);

        // HitVelocity records aim times power. The velocity change the impulse actually produces
        // is that value divided by the rigidbody mass.
        HitVelocity = myAimer.AimDirection * power;
        myRigidbody.AddForce(myAimer.AimDirection * power, ForceMode.Impulse);
        lastPushTime = Time.realtimeSinceStartup;

        PushEvent?.Invoke(this);
    }

    /// <summary>
    /// Maps a 0..1 input linearly onto the power range. Example: min 2, max 10 and input 0.5 give
    /// 6. Unlike IncPower, the result is not clamped.
    /// </summary>
    private void SetPower(float _power) => power = MinPower + (MaxPower - MinPower) * _power;
    public void IncPower(float value) => power = Mathf.Clamp(power + value, MinPower, MaxPower);

    private void OnCollisionEnter(Collision collision)
    {
        if (!collisions.Contains(collision.collider))
        {
            collisions.Add(collision.collider);
        }
        BallColliderEnterEvent?.Invoke(collision);
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collisions.Contains(collision.collider))
        {
            collisions.Remove(collision.collider);
        }

        // Leaving a PrisonTrap collider starts the short window in which the lower stop threshold
        // applies.
        if (collision.collider.gameObject.layer == prisonTrapLayer)
        {
            prisonTrapHitTime = Time.realtimeSinceStartup;
        }
    }

    private void FixedUpdate()
    {
        // Speed is capped at MaxPower only while the ball touches something, so airborne speed is
        // not limited.
        if (CurSpeed > MaxPower && IsGrounded)
        {
            myRigidbody.velocity = myRigidbody.velocity.normalized * MaxPower;
        }
    }

    private void Update()
    {
        if (CurSpeed > MaxPower && IsGrounded)
        {
            myRigidbody.velocity = myRigidbody.velocity.normalized * MaxPower;
        }
        // Sampling continues while the ball is frozen, so the window is current when the freeze
        // ends. Only the state decision is skipped.
        UpdateSpeedSelection();

        if (IsBallFreezed) return;

        UpdateMoveState();
    }

    private void UpdateMoveState()
    {
        if (CurMovementState == MovementState.Moving)
        {
            if (IsNeedToStop())
            {
                CurMovementState = MovementState.Stopped;
            }
        }
        else if (CurMovementState == MovementState.Stopped)
        {
            if (!IsNeedToStop())
            {
                CurMovementState = MovementState.Moving;
            }
        }
    }

    private void UpdateSpeedSelection()
    {
        curTime += Time.deltaTime;
        // At most one sample is taken per frame. Leftover time carries over, so the average rate
        // stays at selectionFrequency.
        if (curTime > oneMeasurementInterval)
        {
            curTime -= oneMeasurementInterval;
            AddMeasurementToSelection();
            UpdateAvgSpeed();
        }
    }

    private void AddMeasurementToSelection()
    {
    	speedSelection.Add(CurSpeed);
        if (speedSelection.Count > speedSelectionCount)
        {
            speedSelection.RemoveAt(0);
        }
    }

    private void UpdateAvgSpeed()
    {
        float curSum = 0.0f;
        foreach (float speed in speedSelection)
        {
            curSum += speed;
        }
        curSum /= speedSelection.Count;
        CurAvgSpeed = curSum;
    }

    /// <summary>
    /// Выполняем проверку необходимости остановки.
    /// </summary>
    /// <returns></returns>
    private bool IsNeedToStop()
    {
        // A partial window, such as right after a push or a restart, never counts as stopped.
        if (speedSelection.Count != speedSelectionCount)
        {
            return false;
        }
        return CurAvgSpeed < AvgSpeedToStop;
    }

    /// <summary>
    /// Постепенная остановка.
    /// </summary>
    private IEnumerator BallStopping()
    {
        // Locks position and rotation for one physics step to remove residual motion, then frees
        // the body again.
        myRigidbody.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
        yield return new WaitForFixedUpdate();
        myRigidbody.constraints = RigidbodyConstraints.None;
    }

    public void FreezeBallState(bool isFreezed)
    {
        if (IsBallFreezed == isFreezed)
        {
            return;
        }

        IsBallFreezed = isFreezed;
        if (IsBallFreezed)
        {
            // Reassigned while already frozen, so the deferred state starts equal to the live one
            // and the constraint logic runs for it.
            CurMovementState = _curMovementState;
        }
        else
        {
            // A state set while frozen takes effect now; an unchanged one is re-evaluated.
            if (_freezeMovementState != _curMovementState)
                CurMovementState = _freezeMovementState;
            else
                UpdateMoveState();
        }
    }

    public void Restart()
    {
        if (!enabled) return;
        // Clearing the samples makes the stop check wait for a full window again.
        speedSelection.Clear();
        TeleportEvent?.Invoke();
    }

    public void SetPosition(Vector3 newPos) 
    {
        // Lifts the centre by the collider radius, so the sphere rests on the given point instead
        // of sinking into it.
        transform.position = newPos + Vector3.up * myCollider.radius;
        TeleportEvent?.Invoke();
    }

    public MovementState CalcMovState(float ballSpeed)
    {
        // Judges a single speed against the current threshold, without using the sampling window.
        if (ballSpeed < AvgSpeedToStop)
        {
            return MovementState.Stopped;
        }
        return MovementState.Moving;
    }

    public bool CanShoot() 
    {
        bool isCampaign = (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.CampaignMask) != 0;
        // A reshot is possible only in a campaign mode, with a drone prefab whose name starts with
        // SkinReshot, after the cooldown, below max speed and while grounded. The ball must also
        // be neither out nor using a hole.
        bool isReshot = ManagerBase<WorkshopManager>.Instance.CurDronePrefab.name.StartsWith("SkinReshot");
        bool isTimeCool = Time.realtimeSinceStartup - lastPushTime > ManagerBase<WorkshopManager>.Instance.reshotFrequency;
        bool isSpeedLow = CurSpeed < MaxPower;
        bool isGrounded = IsGrounded;
        bool isReshotReady = isCampaign && isReshot && isTimeCool && isSpeedLow && isGrounded && !myReseter.IsBallOut && !myHoleBeh.IsHoleUsing;

        // Every shot still needs a remaining hit, and a frozen ball is held for its screenshot.
        return !IsBallFreezed && LevelRestarter.Instance.HitsLeft > 0 && (CurMovementState == MovementState.Stopped || isReshotReady);
    }

    public enum MovementState
    {
        Moving,
        Stopped
    }
    public delegate void ChangeMoveStateHandler(MovementState movementState);
}
