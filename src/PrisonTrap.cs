/*
 * Moves a trap between its top and bottom waypoints, with a RouteSolver driven by NetworkTimer
 * time. The position therefore depends on that shared clock and not on local frame timing. Setup
 * runs once, after a Photon room is joined or immediately if already in one. While the trap waits
 * at the bottom waypoint, its child collider combiner is switched off.
 */
using Telranex;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class PrisonTrap : MonoBehaviour
{
	[System.Serializable]
	public class PTWaypoint : IWaypoint
	{
		public GameObject GameObject => gameObject;
		public int MoveRotAngle => 0;
		public float MoveSpeed => moveSpeed;
		public Vector3 Position => position;
		public int WaitRotAngle => 0;
		public float WaitTime => waitTime;

		public float moveSpeed;
		public float waitTime;

		[ReadonlyInspector] public Vector3 position;
		[ReadonlyInspector] public GameObject gameObject;
	}

	public List<PrisonTrap.PTWaypoint> waypoints;
	public Material frameMaterial;

	[ReadonlyInspector] public GameObject topWaypoint;
	[ReadonlyInspector] public GameObject botWaypoint;
	/// <summary>
	/// Swaps which list entry gets the top and which gets the bottom marker.
	/// </summary>
	[SerializeField] private bool isReversed;
	Telranex.RouteSolver routeSolver;
	Telranex.ColliderCombiner myColliderCombiner;
	bool isInited;
	public GameObject prisonTrapFloorsRoot;
	private void Start()
	{
		if (PhotonNetwork.inRoom)
		{
			OnJoinRoom(NetworkManager.JoinRoomType.Join);
		}
		else { 
			NetworkManager.JoinRoomEvent += OnJoinRoom;
		}

	}

	void Init()
	{
		myColliderCombiner = GetComponentInChildren<ColliderCombiner>(true);
		// Needs at least two waypoints; unreversed, entry 0 is the top and entry 1 is the bottom,
		// and reversing swaps them.
		waypoints[isReversed ? 0 : 1].gameObject = botWaypoint;
		waypoints[isReversed ? 1 : 0].gameObject = topWaypoint;
		waypoints[isReversed ? 0 : 1].position = botWaypoint.transform.position;
		waypoints[isReversed ? 1 : 0].position = topWaypoint.transform.position;
		routeSolver = new RouteSolver(this.transform, waypoints.OfType<IWaypoint>().ToList(), -1);

		isInited = true;
	}

	private void OnDestroy()
    {
		NetworkManager.JoinRoomEvent -= OnJoinRoom;

	}
	void OnJoinRoom(NetworkManager.JoinRoomType joinType)
	{
		if (!isInited) Init();
	}

    private void FixedUpdate()
    {
		var curTime = NetworkTimer.Instance.GetTime();
		if (routeSolver != null)
        {
			transform.localPosition = routeSolver.GetLocalPositionByTime(curTime);
			RouteSolver.RouteSolverPoint curRoutePoint = routeSolver.GetRouteSolverPointByTime(curTime);
			// Re-enabled on every step, so it stays off only on steps that reach the waiting
			// branch below.
			myColliderCombiner.gameObject.SetActive(true);
			if (curRoutePoint.type == RouteSolver.RouteSolverPoint.RoutePointType.Waiting && myColliderCombiner.gameObject.activeSelf)
            {
				// Unreversed, entry 1 is the bottom and gets false; reversed, entry 0 is the
				// bottom and gets false. Either way, the combiner is off while waiting at the
				// bottom.
				if (curRoutePoint.waypoint.Position == waypoints[0].position)
                {
					myColliderCombiner.gameObject.SetActive(false || !isReversed);
				}
				if (curRoutePoint.waypoint.Position == waypoints[1].position)
                {
					myColliderCombiner.gameObject.SetActive(false || isReversed);
				}
			}
        }
    }

    /// <summary>
    /// On resume, recomputes the position from the network time right away instead of waiting for
    /// the next physics step.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            FixedUpdate();
        }
    }
}
