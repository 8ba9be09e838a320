/*
 * Spawns the ball once per scene and publishes it through static properties that other ball
 * components read. Spawn waits until LevelRestarter reports it is initialized. It places the ball
 * at the first start GolfHole, or else at the object tagged BallSpawnPos, then calls Init on every
 * IInitializable on the ball, inactive ones included. After that it uses the start hole as control
 * point, snaps the camera and raises SpawnBallEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BallSpawner : MonoBehaviour, IRestartable
{
	[SerializeField]
	private GameObject ballPrefab;
	[SerializeField]
	private GameObject ballAimPrefab;
	[SerializeField]
	private Material ballAimMaterial;

	public static event Action<GameObject> SpawnBallEvent;
	public static GameObject Ball { get; private set; }

	private GameObject ballSpawnPos;
	static GameObject _ballSkin;
	public const string BALL_SKIN_PARENT_NAME = "BallSkin";
	public static GameObject BallSkin
	{
		get
		{
			// Created lazily at scene root on first access; a destroyed object compares equal to
			// null in Unity, so a new holder is made after a scene change.
			if (_ballSkin == null)
			{
				_ballSkin = new GameObject(BALL_SKIN_PARENT_NAME);
				_ballSkin.transform.SetParent(null);
			}
			return _ballSkin;
		}
	}
	public static GameObject BallAim { get; private set; }
	bool isStartFromHole = false;
	GolfHole startGolfHole = null;

	private void Start()
	{
		StartCoroutine(Spawn());
	}

	private void OnDestroy()
	{
		// Clearing Ball lets the next scene's Spawn run, since Spawn returns at once while Ball is
		// set.
		Ball = null;
	}

	public IEnumerator Spawn()
	{
		if (Ball != null)
		{
			yield break;
		}

		// The spawn point is looked up before the wait and used only when no start hole is found.
		ballSpawnPos = GameObject.FindWithTag("BallSpawnPos");

		while (!LevelRestarter.Instance.IsInited)
		{
			yield return null;
		}

		foreach (var hole in GolfHole.Instances)
		{
			if (hole.IsStartHole)
			{
				startGolfHole = hole;
				break;
			}
		}
		if (startGolfHole != null)
		{
			isStartFromHole = true;
			Ball = SpawnBall(startGolfHole.transform.position, startGolfHole.transform.rotation, null);
		}
		if (Ball == null)
		{
			Ball = SpawnBall(ballSpawnPos.transform.position, ballSpawnPos.transform.rotation, null);
		}

		// Each IInitializable is initialized here, before the control point and camera calls below
		// use the components.
		List<IInitializable> initializeObjs = new List<IInitializable>();
		Ball.GetComponentsInChildren(true, initializeObjs);
		foreach (var initializeObj in initializeObjs)
		{
			initializeObj.Init();
		}

		if (isStartFromHole)
		{
			var ballHoleBeh = Ball.GetComponent<BallHoleBeh>();
			ballHoleBeh.SetControlPoint(startGolfHole);
			ballHoleBeh.UseControlPoint();
		}

		var camController = Ball.GetComponent<BallCamController>();
		camController.UpdateCam();
		camController.LerpCamPosInstant();
		SpawnBallEvent?.Invoke(Ball);
	}

	private GameObject SpawnBall(Vector3 pos, Quaternion rot, Transform parent)
	{
		// The aim object goes under the shared BallSkin holder rather than the ball, and BallAim
		// is set before the ball itself exists.
		BallAim = Instantiate(ballAimPrefab, pos, rot, BallSkin.transform);
		BallAim.GetComponentInChildren<MeshRenderer>(true).sharedMaterial = ballAimMaterial;

		return Instantiate(ballPrefab, pos, rot, parent);
	}

	public void Restart()
	{

	}
}
