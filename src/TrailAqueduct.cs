/*
 * Turns its trail off when the ball stops and back on when rotation by move direction is enabled,
 * acting only when this client owns the trail's photon view. Start subscribes to both static
 * events and, if a ball exists, applies its current movement state at once.
 */
using UnityEngine;

public class TrailAqueduct : MonoBehaviour
{
    private BallSkinTrail ballSkinTrail;

    private void Start()
    {
        ballSkinTrail = GetComponent<BallSkinTrail>();

        BallSkinTransform.EnableRotByMoveDirEvent += OnEnableRotByMoveDir;
        BallMovement.ChangeMoveStateEvent += OnChangeMoveState;
        if (BallSpawner.Ball != null)
        {
            BallMovement ballMovement = BallSpawner.Ball.GetComponent<BallMovement>();
            OnChangeMoveState(ballMovement.CurMovementState);
        }
    }

    private void OnDestroy()
    {
        BallSkinTransform.EnableRotByMoveDirEvent -= OnEnableRotByMoveDir;
        BallMovement.ChangeMoveStateEvent -= OnChangeMoveState;
        if (ballSkinTrail != null)
        {
            // On destroy the trail is switched back on with this component as the source, so it is
            // not left hidden.
            ballSkinTrail.SwitchTrailState(this, true);
        }
    }

    private void OnEnableRotByMoveDir()
    {
        if (ballSkinTrail.photonView.isMine)
        {
            ballSkinTrail.SwitchTrailState(this, true);
        }
    }

    private void OnChangeMoveState(BallMovement.MovementState movementState)
    {
        // Other movement states do nothing here; only the rotation event turns the trail back on.
        if (movementState == BallMovement.MovementState.Stopped && ballSkinTrail.photonView.isMine)
        {
            ballSkinTrail.SwitchTrailState(this, false);
        }
    }
}
