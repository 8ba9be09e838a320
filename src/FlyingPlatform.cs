/*
 * Moves a platform along its waypoints on a clock shared across the network. Once the client is in
 * a Photon room, Init builds a RouteSolver and seeds a local clock from NetworkTimer. FixedUpdate
 * advances that clock by the physics step and places the platform at the route position for that
 * time. Every syncTime seconds the clock snaps back to network time, but only while the platform
 * is slower than speedForSync or has waited syncTimeLimit seconds, so the jump mostly happens at
 * low speed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class FlyingPlatform : MonoBehaviour
{
    private static List<FlyingPlatform> instances;
    /// <summary>
    /// Built on first access from the platforms present at that moment, and not refreshed
    /// afterwards.
    /// </summary>
    public static List<FlyingPlatform> Instances
    {
        get
        {
            if(instances == null)
            {
                instances = new List<FlyingPlatform>(FindObjectsOfType<FlyingPlatform>());
            }
            return instances;
        }
    }

    [SerializeField]
    private List<Telranex.Waypoint> waypoints;
    [SerializeField]
    private float speedForSync = 0.5f;
    [SerializeField]
    private float acceleration = 0.5f;
    public double syncTime = 5.0;
    public double syncTimeLimit = 5.0;

    private Telranex.RouteSolver routeSolver;
    private double waitForSync;
    private double syncTimer;
    private double timer;
    private bool isInited;

    private void Start()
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

    private void Init()
    {
        routeSolver = new Telranex.RouteSolver(transform, waypoints.OfType<Telranex.IWaypoint>().ToList(), acceleration);
        timer = NetworkTimer.Instance.GetTime();

        isInited = true;
    }

    private void OnDestroy()
    {
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
    }

    private void OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        if (isInited == false)
        {
            Init();
        }
    }
    
    private void FixedUpdate()
    {
        if (routeSolver != null)
        {
            timer += Time.fixedDeltaTime;
            // syncTimer starts at 0, so the first physics step already checks whether a sync is
            // possible.
            if (syncTimer <= timer)
            {
                if (routeSolver.GetSpeedByTime(timer).magnitude < speedForSync || waitForSync >= syncTimeLimit)
                {
                    Sync();
                }
                else
                {
                    // Time spent deferring a sync adds up; once it reaches syncTimeLimit, the sync
                    // happens at any speed.
                    waitForSync += Time.fixedDeltaTime;
                }
            }

            transform.localPosition = routeSolver.GetLocalPositionByTime(timer);
        }
    }

    /// <summary>
    /// The local clock only advances in FixedUpdate, so after resuming it is resynced at once.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause == false)
        {
            Sync();
        }
    }

    /// <summary>
    /// The next check is scheduled from the local clock before that clock is replaced: with timer
    /// 10 and syncTime 5, the next sync is tried once the reloaded clock reaches 15.
    /// </summary>
    private void Sync()
    {
        waitForSync = 0;
        syncTimer = timer + syncTime;
        timer = NetworkTimer.Instance.GetTime();
    }
}
