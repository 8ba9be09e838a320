using UnityEngine;

namespace Telranex
{
    /// <summary>
    /// A point of a route: where it is, how fast the route moves to it and how long it waits there.
    /// </summary>
    public interface IWaypoint
    {
        GameObject GameObject { get; }

        Vector3 Position { get; }

        float MoveSpeed { get; }

        float WaitTime { get; }

        int MoveRotAngle { get; }

        int WaitRotAngle { get; }
    }
}
