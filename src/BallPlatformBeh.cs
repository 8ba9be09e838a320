/*
 * Parents the ball to a FlyingPlatform while it touches one, so it rides along with the platform.
 * Contacts are counted per platform from two sources, the ball's own collisions and a child
 * trigger detector, because one platform can have several colliders. When both counts reach zero,
 * the ball returns to its original parent and its velocity is turned along its last measured
 * movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BallPlatformBeh : MonoBehaviour, IInitializable, IRestartable
{
    [Serializable]
    public class PlatformCollisions
    {
        public FlyingPlatform platform;
        /// <summary>
        /// Number of open contacts with this platform. The entry is removed when it falls to 0.
        /// </summary>
        public int collisions;
    }

    private List<PlatformCollisions> ballPCs = new List<PlatformCollisions>();
    private List<PlatformCollisions> platformDetectorPCs = new List<PlatformCollisions>();
    private Transform startParent;
    private Rigidbody myRigidbody;

    private TriggerEvents platformDetectorTriggerEvents;

    private Vector3 prevBallPos;
    private Vector3 curBallPos;

    public void Init()
    {
        startParent = transform.parent;
        myRigidbody = GetComponent<Rigidbody>();
        platformDetectorTriggerEvents = GetComponentInChildren<TriggerEvents>();
        platformDetectorTriggerEvents.TriggerEnterEvent += OnPlatformDetectorTriggerEnter;
        platformDetectorTriggerEvents.TriggerExitEvent += OnPlatformDetectorTriggerExit;
    }

    private void OnDestroy()
    {
        if (platformDetectorTriggerEvents != null)
        {
            platformDetectorTriggerEvents.TriggerEnterEvent -= OnPlatformDetectorTriggerEnter;
            platformDetectorTriggerEvents.TriggerExitEvent -= OnPlatformDetectorTriggerExit;
        }
    }

    private void OnPlatformDetectorTriggerEnter(Collider other)
    {
        AddCollision(other, platformDetectorPCs);
    }

    private void OnPlatformDetectorTriggerExit(Collider other)
    {
        RemoveCollision(other, platformDetectorPCs);
    }

    private void OnCollisionEnter(Collision collision) 
    {
        AddCollision(collision.collider, ballPCs);
    }

    private void AddCollision(Collider collider, List<PlatformCollisions> platformCollisions)
    {
        FlyingPlatform platform = collider.GetComponentInParent<FlyingPlatform>();
        if (platform != null)
        {
            PlatformCollisions pc = platformCollisions.Find(x => x.platform == platform);
            if (pc == null)
            {
                pc = new PlatformCollisions();
                pc.platform = platform;
                platformCollisions.Add(pc);
            }
            pc.collisions++;
            UpdateParent();
        }
    }

    private void RemoveCollision(Collider collider, List<PlatformCollisions> platformCollisions)
    {
        FlyingPlatform platform = collider.GetComponentInParent<FlyingPlatform>();
        if (platform != null)
        {
            PlatformCollisions pc = platformCollisions.Find(x => x.platform == platform);
            // An exit with no recorded enter is ignored, so counts never go negative.
            if (pc == null) return;
            pc.collisions--;
            if (pc.collisions == 0) platformCollisions.Remove(pc);
            UpdateParent();
            if (ballPCs.Count == 0 && platformDetectorPCs.Count == 0)
            {
                CorrectRigidbodyVelocity();
                prevBallPos = Vector3.zero;
                curBallPos = Vector3.zero;
            }
        }
    }

    private void UpdateParent()
    {
        // True when the ball is parented to any FlyingPlatform. In that case it is not moved to
        // another platform.
        bool isBallSetToPlatform = (transform.parent != null) && (transform.parent.GetComponent<FlyingPlatform>() != null);

        if ((ballPCs.Count == 0) && (platformDetectorPCs.Count == 0))
        {
            if (isBallSetToPlatform)
            {
                transform.parent = startParent;
            }
        }
        else if (!isBallSetToPlatform && (ballPCs.Count > 0))
        {
            // Only the ball's own collisions attach it to a platform. The detector only keeps an
            // existing attachment alive.
            transform.parent = ballPCs[0].platform.transform;
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        RemoveCollision(collision.collider, ballPCs);
    }

    private void CorrectRigidbodyVelocity()
    {
        // Zero positions mean not yet sampled. Example: moving from (1,0,0) to (1,0,2) at speed 3
        // makes the velocity (0,0,3).
        if (prevBallPos != Vector3.zero && curBallPos != Vector3.zero && prevBallPos != curBallPos)
        {
            Vector3 dir = (curBallPos - prevBallPos).normalized;
            myRigidbody.velocity = dir * myRigidbody.velocity.magnitude;
        }
    }

    private void FixedUpdate()
    {
        // Positions are sampled each physics step only while the ball touches a platform.
        if (ballPCs.Count > 0)
        {
            prevBallPos = curBallPos;
            curBallPos = transform.position;
        }
    }

    public void Restart()
    {
        // Restores the parent only when it is one of the tracked platforms.
        if ((ballPCs.Any(x => x.platform.transform == transform.parent) || platformDetectorPCs.Any(x => x.platform.transform == transform.parent)))
        {
            transform.parent = startParent;
        }
        ballPCs.Clear();
        platformDetectorPCs.Clear();
        prevBallPos = Vector3.zero;
        curBallPos = Vector3.zero;
    }
}
