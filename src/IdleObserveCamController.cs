/*
 * Picks a point to watch a ball from and eases the TrackingCamera toward that point while keeping
 * it aimed at the ball. The point is a blend of the child objects under the object tagged
 * "ObserveCamPoses", with the nearest children weighted most. It can then be nudged toward a
 * preferred elevation and distance. The singleton Instance finds the component and runs Init on
 * first access. ChangeObserveTarget cycles through BallSkinTransform.instances and snaps the
 * camera with InstantMoveCamPos, and LateUpdate follows smoothly after that. The observePoses
 * list, curObservePos and the ballOutStart timer are shared across frames by UpdateObservePos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IdleObserveCamController : CamControllerBase
{
    /// <summary>
    /// Cached on the first Instance read, so Init runs only once per cached object.
    /// </summary>
    private static IdleObserveCamController instance;

    public static IdleObserveCamController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<IdleObserveCamController>();
                instance.Init();
            }

            return instance;
        }
    }

    /// <summary>
    /// The ball being watched; only ChangeObserveTarget assigns it.
    /// </summary>
    public BallSkinTransform Target { get; private set; }

    /// <summary>
    /// Multiplied by Time.deltaTime to give LateUpdate's position lerp fraction per frame, e.g. 1.5
    /// at 60 fps is 0.025 of the remaining gap.
    /// </summary>
    [SerializeField]
    private float moveSpeed = 1.5f;

    [SerializeField]
    private float rotSpeed = 1.0f;

    /// <summary>
    /// Applied after the weights are rescaled so the largest equals maxMixedPosPart; with 1 and 2
    /// the nearest point adds twice its offset from the origin.
    /// </summary>
    [SerializeField]
    private float mixedPosMultiplier = 2f;

    /// <summary>
    /// Exponent on each point's normalized weight; larger values push more of the blend onto the
    /// nearest points.
    /// </summary>
    [SerializeField]
    private float mixedPow = 2f;

    [SerializeField, Header("Макс. вклад каждой точки")]
    private float maxMixedPosPart = 1.0f;

    /// <summary>
    /// Lerp fraction from this controller's transform toward the ball that gives the gravity center
    /// when the magnet algorithm is on.
    /// </summary>
    [Range(0f, 1f)]
    [SerializeField]
    private float camGravityProportion = 0.7f;

    /// <summary>
    /// Number of lerp steps InstantMoveCamPos runs to settle the camera in one call.
    /// </summary>
    [SerializeField]
    private int instantMoveIterations = 10;

    /// <summary>
    /// Seconds that must pass after the last frame in which the ball moved away from the points
    /// before the blended position is recomputed.
    /// </summary>
    [SerializeField]
    private float ballOutTimer = 0.7f;

    /// <summary>
    /// When true, the gravity center and blend origin come from this transform; when false, both
    /// are the ball's position.
    /// </summary>
    [SerializeField]
    private bool useMagnetAlgorithm = true;

    [SerializeField]
    private bool usePreferablePos = true;

    // отклонение от горизонтальной плоскости (по оси из ворот в мяч)
    [SerializeField]
    private float preferableCamToTargetAngle = 30f;

    /// <summary>
    /// Largest step, in degrees, that one update may move the elevation angle toward
    /// preferableCamToTargetAngle.
    /// </summary>
    [SerializeField]
    private float correctionAngle = 5f;

    [SerializeField]
    private float preferableCamToTargetDist = 10f;

    /// <summary>
    /// Largest step that one update may move the camera-to-ball distance toward
    /// preferableCamToTargetDist.
    /// </summary>
    [SerializeField]
    private float correctionDist = 5f;

    /// <summary>
    /// Per-point working data, overwritten on every UpdateObservePos pass.
    /// </summary>
    private class ObservePos
    {
        public GameObject gameObject;
        /// <summary>
        /// Distance from the previous pass, compared with the new one to detect the ball moving
        /// away; 0 means not yet measured.
        /// </summary>
        public float distanceToTarget;
        public float distanceToGravityCenter;
        /// <summary>
        /// First holds maxDist divided by this point's distance, so the farthest point gets 1; then
        /// it is divided by the sum of all such values.
        /// </summary>
        public float normalizedDistance;
        /// <summary>
        /// Final multiplier on this point's offset from the blend origin.
        /// </summary>
        public float contributionPart;
    }

    private List<ObservePos> observePoses = new List<ObservePos>();

    private GameObject observePosesParent;

    /// <summary>
    /// Time of the last frame in which the ball moved away; this gates recomputation together with
    /// ballOutTimer.
    /// </summary>
    private float ballOutStart;

    /// <summary>
    /// Position handed to TrackingCamera.UpdateCamPos as the camera goal.
    /// </summary>
    private Vector3 curObservePos;


    private void Init()
    {
        observePosesParent = GameObject.FindWithTag("ObserveCamPoses");

        // With no parent or no children the list stays empty, and UpdateObservePos returns early
        // for a missing parent or an empty list.
        if (observePosesParent == null || observePosesParent.transform.childCount == 0)
        {
            return;
        }

        // Each child of the tagged parent becomes one point, in child order.
        observePoses = new List<ObservePos>();

        for (int i = 0; i < observePosesParent.transform.childCount; i++)
        {
            ObservePos curPos = new ObservePos();
            curPos.gameObject = observePosesParent.transform.GetChild(i).gameObject;
            observePoses.Add(curPos);
        }

        // Back-dated by ballOutTimer so the wait counts as already over on the first update.
        ballOutStart = Time.realtimeSinceStartup - ballOutTimer;
    }

    /// <summary>
    /// Lerp fractions run 0, 1/n, … (n−1)/n; with 10 iterations they are 0, 0.1 … 0.9, so the
    /// camera ends close to the goal but never exactly on it. The ball does not move between
    /// iterations, so every pass after the first sees no change in distance and recomputes the
    /// blend.
    /// </summary>
    public override void InstantMoveCamPos()
    {
        if (IsTargetValid())
        {
            for (int i = 0; i < instantMoveIterations; i++)
            {
                var lerpParam = 1.0f * i / instantMoveIterations;

                UpdateObservePos();
                TrackingCamera.Instance.UpdateCamPos(lerpParam, lerpParam, curObservePos, Target.transform.position);
            }
        }
    }

    /// <summary>
    /// Turns the camera on, then selects the next target, which also snaps the camera to it.
    /// </summary>
    protected override void EnableCam()
    {
        TrackingCamera.Instance.EnableCam();
        ChangeObserveTarget();
    }

    protected override void DisableCam()
    {
        TrackingCamera.Instance.DisableCam();
    }

    /// <summary>
    /// Backup objects and finished players are skipped; if nothing is left, the full instance list
    /// is used. With three balls and Target at index 2, next gives 3 and wraps to 0, while previous
    /// from index 0 gives −1 and wraps to 2. If Target is null the index starts at 0, so next
    /// selects index 1. If Target is not in the list, IndexOf gives −1, so next selects index 0.
    /// </summary>
    public void ChangeObserveTarget(bool next = true)
    {
        var filteredPlayers = BallSkinTransform.instances.FindAll(x => !x.IsBackupObj && !PlayerStatsManager.Instance.IsPlayerFinished(x.photonView.owner));

        if (filteredPlayers.Count == 0)
        {
            filteredPlayers = BallSkinTransform.instances;
        }

        if (filteredPlayers.Count > 0)
        {
            // A single candidate that is already the target needs no switch and no snap.
            if (filteredPlayers.Count == 1 && filteredPlayers[0] == Target)
            {
                return;
            }

            int index = Target != null ? filteredPlayers.IndexOf(Target) : 0;

            if (next)
            {
                index++;
            }
            else
            {
                index--;
            }

            if (index >= filteredPlayers.Count)
            {
                index = 0;
            }
            else if (index < 0)
            {
                index = filteredPlayers.Count - 1;
            }

            Target = filteredPlayers[index];
            InstantMoveCamPos();
        }
    }

    /// <summary>
    /// Also rejects a target whose photonView has no owner, before checking the owner's finished
    /// state.
    /// </summary>
    public bool IsTargetValid()
    {
        return Target != null && Target.photonView.owner != null && !PlayerStatsManager.Instance.IsPlayerFinished(Target.photonView.owner);
    }

    /// <summary>
    /// Lerp fractions scale with deltaTime, so the easing speed stays about the same at any frame
    /// rate.
    /// </summary>
    void LateUpdate()
    {
        if (IsControllerEnabled && IsTargetValid())
        {
            UpdateObservePos();
            TrackingCamera.Instance.UpdateCamPos(moveSpeed * Time.deltaTime, rotSpeed * Time.deltaTime, curObservePos, Target.transform.position);
        }
    }

    void FixedUpdate()
    {
    }

    /// <summary>
    /// Rebuilds the point list if the child count changed, then measures whether the ball is moving
    /// away. If it is, the goal becomes this transform's position. Otherwise the goal is recomputed
    /// as a weighted blend, optionally corrected for angle and distance, and stored in
    /// curObservePos.
    /// </summary>
    private void UpdateObservePos()
    {
        if (observePosesParent == null)
        {
            return;
        }

        // A rebuild resets every distanceToTarget to 0, so the first pass afterwards reports no
        // movement.
        if (observePoses.Count != observePosesParent.transform.childCount)
        {
            observePoses = new List<ObservePos>();

            for (int i = 0; i < observePosesParent.transform.childCount; i++)
            {
                ObservePos curPos = new ObservePos();
                curPos.gameObject = observePosesParent.transform.GetChild(i).gameObject;
                observePoses.Add(curPos);
            }
        }

        if (observePoses.Count == 0)
        {
            return;
        }

        bool anyMovedAway = false;
        bool anyMovedCloser = false;
        // A distance must grow by more than this, after Cutoff(3), to count as moving away; any
        // decrease counts as moving closer.
        float cutOffValue = 0.001f;

        foreach (var curPos in observePoses)
        {
            var oldValue = curPos.distanceToTarget;
            var newValue = Vector3.Distance(curPos.gameObject.transform.position, Target.transform.position);
            curPos.distanceToTarget = newValue;

            // Points still at 0 were never measured and take no part in the vote.
            if (oldValue != 0)
            {
                if (oldValue < newValue && (newValue - oldValue).Cutoff(3) > cutOffValue)
                {
                    anyMovedAway = true;
                }
                else if (oldValue > newValue)
                {
                    anyMovedCloser = true;
                }
            }
        }

        // Recompute unless at least one point saw the ball move away and none saw it come closer.
        if (!anyMovedAway || anyMovedCloser)
        {
            if (Time.realtimeSinceStartup > ballOutStart + ballOutTimer)
            {
                Vector3 gravityCenter = Vector3.Lerp(this.transform.position, Target.transform.position, camGravityProportion);

                if (useMagnetAlgorithm)
                {
                    gravityCenter = Vector3.Lerp(this.transform.position, Target.transform.position, camGravityProportion);
                }
                else
                {
                    gravityCenter = Target.transform.position;
                }

                // Example with distances 2, 4 and 8: maxDist is 8, giving 4, 2 and 1; dividing by
                // the sum 7 gives 0.571, 0.286 and 0.143.
                observePoses.ForEach(x => x.distanceToGravityCenter = Vector3.Distance(x.gameObject.transform.position, gravityCenter));

                var maxDist = observePoses.Max(x => x.distanceToGravityCenter);

                foreach (var curPos in observePoses)
                {
                    curPos.normalizedDistance = maxDist / curPos.distanceToGravityCenter;
                }

                var normalSum = observePoses.Sum(x => x.normalizedDistance);

                foreach (var curPos in observePoses)
                {
                    curPos.normalizedDistance /= normalSum;
                }

                foreach (var curPos in observePoses)
                {
                    // Continuing the example with mixedPow 2: 0.327, 0.082 and 0.020.
                    var curResultParam = Mathf.Pow(curPos.normalizedDistance, mixedPow);
                    curPos.contributionPart = curResultParam;
                }

                var maxContributionPart = observePoses.Max(x => x.contributionPart);

                // Divides by the largest weight so the top point gets exactly maxMixedPosPart; the
                // example becomes 1, 0.25 and 0.0625, then 2, 0.5 and 0.125 after the ×2
                // multiplier.
                var divider = maxContributionPart / maxMixedPosPart;
                observePoses.ForEach(x => x.contributionPart /= divider);
                observePoses.ForEach(x => x.contributionPart *= mixedPosMultiplier);

                Vector3 origin = Vector3.zero;

                if (useMagnetAlgorithm)
                {
                    origin = transform.position;
                }
                else
                {
                    origin = Target.transform.position;
                }

                // The weights do not sum to 1, so the blend can reach past the points. It is the
                // origin plus each point's offset from the origin times its weight.
                Vector3 mixedPos = origin;

                foreach (var curPos in observePoses)
                {
                    var addVector = (curPos.gameObject.transform.position - origin) * curPos.contributionPart;

                    int vectorIndex = observePoses.IndexOf(curPos);
                    // Editor-only line for each point's added vector, coloured by its index and
                    // lasting one frame.
                    Debug.DrawLine(origin, origin + addVector, new Color((float)vectorIndex / observePoses.Count, 1, 0), Time.deltaTime);

                    mixedPos += addVector;
                }

                if (usePreferablePos)
                {
                    var toTargetVector = Target.transform.position - mixedPos;

                    // The horizontal part of the look vector, so the angle below is the elevation
                    // of the look from the blend to the ball.
                    var direction = Vector3.ProjectOnPlane(toTargetVector, Vector3.up);
                    
                    var angle = Vector3.Angle(direction, toTargetVector);

                    float correctedAngle = angle;

                    // Moves the angle by at most correctionAngle toward the preferred value
                    // without passing it: 50° with a target of 30° and a step of 5° gives 45°, and
                    // 28° gives 30°.
                    if (angle > preferableCamToTargetAngle)
                    {
                        correctedAngle = Mathf.Clamp(angle - correctionAngle, preferableCamToTargetAngle, angle);
                    }
                    else if (angle < preferableCamToTargetAngle)
                    {
                        correctedAngle = Mathf.Clamp(angle + correctionAngle, angle, preferableCamToTargetAngle);
                    }


                    var height = (mixedPos.y - Target.transform.position.y);

                    // Keeps the height above the ball and sets the horizontal distance so the
                    // elevation matches; a height of 5 at 45° gives a distance of 5.
                    float distFromCenter = height / Mathf.Tan(correctedAngle * Mathf.Deg2Rad);

                    mixedPos = Target.transform.position - direction.normalized * distFromCenter + Vector3.up * height;

                    var toTargetNewVector = Target.transform.position - mixedPos;

                    var newDist = toTargetNewVector.magnitude;

                    float correctedDist = newDist;

                    // Same bounded step for distance: 20 with a target of 10 and a step of 5 gives
                    // 15, and 8 gives 10.
                    if (newDist > preferableCamToTargetDist)
                    {
                        correctedDist = Mathf.Clamp(newDist - correctionDist, preferableCamToTargetDist, newDist);
                    }
                    else if (newDist < preferableCamToTargetDist)
                    {
                        correctedDist = Mathf.Clamp(newDist + correctionDist, newDist, preferableCamToTargetDist);
                    }

                    mixedPos = Target.transform.position - toTargetNewVector.normalized * correctedDist;
                }

                curObservePos = mixedPos;
            }
        }
        else
        {
            // Ball moving away: restart the wait, and hold the goal at this controller's own
            // position.
            ballOutStart = Time.realtimeSinceStartup;
            curObservePos = transform.position;
        }
    }
}
