/*
 * Flies a camera along an authored Bezier path as a one-time demo on the fourth campaign level,
 * then hands control back through a callback. NeedDemoFlight decides whether the flight is due.
 * StartFlight enables this controller and runs the MovingByPath coroutine. The stored end callback
 * fires at most once: when the path ends, or when InterruptFlight or DisableCam cuts the flight
 * short.
 */
using System;
using System.Collections;
using UnityEngine;

public class DemoFlightCamera : CamControllerBase
{
	private static DemoFlightCamera instance;

	public static DemoFlightCamera Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType<DemoFlightCamera>();
				// Init runs here or in Start, whichever comes first; the other finds instance
				// already set and skips it, so the event subscriptions are made once.
				instance.Init();
			}
			
			return instance;
		}
	}
	
	private Camera myCam;

	private AudioListener myAudioListener;
	
	private DemoFlightParams demoFlightParams;
	
	private const string DEMO_CAM_PATH_NAME = "DemoFlightPath";

	private BallHoleBeh ballHoleBeh;

	private Action demoFlighEndCallback;

	private bool alreadyFlownInSession;



	private void Start()
	{
		if(instance == null)
		{
			instance = this;
			instance.Init();
		}
	}
	
	private void Init()
	{
		myCam = GetComponentInChildren<Camera>(true);
		myAudioListener = GetComponentInChildren<AudioListener>(true);

		// Without an object of that name, demoFlightParams stays null, HaveDemoFlightPath is false
		// and StartFlight only calls the callback.
		var demoCamPathGO = GameObject.Find(DEMO_CAM_PATH_NAME);
		
		if(demoCamPathGO != null)
		{
			demoFlightParams = demoCamPathGO.GetComponentInChildren<DemoFlightParams>(true);
		}
		
		if(BallSpawner.Ball != null)
		{
			OnSpawnBall(BallSpawner.Ball);
		}
		else
		{
			BallSpawner.SpawnBallEvent += OnSpawnBall;
		}
		
		MatchManager.ChangeStateEvent += OnChangeState;
	}

	private void OnDestroy()
	{
		BallSpawner.SpawnBallEvent -= OnSpawnBall;
		MatchManager.ChangeStateEvent -= OnChangeState;
	}
	
	private void OnSpawnBall(GameObject ballGO)
	{
		ballHoleBeh = ballGO.GetComponent<BallHoleBeh>();
	}
	
	private void OnChangeState(MatchManager.State prevState, MatchManager.State curState)
	{
		// Leaving the Playing state while this camera is active stops a running flight coroutine.
		if(prevState == MatchManager.State.Playing && IsControllerEnabled)
		{
			StopAllCoroutines();
		}
	}
	
#region Demo Flight
public bool NeedDemoFlight()
{
	var levelData = GameProgressManager.Instance.CurLevelData;
	var hole1 = GolfHole.Instances.Find(x => x.HoleId == 1);
	
	var condition = levelData.levelNumber == 4					// Четвертый уровень
	                && hole1.IsCPSaved 							// CP первой лунки сохранена
	                && ballHoleBeh != null						// Игрок еще не положил мяч в первую лунку
	                && ballHoleBeh.ControlPoint == hole1		// " "
		            && ballHoleBeh.IsBallOnCP					// " "
	                && !GameProgressManager.Instance.CurLevelPassState.IsLevelPassed
	                && !alreadyFlownInSession;
	
	// Any flag shared with CampaignMask counts as a campaign mode.
	var isCampMode = (MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.CampaignMask) != 0;
	
	return HaveDemoFlightPath() && !IsControllerEnabled && isCampMode && condition;
}
	
private bool HaveDemoFlightPath()
{
	return demoFlightParams != null && demoFlightParams.Path != null;
}
	
public void StartFlight(Action endCallback)
{
	if(!HaveDemoFlightPath())
	{
		if(endCallback != null)
		{
			endCallback();
		}
	}
	else
	{
		Enable();
		
		StartCoroutine(MovingByPath(demoFlightParams.Path, endCallback));
	}
}
	
private IEnumerator MovingByPath(BezierCurve path, Action endCallback)
{
	// Kept in a field so InterruptFlight or DisableCam can still fire it if the coroutine is
	// stopped early.
	demoFlighEndCallback = endCallback;
	
	float percent;
	float totalDistance;
	
	var curPercent = 0f;
	var curDistance = 0f;

	totalDistance = demoFlightParams.Path.length;

	BezierPoint point1 = null; 
	BezierPoint point2 = null;

	percent = path.GetPointsPercent(curPercent, out point1, out point2);

	// Snaps to the first control point. Each point's first child supplies the look direction, here
	// and in GetLookDir.
	this.transform.position = point1.transform.position;
	this.transform.forward = point1.transform.GetChild(0).transform.forward;

	var curPos = this.transform.position;
	var sumDistance = 0f;

	while(curPercent < 1.0f)
	{
		percent = path.GetPointsPercent(curPercent, out point1, out point2);

		var distancePercent = demoFlightParams.GetLerpByDistance(curDistance);
		var newPos = path.GetPointAt(distancePercent);

		// A fixed lerp factor per frame, so the camera trails the target point by an amount that
		// depends on frame rate.
		this.transform.position = Vector3.Lerp(this.transform.position, newPos, 
		                                       demoFlightParams.CamMoveLerp);
		

		
		var lookDir = GetLookDir(point1, point2, percent).normalized;
		this.transform.forward = Vector3.Lerp(this.transform.forward, lookDir, 
		                                      demoFlightParams.CamRotLerp);


		
		// Whole control-point index plus the fraction between points, so SpeedCurve is keyed by
		// point number: 2.5 means midway from point 2 to point 3.
		var indexPercent = path.GetPointIndex(point1) + percent;
		var sppedCurveMult = demoFlightParams.Speed * demoFlightParams.SpeedCurve.Evaluate(indexPercent);

		// Example: Speed 2, curve value 1.5 and deltaTime 0.02 add 0.06 units. On a 30-unit path
		// curPercent grows by 0.002, and the loop ends once curDistance reaches the full length.
		curDistance += Time.deltaTime * sppedCurveMult;

		curPercent = curDistance / totalDistance;
	
		sumDistance += (curPos - transform.position).magnitude;
		curPos = transform.position;

		yield return null;
	}

	// Set only when the path is completed; an interrupted flight leaves it false, so
	// NeedDemoFlight can offer the flight again.
	alreadyFlownInSession = true;
	
	InvokeDemoFlightEndCallback();
}
	
private void InvokeDemoFlightEndCallback()
{
	if(demoFlighEndCallback == null)
	{
		return;
	}
	
	var cachedDemoFlightEndCallback = demoFlighEndCallback;

	// Cleared before the call, so a callback that disables this camera and re-enters through
	// DisableCam finds nothing, and the callback runs once.
	demoFlighEndCallback = null;
	
	if(cachedDemoFlightEndCallback != null)
	{
		cachedDemoFlightEndCallback();
	}
}
	
private Vector3 GetLookDir(BezierPoint point1, BezierPoint point2, float pointslerp)
{
	var dir1 = point1.transform.GetChild(0).transform.forward;
	var dir2 = point2.transform.GetChild(0).transform.forward;

	return Vector3.Lerp(dir1, dir2, pointslerp);
}
#endregion



	protected override void DisableCam()
	{
		// Fires the pending end callback before the camera and listener are switched off.
		InterruptFlight();

		myCam.enabled = false;
		myAudioListener.enabled = false;
	}
	
	protected override void EnableCam()
	{
		myCam.enabled = true;
		myAudioListener.enabled = true;
	}
	
	public override void InstantMoveCamPos()
	{
		
	}

	public void InterruptFlight()
	{
		InvokeDemoFlightEndCallback();

		StopAllCoroutines();
	}
}
