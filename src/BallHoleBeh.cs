using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The ball's part in the holes. A hole the ball falls into becomes its control point: the hole
/// plays its save animation and then gives the ball back on its ball spot, except the finish hole,
/// which keeps the ball and ends the level.
/// </summary>
public class BallHoleBeh : MonoBehaviour, IInitializable
{
    public static event Action<GolfHole> SetControlPointEvent;
    public static event Action FinishEvent;
    /// <summary>
    /// The ball is being put on its control point.
    /// </summary>
    public static event Action UsingControlPointEvent;
    /// <summary>
    /// The control point's animation that gives the ball back has ended.
    /// </summary>
    public static event Action UsedControlPointEvent;

    private BallMovement ballMovement;
    private BallAimer ballAimer;
    private bool isPushedFromCP;

    public GolfHole ControlPoint { get; private set; }

    /// <summary>
    /// The ball rests on its control point's ball spot and has not been played away from it yet.
    /// </summary>
    public bool IsBallOnCP { get; private set; }

    /// <summary>
    /// The ball is in a hole: from falling in until the hole has given it back.
    /// </summary>
    public bool IsHoleUsing { get; private set; }

    /// <summary>
    /// Saved holes other than the start hole.
    /// </summary>
    public static int GetSavedCPCount()
    {
        return GolfHole.Instances.Count(golfHole => !golfHole.IsStartHole && golfHole.IsCPSaved);
    }

    public void Init()
    {
        ballMovement = GetComponent<BallMovement>();
        ballAimer = GetComponent<BallAimer>();

        BallMovement.PushEvent += OnBallPush;
        BallMovement.ChangeMoveStateEvent += OnBallChangeMoveState;
        Telranex.Input.PressTeleportEvent += OnPressTeleport;
    }

    private void OnDestroy()
    {
        BallMovement.PushEvent -= OnBallPush;
        BallMovement.ChangeMoveStateEvent -= OnBallChangeMoveState;
        Telranex.Input.PressTeleportEvent -= OnPressTeleport;
    }

    /// <summary>
    /// The debug teleport: the key's number is the id of the hole whose ball spot takes the ball, stopped.
    /// </summary>
    private void OnPressTeleport(int holeId)
    {
        GolfHole golfHole = GolfHole.Instances.Find(x => x.HoleId == holeId);
        ballMovement.myRigidbody.velocity = Vector3.zero;
        ballMovement.myRigidbody.angularVelocity = Vector3.zero;
        ballMovement.SetPosition(golfHole.BallPosGO.transform.position);
        ballMovement.CurMovementState = BallMovement.MovementState.Stopped;
    }

    /// <summary>
    /// Saves the hole as the control point. The save time of every hole after the start one is
    /// published for the players of the room, and listeners hear of it before FinishEvent.
    /// </summary>
    public void SetControlPoint(GolfHole golfHole)
    {
        ControlPoint = golfHole;
        golfHole.IsCPSaved = true;

        if (!golfHole.IsStartHole)
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "HOLE_SAVE_TIME" + golfHole.HoleId, NetworkTimer.Instance.GetTime());
        }

        SetControlPointEvent?.Invoke(golfHole);
    }

    /// <summary>
    /// Puts the ball, stopped, on the control point's ball spot, aimed the way the spot faces, and
    /// lets the hole play the animation that gives it back.
    /// </summary>
    public void UseControlPoint()
    {
        IsHoleUsing = true;
        UsingControlPointEvent?.Invoke();

        Transform ballPos = ControlPoint.BallPosGO.transform;
        ballMovement.myRigidbody.velocity = Vector3.zero;
        ballMovement.myRigidbody.angularVelocity = Vector3.zero;
        ballMovement.SetPosition(ballPos.position);
        ballAimer.SetDir(ballPos.forward);

        // Unfrozen first, so that the stop is announced to the listeners.
        if (ballMovement.IsBallFreezed)
        {
            ballMovement.FreezeBallState(false);
        }
        ballMovement.CurMovementState = BallMovement.MovementState.Stopped;

        isPushedFromCP = false;
        IsBallOnCP = true;

        ControlPoint.UseCPAnim(OnUseControlPointEnd);
    }

    private void OnUseControlPointEnd()
    {
        IsHoleUsing = false;
        UsedControlPointEvent?.Invoke();
    }

    /// <summary>
    /// A hole's own collider is its trigger; a saved hole switches it off, so only a hole not yet
    /// saved takes the ball. The ball is held still while in the hole.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        GolfHole golfHole = other.GetComponent<GolfHole>();
        if (golfHole == null)
        {
            return;
        }

        IsHoleUsing = true;
        ballMovement.myRigidbody.velocity = Vector3.zero;
        ballMovement.myRigidbody.angularVelocity = Vector3.zero;
        ballMovement.FreezeBallState(true);

        SetControlPoint(golfHole);

        if (golfHole.IsFinishHole)
        {
            golfHole.FinishAnim(OnFinishAnimEnd);
        }
        else
        {
            golfHole.SaveCPAnim(UseControlPoint);
        }
    }

    private void OnFinishAnimEnd()
    {
        FinishEvent?.Invoke();
    }

    private void OnBallPush(BallMovement pushedBall)
    {
        isPushedFromCP = IsBallOnCP;
    }

    /// <summary>
    /// The first stop after a shot from the control point leaves the ball somewhere else.
    /// </summary>
    private void OnBallChangeMoveState(BallMovement.MovementState movementState)
    {
        if (movementState == BallMovement.MovementState.Stopped && isPushedFromCP)
        {
            isPushedFromCP = false;
            IsBallOnCP = false;
        }
    }
}
