/*
 * Laser beams mounted on a BlockTrap. Each beam turns on or off according to the block's current
 * route waypoint, and while on it periodically sphere-casts along itself to hit the ball. Init is
 * called from BlockTrap.Init and registers the laser in a static list. It also builds a mask that
 * includes the Ball layer and one that excludes it, borrows the block's RouteSolver and reparents
 * the laser under the moving block. FixedUpdate finds the route waypoint for the current network
 * time and uses its index to pick a LaserWaypoint, so the waypoints list must run parallel to the
 * block's waypoints. GetBallResetPosesOnLaserRay gathers reset positions lying on any beam ahead
 * of its first other collider.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Telranex;

public class LaserTrap : MonoBehaviour
{
    [SerializeField]
    private float radius = 0.5f;
    [SerializeField]
    private float castFrequency = 0.1f;

    private BlockTrap blockTrap;
    private RouteSolver routeSolver;
    private LineRenderer myLineRenderer;
    private BallLaserBeh ballLaserBeh;
    [SerializeField]
    private float length;
    private float castCooldown;
    private LayerMask colliderMaskWithBall;
    [SerializeField]
    private LayerMask colliderMask;

    /// <summary>
    /// One entry per block waypoint, in the same order; each entry says whether the beam fires
    /// while moving from that waypoint or waiting at it.
    /// </summary>
    public List<LaserWaypoint> waypoints;
    private List<IWaypoint> trapMoveSystemWaypoints;

    [System.Serializable]
    public class LaserWaypoint
    {
        public bool moveState;
        public bool waitState;
    }

    private static List<LaserTrap> instances = new List<LaserTrap>();
    public static List<LaserTrap> Instances
    {
        get
        {
            return instances;
        }
    }
    /// <summary>
    /// The Contains guard makes a repeated call do nothing.
    /// </summary>
    public void Init()
    {
        if (instances.Contains(this))
        {
            return;
        }
        instances.Add(this);
        myLineRenderer = GetComponentInChildren<LineRenderer>(true);
        // The beam starts at full length along local z.
        myLineRenderer.SetPosition(1, new Vector3(0, 0, length));
        myLineRenderer.enabled = true;
       

        int ballLayer = LayerMask.NameToLayer("Ball");
        // colliderMaskWithBall ends up always including the Ball layer, and colliderMask never
        // does. With mask 0b0001 and Ball on layer 3, they become 0b1001 and 0b0001.
        colliderMaskWithBall = colliderMask;
        if ((colliderMaskWithBall.value & (1 << ballLayer)) != (1 << ballLayer))
        {
            colliderMaskWithBall.value |= 1 << ballLayer;
        }

        if ((colliderMask.value & (1 << ballLayer)) == (1 << ballLayer))
        {
            colliderMask = colliderMask & ~(1 << ballLayer);
        }

        blockTrap = transform.parent.GetComponent<BlockTrap>();
        BlockTrapTransform blockTrapTransform = blockTrap.GetComponentInChildren<BlockTrapTransform>();
        routeSolver = blockTrap.routeSolver;
        // Reparenting lets the laser follow the moving block's transform.
        transform.SetParent(blockTrapTransform.transform);

        if(BallSpawner.Ball != null)
            OnSpawnBall(BallSpawner.Ball);
        else
            BallSpawner.SpawnBallEvent += OnSpawnBall;
    }

    void OnSpawnBall(GameObject ballGO)
    {
        // Reads the ball from BallSpawner rather than from the argument.
        ballLaserBeh = BallSpawner.Ball.GetComponentInChildren<BallLaserBeh>(true);
    }

    void OnDestroy()
    {
        if (instances.Contains(this))
        {
            instances.Remove(this);
        }

        // Also purges destroyed entries, since Unity objects compare equal to null once destroyed.
        instances.RemoveAll((x) => x == null);
        BallSpawner.SpawnBallEvent -= OnSpawnBall;
    }

    void FixedUpdate()
    {
        if (routeSolver == null)
            return;

        // Built lazily in the same way BlockTrap.Init builds the route's list, so indices match
        // the route's waypoints.
        if (trapMoveSystemWaypoints == null)
        {
            trapMoveSystemWaypoints = new List<IWaypoint>();
            trapMoveSystemWaypoints = blockTrap.waypoints.OfType<IWaypoint>().ToList();
        }

        RouteSolver.RouteSolverPoint routeSolverPoint = routeSolver.GetRouteSolverPointByTime(NetworkTimer.Instance.GetTime() + blockTrap.waitAfterStart);
        LaserWaypoint laserWaypoint = waypoints[trapMoveSystemWaypoints.IndexOf(routeSolverPoint.waypoint)];

        //Стреляет если мувит
        if (routeSolverPoint.type == RouteSolver.RouteSolverPoint.RoutePointType.Waiting && laserWaypoint.waitState ||
            routeSolverPoint.type != RouteSolver.RouteSolverPoint.RoutePointType.Waiting && laserWaypoint.moveState)
        {
            myLineRenderer.enabled = true;
            // The cooldown builds only while the beam is on. With castFrequency 0.1 and a 0.02 s
            // step, a cast runs every fifth step.
            castCooldown += Time.fixedDeltaTime;
            if (castCooldown >= castFrequency)
            {
                castCooldown = 0;
                CastLaser();
            }
        }
        else
        {
            myLineRenderer.enabled = false;
        }
    }

    void CastLaser()
    {
        RaycastHit hit;
        LayerMask curMask = colliderMaskWithBall;
        // The ball is left out of the cast when no ball behaviour is known yet or a blow is
        // already in progress, so the beam then stops only at other colliders.
        if (ballLaserBeh == null || ballLaserBeh.IsLaserBlowProcessing)
        {
            curMask = colliderMask;
        } 
        if (Physics.SphereCast(myLineRenderer.transform.position, radius, myLineRenderer.transform.forward, out hit, length, curMask))
        {
            // A ball hit triggers the blow but leaves the beam length as it was.
            if (hit.collider.gameObject == BallSpawner.Ball)
            {
                ballLaserBeh.LaserBlow();
            }
            else
            {
                float hitDist = Vector3.Distance(myLineRenderer.transform.position, hit.point);
                // The drawn beam reaches the contact point, extended by the cast radius.
                myLineRenderer.SetPosition(1, new Vector3(0, 0, hitDist + radius));
            }            
        }else
            myLineRenderer.SetPosition(1, new Vector3(0, 0, length));
    }

    /// <summary>
    /// For each registered laser, this sphere-casts the beam path against its ball-free mask plus
    /// the PrevPosition layer and sorts the hits nearest first. It walks them until the first hit
    /// on another layer, so only reset positions in front of the first blocker are collected.
    /// Positions already in the list are skipped.
    /// </summary>
    public static List<BallResetPosition> GetBallResetPosesOnLaserRay()
    {
        List<BallResetPosition> resetPositions = new List<BallResetPosition>(Instances.Count);
        
        Instances.ForEach(laser =>
        {
            LayerMask prevPosLayer = (LayerMask)LayerMask.NameToLayer("PrevPosition");
            LayerMask castLayerMask = laser.colliderMask | (1 << prevPosLayer);

            RaycastHit[] hits = Physics.SphereCastAll(
                    laser.myLineRenderer.transform.position,
                    laser.radius,
                    laser.myLineRenderer.transform.forward,
                    laser.length,
                    castLayerMask);
            hits = hits.OrderBy((x) => x.distance).ToArray();
            if (hits != null)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    // Anything not on PrevPosition blocks the beam, and nothing beyond it counts.
                    if (hits[i].collider.gameObject.layer != prevPosLayer)
                        break;
                    if (!resetPositions.Any((resetPos) => hits[i].collider.gameObject == resetPos.gameObject))
                        resetPositions.Add(hits[i].collider.gameObject.GetComponentInChildren<BallResetPosition>());
                }
            }
        });
        return resetPositions;
    }

}
