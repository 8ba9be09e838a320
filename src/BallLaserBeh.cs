/*
 * Runs a timed laser blow on the spawned ball. It damps the ball, kicks it upward and replaces
 * global gravity; after laserBlowDuration seconds it restores gravity and the ball's layer,
 * disables trailing reset points on the laser ray and resets the ball. Init must run first,
 * because it caches the ball's components and the gravity to restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallLaserBeh : MonoBehaviour, IInitializable, IRestartable 
{
    [SerializeField] 
    private float laserBlowDuration = 1.0f;
    [SerializeField, Range(0, 1)] 
    private float startSpeedPart = 0.5f;
    [SerializeField] 
    private float startYForce = 1.0f;
    /// <summary>
    /// Replaces Physics.gravity for the whole scene during the blow. The default points up (y =
    /// +3), so the ball drifts upward instead of falling.
    /// </summary>
    [SerializeField] 
    private Vector3 gravity = new Vector3(0, 3.0f, 0);

    private BallMovement ballMovement;
    private BallReseter ballReseter;
    private Vector3 startGravity;

    private Coroutine laserBlowCor;

    public float LaserBlowDuration => laserBlowDuration;
    public bool IsLaserBlowProcessing { get; private set; }
    public float LaserBlowProcessingTime { get; private set; }

    public static event Action LaserBlowStartEvent;
    public static event Action LaserBlowEndEvent;

    public void Init() 
    {
        ballMovement = BallSpawner.Ball.GetComponentInChildren<BallMovement>(true);
        ballReseter = BallSpawner.Ball.GetComponentInChildren<BallReseter>(true);
        // Captured once so that both the end of a blow and OnDestroy can put the global gravity
        // back.
        startGravity = Physics.gravity;
    }

    private void OnDestroy() 
    {
        Physics.gravity = startGravity;
    }

    public void LaserBlow() 
    {        
        // A call made while a blow is running is ignored, so the timer is never restarted or
        // doubled.
        if (!IsLaserBlowProcessing) 
        {
            laserBlowCor = StartCoroutine(LaserBlowProcessing());
        }
    }

    private IEnumerator LaserBlowProcessing() 
    {
        IsLaserBlowProcessing = true;
        LaserBlowProcessingTime = 0.0f;
        EnableLaserBlowPhysic();
        LaserBlowStartEvent?.Invoke();
        while (LaserBlowProcessingTime < laserBlowDuration)
        {
            LaserBlowProcessingTime += Time.deltaTime;
            yield return null;
        }
        StopLaserBlow();
    }

    private void StopLaserBlow() 
    {
        if (laserBlowCor != null)
        {
            StopCoroutine(laserBlowCor);
        }
        IsLaserBlowProcessing = false;
        LaserBlowProcessingTime = laserBlowDuration;
        DisableLaserBlowPhysic();
        LaserBlowEndEvent?.Invoke();
    }

    private void EnableLaserBlowPhysic() 
    {
        BallSpawner.Ball.layer = LayerMask.NameToLayer("BallNotTriggerable");

        // Moving is set before freezing, so it reaches the live state and raises the change event.
        // Once the ball is frozen, the setter would only store the value as the deferred state.
        ballMovement.CurMovementState = BallMovement.MovementState.Moving;
        ballMovement.FreezeBallState(true);

        // Example: with startSpeedPart 0.5, a velocity of (4, 0, 2) becomes (2, 0, 1).
        // VelocityChange then adds startYForce directly, ignoring mass, which gives (2, 1, 1).
        ballMovement.myRigidbody.velocity *= startSpeedPart;
        ballMovement.myRigidbody.angularVelocity *= startSpeedPart;
        ballMovement.myRigidbody.AddForce(Vector3.up * startYForce, ForceMode.VelocityChange);

        Physics.gravity = gravity;
    }

    private void DisableLaserBlowPhysic() 
    {
        if (BallSpawner.Ball == null) 
        {
            return;
        }

        BallSpawner.Ball.layer = LayerMask.NameToLayer("Ball");

        Physics.gravity = startGravity;

        List<BallResetPosition> posesOnLaserRay = LaserTrap.GetBallResetPosesOnLaserRay();
        // Walks the reset positions from the newest back and disables each one that lies on the
        // laser ray, stopping at the first one that does not.
        for (int i = ballReseter.resetPositions.Count - 1; i >= 0; i--) 
        {
            if (!posesOnLaserRay.Contains(ballReseter.resetPositions[i])) 
            {
                break;
            }
            ballReseter.resetPositions[i].DisablePos();
        }

        // If ResetToPos reports failure, the ball goes to a checkpoint or its start position
        // instead.
        if (!ballReseter.ResetToPos()) 
        {
            ballReseter.ResetToCPOrStartPos();
        }
    }

    public void Restart() 
    {
    }
}
