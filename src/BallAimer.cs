using UnityEngine;

/// <summary>
/// The direction the next shot goes: a yaw around the vertical axis, turned by the horizontal part
/// of the touch or mouse rotation. It also carries the aim object of the ball along.
/// </summary>
public class BallAimer : MonoBehaviour, IInitializable
{
    private float aimRotateAngle;
    private BallMovement ballMovement;

    /// <summary>
    /// The horizontal unit vector of the aim.
    /// </summary>
    public Vector3 AimDirection => Quaternion.Euler(0f, aimRotateAngle, 0f) * Vector3.forward;

    /// <summary>
    /// The aim's yaw in degrees, clockwise seen from above, 0 along the world's forward.
    /// </summary>
    public float AimRotateAngle => aimRotateAngle;

    private void Awake()
    {
        // The ball starts aimed the way it was spawned facing.
        aimRotateAngle = transform.eulerAngles.y;
    }

    public void Init()
    {
        ballMovement = GetComponent<BallMovement>();

        Telranex.Input.TouchRotateEvent += OnTouchRotate;
    }

    private void OnDestroy()
    {
        Telranex.Input.TouchRotateEvent -= OnTouchRotate;
    }

    /// <summary>
    /// The vertical part belongs to the camera.
    /// </summary>
    private void OnTouchRotate(Vector2 delta)
    {
        aimRotateAngle -= delta.x;
    }

    /// <summary>
    /// Aims along the direction flattened onto the ground; a vertical direction leaves the aim as
    /// it is.
    /// </summary>
    public void SetDir(Vector3 direction)
    {
        Vector3 horizontalDir = Vector3.ProjectOnPlane(direction, Vector3.up);
        if (horizontalDir != Vector3.zero)
        {
            aimRotateAngle = Quaternion.LookRotation(horizontalDir).eulerAngles.y;
        }
    }

    /// <summary>
    /// The ball is rolling or flying.
    /// </summary>
    public bool IsMovement()
    {
        return ballMovement.CurMovementState == BallMovement.MovementState.Moving;
    }

    private void LateUpdate()
    {
        if (BallSpawner.BallAim != null)
        {
            BallSpawner.BallAim.transform.position = transform.position;
            BallSpawner.BallAim.transform.rotation = Quaternion.Euler(0f, aimRotateAngle, 0f);
        }
    }
}
