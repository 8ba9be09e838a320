/*
 * Moves a trap block along a waypoint route driven by the shared network clock, so each client
 * works out the block's pose from time alone. Start waits until the client is in a room and then
 * runs Init. Init builds the RouteSolver first, because the child LaserTraps it then initializes
 * read that solver, and snaps the block to its route pose. FixedUpdate sets the rigidbody velocity
 * from the route on every physics step. Every syncTime seconds it may also add a temporary
 * correction velocity that closes any drift. OnApplicationPause snaps the block straight back to
 * its route when the app resumes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telranex;

public class BlockTrap : MonoBehaviour
{
    public double Timer
    {
        get { return timer; }
    }

    /// <summary>
    /// Route speed below which a drift correction may be applied.
    /// </summary>
    [SerializeField]
    private float speedForSync = 0.1f;
    public List<Waypoint> waypoints;
    public RouteSolver routeSolver;
    public float waitAfterStart;
    public double syncTime;
    private double syncTimer;
    /// <summary>
    /// waitForSync starts at 5, so with the default limit of 5 the first sync check is not held
    /// back by route speed.
    /// </summary>
    public double syncTimeLimit = 5f;
    private double waitForSync = 5f;

    private double timer;
    private float startTime;
    /// <summary>
    /// Added to the route velocity while correctionTime stays above zero.
    /// </summary>
    Vector3 correctionVelocity = Vector3.zero;
    double correctionTime = 0;

    private BlockTrapTransform trapTransform;
    Vector3 startEulersOffset;


    bool isInited;
    // Use this for initialization
    void Start()
    {
        if (PhotonNetwork.inRoom)
        {
            OnJoinRoom(NetworkManager.JoinRoomType.Join);
        }
        else
        {
            NetworkManager.JoinRoomEvent += OnJoinRoom;
        }
    }

    void Init()
    {
        trapTransform = GetComponentInChildren<BlockTrapTransform>();
        routeSolver = new RouteSolver(trapTransform.transform, waypoints.OfType<IWaypoint>().ToList());

        LaserTrap[] laserTraps = GetComponentsInChildren<LaserTrap>(true);
        foreach (LaserTrap laserTrap in laserTraps)
        {
            laserTrap.Init();
        }

        // The route is evaluated at network time shifted by waitAfterStart, and FixedUpdate uses
        // the same shift.
        timer = NetworkTimer.Instance.GetTime() + waitAfterStart;
        syncTimer = timer + syncTime;

        // The block's authored rotation; route rotations are added on top of it.
        startEulersOffset = trapTransform.transform.localEulerAngles;

        //Выставляем стартовую позицию блоку в (0,0,0) относительно блока
        trapTransform.transform.localPosition = routeSolver.GetLocalPositionByTime(timer);
        trapTransform.transform.localPosition += trapTransform.waypointsOffset;
        trapTransform.myRigidbody.velocity = routeSolver.GetSpeedByTime(timer);
        trapTransform.transform.localEulerAngles = startEulersOffset + routeSolver.GetRotByTime(timer);
        trapTransform.myRigidbody.angularVelocity = routeSolver.GetAngularSpeedByTime(timer);

        isInited = true;
    }

    void OnDestroy()
    {
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
    }

    void OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        if (!isInited)
        {
            Init();
        }
    }

    void FixedUpdate()
    {
        timer = NetworkTimer.Instance.GetTime() + waitAfterStart;
        if (routeSolver != null)
        {
            //время сброса корректировки позиций
            if (syncTimer <= timer)
            {
                // Any pending correction is dropped each time the sync time arrives, even when no
                // new one is computed.
                correctionVelocity = Vector3.zero;
                correctionTime = 0;

                // A sync happens when the route is nearly still, or when waitForSync has reached
                // the limit. A fast block is therefore still corrected within roughly
                // syncTimeLimit seconds of its last sync.
                if (routeSolver.GetSpeedByTime(timer).magnitude < speedForSync || waitForSync >= syncTimeLimit)
                {
                    // The block is placed on its route pose only to read that pose in world space,
                    // and is then put back. The gap is closed by velocity, with no visible jump.
                    Vector3 curPos = trapTransform.transform.position;

                    //Выставляем стартовую позицию блоку в (0,0,0) относительно блока
                    trapTransform.transform.localPosition = routeSolver.GetLocalPositionByTime(timer) + trapTransform.waypointsOffset;
                    Vector3 correctPos = trapTransform.transform.position;

                    //В позуции которую хотел получить
                    trapTransform.transform.position = curPos;


                    correctionTime = syncTime;
                    // Spreads the gap over syncTime. For example, a gap of (1,0,0) with syncTime
                    // 0.5 gives (2,0,0), added for 0.5 s, which is 25 steps of 0.02 s.
                    correctionVelocity = (correctPos - curPos) / System.Convert.ToSingle(correctionTime);

                    // Rotation is snapped, not smoothed like position.
                    trapTransform.transform.localEulerAngles = startEulersOffset + routeSolver.GetRotByTime(timer);

                    syncTimer = timer + syncTime;
                    waitForSync = 0;
                }
            }
            // Counts time since the last sync, so the limit check above can force one.
            waitForSync += Time.fixedDeltaTime;

            Vector3 velocity = routeSolver.GetSpeedByTime(timer);
            if (correctionTime > 0)
            {
                velocity += correctionVelocity;
                correctionTime -= Time.fixedDeltaTime;
            }

            trapTransform.myRigidbody.velocity = velocity;

            Vector3 angularVelocity = routeSolver.GetAngularSpeedByTime(timer);
            // While the route has no yaw speed, rotation is frozen and set to the route angle, so
            // contacts cannot spin the block. It is unfrozen once the route turns again.
            if (angularVelocity.y == 0 && !trapTransform.myRigidbody.freezeRotation)
            {
                trapTransform.myRigidbody.freezeRotation = true;
                trapTransform.transform.localEulerAngles = startEulersOffset + routeSolver.GetRotByTime(timer);
            }
            else if (angularVelocity.y != 0 && trapTransform.myRigidbody.freezeRotation)
            {
                trapTransform.myRigidbody.freezeRotation = false;
            }

            float direction = Mathf.Sign(angularVelocity.y);
            // Only the sign of the route's y speed is kept. The full magnitude is applied about
            // the parent's up axis.
            trapTransform.myRigidbody.angularVelocity = transform.up * angularVelocity.magnitude * direction;
        }
    }


    void OnApplicationPause(bool pause)
    {
        if (!pause && isInited)
        {
            // After a resume, network time may have moved far ahead, so the block is snapped to
            // its route pose and any pending correction is cleared.
            timer = NetworkTimer.Instance.GetTime() + waitAfterStart;

            //Выставляем стартовую позицию блоку в (0,0,0) относительно блока
            trapTransform.transform.localPosition = routeSolver.GetLocalPositionByTime(timer) + trapTransform.waypointsOffset;
            trapTransform.transform.localEulerAngles = startEulersOffset + routeSolver.GetRotByTime(timer);
            correctionVelocity = Vector3.zero;
            correctionTime = 0;

        }
    }
}
