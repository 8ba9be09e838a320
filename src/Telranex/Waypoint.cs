/*
 * Serializable waypoint settings exposed through IWaypoint. Position reads the GameObject's
 * current world position on each access, so moving the object moves the point.
 */
using UnityEngine;

namespace Telranex
{
    [System.Serializable]
    public class Waypoint : IWaypoint
    {
        public GameObject gameObject;
        public float moveSpeed;
        public float waitTime;
        public int moveRotAngle;
        public int waitRotAngle;

        public GameObject GameObject => gameObject;

        public Vector3 Position => gameObject.transform.position;

        public float MoveSpeed => moveSpeed;

        public float WaitTime => waitTime;

        public int MoveRotAngle => moveRotAngle;

        public int WaitRotAngle => waitRotAngle;
    }
}
