/*
 * Spectator camera that orbits a watched ball through DirCamera, with touch input for rotation and
 * zoom and speed settings read from DirCamController. Instance finds the component on first
 * access, and Init subscribes to input events that OnDestroy removes. Each Update eases the camera
 * around the target. When the ball has stopped, or the target has just changed, and
 * OnTargetTriggered has reported an obstacle nearby, it checks the line of sight and swings the
 * camera around the ball to a clear spot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MovableObserveCamController : CamControllerBase
{
    private static MovableObserveCamController instance;

    /// <summary>
    /// Its BallMovement classifies the target's per-frame displacement as stopped or moving.
    /// </summary>
    [SerializeField]
    private GameObject ballPrefab;
    private BallMovement ballMovement;

    private BallAimer ballAimer;

    public static MovableObserveCamController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<MovableObserveCamController>();
                instance.Init();
            }

            return instance;
        }
    }

    private DirCamera dirCam => DirCamera.Instance;

    public BallSkinTransform Target { get; private set; }

    /// <summary>
    /// Set by OnTargetTriggered; obstacle avoidance runs only while it is true.
    /// </summary>
    public bool avoidObstacleEnabled;

    /// <summary>
    /// Forces one obstacle check on the first Update after a target switch, even if the ball is
    /// moving.
    /// </summary>
    private bool isObserveTargetChanged;
    private Vector3 targetPrevPos;

    /// <summary>
    /// Yaw, in degrees, passed to DirCamera; touch drags change it and obstacle avoidance replaces
    /// it.
    /// </summary>
    private float horizontalRotAngle;

    private void Init()
    {
        ballMovement = ballPrefab.GetComponent<BallMovement>();
        ballAimer = ballPrefab.GetComponent<BallAimer>();

        Telranex.Input.TouchRotateEvent += OnTouchRotate;
        Telranex.Input.SendZoomDeltaEvent += OnSendZoomDelta;
    }

    void OnDestroy()
    {
        Telranex.Input.TouchRotateEvent -= OnTouchRotate;
        Telranex.Input.SendZoomDeltaEvent -= OnSendZoomDelta;
    }

    protected override void EnableCam()
    {
        dirCam.EnableCam();
        NextObserveTarget();
    }

    protected override void DisableCam()
    {
        dirCam.DisableCam();
    }

    /// <summary>
    /// Snaps to the target with full lerps, then runs one Update so the obstacle check can run
    /// immediately. Target must already be set.
    /// </summary>
    public override void InstantMoveCamPos()
    {
        dirCam.UpdateCamPos(1, 1, Target.transform.position, horizontalRotAngle);
        Update();
    }

    private void OnTouchRotate(Vector2 delta)
    {
        if (IsControllerEnabled)
        {
            dirCam.AddVerticalRot(delta.y * DirCamController.Instance.vertRotSpeed);
            // Horizontal drag changes the yaw directly with no speed factor, unlike vertical drag
            // and zoom.
            horizontalRotAngle -= delta.x;
        }
    }

    private void OnSendZoomDelta(float delta)
    {
        if (IsControllerEnabled)
        {
            dirCam.AddCamZoom(delta * DirCamController.Instance.zoomSpeed);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (IsControllerEnabled && IsTargetValid())
        {
            // Movement of the target since the last Update, used to tell whether it has stopped.
            Vector3 diff = targetPrevPos - Target.transform.position;

            dirCam.UpdateCamPos(DirCamController.Instance.moveSpeed * Time.deltaTime, DirCamController.Instance.rotLerpSpeed * Time.deltaTime, Target.transform.position, horizontalRotAngle);

            if (ballMovement.CalcMovState(diff.magnitude) == BallMovement.MovementState.Stopped || isObserveTargetChanged)
            {
                if (avoidObstacleEnabled && CheckObstacle(transform.position, Target.transform.position))
                {
                    // Searches around the ball at the same height for a position with no blocked
                    // view.
                    var newPos = GetCorrectCameraPosition(transform.position, Target.transform.position, DirCamController.Instance.newCamPointsCount);

                    var direction = Vector3.ProjectOnPlane(Target.transform.position - newPos, Vector3.up);

                    // The yaw of the look from the free spot to the ball, as BallAimer.SetDir takes
                    // it, so a spot on either side keeps its side.
                    horizontalRotAngle = Quaternion.LookRotation(direction).eulerAngles.y;

                    dirCam.UpdateCamPos(1, 1, Target.transform.position, horizontalRotAngle);
                }
            }

            // Recorded only while the controller is active, so the first diff after re-enabling
            // can span a long time.
            targetPrevPos = Target.transform.position;
            isObserveTargetChanged = false;
        }
    }

    /// <summary>
    /// Always advances forward using a modulo. With three players and Target at index 2, 3 % 3
    /// gives 0; a null Target gives 1 % count; a Target not in the list gives index 0. There is no
    /// early return, so even a single player re-snaps and triggers a fresh obstacle check.
    /// </summary>
    public void NextObserveTarget()
    {
        var filteredPlayers = BallSkinTransform.instances.FindAll(x => !x.IsBackupObj && !PlayerStatsManager.Instance.IsPlayerFinished(x.photonView.owner));

        if (filteredPlayers.Count == 0)
        {
            filteredPlayers = BallSkinTransform.instances;
        }

        if (filteredPlayers.Count > 0)
        {
            int index = Target != null ? filteredPlayers.IndexOf(Target) : 0;

            index++;

            Target = filteredPlayers[index % filteredPlayers.Count];
            isObserveTargetChanged = true;
            InstantMoveCamPos();
        }
    }

    /// <summary>
    /// Does not check for a null owner, unlike the idle controller's version.
    /// </summary>
    public bool IsTargetValid()
    {
        return Target != null && !PlayerStatsManager.Instance.IsPlayerFinished(Target.photonView.owner);
    }

    public void OnTargetTriggered(List<Collider> curTriggersHit)
    {
        // A collider counts if its layer bit is set in obstacleMask, e.g. layer 8 is bit value
        // 256.
        avoidObstacleEnabled = curTriggersHit.Any(x => ((1 << x.gameObject.layer) & DirCamController.Instance.obstacleMask.value) != 0);
    }

    /// <summary>
    /// Casts from a point raised by offset above the ball toward the camera. On a hit, it casts
    /// back from the camera and measures how far from the camera the first obstacle lies. The view
    /// counts as blocked only if that distance is below minVectorLengthHit, e.g. 0.5 against a
    /// minimum of 1 is blocked and 3 is not. If the reverse cast hits nothing, the distance stays
    /// 0.
    /// </summary>
    private bool CheckObstacle(Vector3 cameraPosition, Vector3 ballPosition)
    {
        ballPosition = new Vector3(ballPosition.x, ballPosition.y + DirCamController.Instance.offset, ballPosition.z);

        Vector3 ballToCam = cameraPosition - ballPosition;

        RaycastHit hit;

        if (Physics.Raycast(new Ray(ballPosition, ballToCam), out hit, ballToCam.magnitude, DirCamController.Instance.obstacleMask) == true)
        {
            Vector3 camToOutRay = ballPosition - cameraPosition;

            float raycastHitDistance = 0;

            if (Physics.Raycast(cameraPosition, camToOutRay, out hit, camToOutRay.magnitude, DirCamController.Instance.obstacleMask) == true)
            {
                raycastHitDistance = (hit.point - cameraPosition).magnitude;
            }

            if (raycastHitDistance >= DirCamController.Instance.minVectorLengthHit)
            {
                return false;
            }

            return true;
        }
        return false;
    }

    Vector3 GetCorrectCameraPosition(Vector3 currentCameraPosition, Vector3 ballPosition, float pointsCount)
    {
        if (DirCamController.Instance.useMostRemotePoint)
        {
            // For any point count this equals 180°, the spot opposite the current one.
            float remoteAngle = 360f / pointsCount * (pointsCount / 2f);

            var ballToCam = currentCameraPosition - ballPosition;

            var localPoint = new Vector2(ballToCam.x, ballToCam.z);
            var vectorRot = localPoint.Rotate(remoteAngle);

            Vector3 newPos = new Vector3(vectorRot.x, ballToCam.y, vectorRot.y) + ballPosition;

            if (CheckObstacle(newPos, ballPosition) == false)
            {
                Debug.DrawLine(newPos, ballPosition, Color.black, 5f);
                return newPos;
            }

            // If the opposite spot is also blocked, the circular search starts from it.
            currentCameraPosition = newPos;
        }

        // Steps of 360/n around the ball, e.g. 45° for 8 points, and returns the first clear spot.
        // If none is clear, it returns the starting position.
        float angle = 360f / pointsCount;
        var curVector = currentCameraPosition - ballPosition;

        var curVectorLocal = new Vector2(curVector.x, curVector.z);

        for (int i = 0; i < pointsCount; i++)
        {
            curVectorLocal = curVectorLocal.Rotate(angle);
            Vector3 newPos = new Vector3(curVectorLocal.x, curVector.y, curVectorLocal.y) + ballPosition;

            if (CheckObstacle(newPos, ballPosition) == false)
            {
                Debug.DrawLine(newPos, ballPosition, Color.black, 5f);
                return newPos;
            }
        }

        return currentCameraPosition;
    }
}
