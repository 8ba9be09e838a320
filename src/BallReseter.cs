/*
 * Keeps a history of the ball's safe poses and sends the ball back to one of them. Each push
 * (BallMovement.PushEvent) saves the current pose into the list of BallResetPosition markers,
 * unless the unsafe-zone rule or a control point forbids it. The first push also records the start
 * pose. A fall into a ResetPosTrigger freezes ball and camera, waits freezeCamInterval seconds and
 * then resets; the reset button and other components call ResetToPos, with ResetToCPOrStartPos as
 * fallback. IsBallResetedToPrevPos links the two paths: after a reset, the next push overwrites
 * the newest marker instead of adding one, and a second reset in a row drops the newest marker and
 * goes one step further back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BallReseter : MonoBehaviour, IInitializable, IRestartable
{
	[SerializeField, Header("При вылете в ResetPosTrigger")]
	private float freezeCamInterval = 1f;
	[SerializeField]
	private int maxPrevPosesCount = 10;
	[SerializeField]
	private GameObject resetPositionPrefab;

	/// <summary>
	/// Ordered oldest first. Reused and new markers are appended at the end, so the newest enabled
	/// marker is found by scanning backwards.
	/// </summary>
	public List<BallResetPosition> resetPositions = new List<BallResetPosition>();

	private BallMovement ballMovement;
	private BallAimer ballAimer;
	private BallCamController ballCamController;
	private BallSkinner ballSkinner;
	private BallHoleBeh ballHoleBeh;
	private BallUnsafeZoneBeh ballUnsafeZoneBeh;

	private SphereCollider myCollider;
	private const string resetPosName = "prevBallPosition";
	private Coroutine freezingCor = null;
	private Vector3 startPos;
	private Quaternion startRot;
	private Vector3 startDir;
	private bool haveStartPos;
	public bool IsBallResetedToPrevPos { get; private set; }
	public bool IsBallOut { get; private set; }

	public static event Action ResetToPosEvent;
	public static event Action outEvent;
	public static event Action<BallReseter> UpdatePrevPosesEvent;

	private Transform startParent;
	public void Init()
	{
		startParent = transform.parent;
		ballMovement = GetComponent<BallMovement>();
		ballAimer = GetComponent<BallAimer>();
		// The start aim direction is captured here, before any push; start position and rotation
		// wait for the first push.
		startDir = ballAimer.AimDirection;
		ballCamController = GetComponent<BallCamController>();
		ballSkinner = GetComponent<BallSkinner>();
		ballHoleBeh = GetComponent<BallHoleBeh>();
		ballUnsafeZoneBeh = GetComponent<BallUnsafeZoneBeh>();
		myCollider = GetComponent<SphereCollider>();

		BallMovement.PushEvent += OnBallPush;
		Telranex.Input.PressResetToPosEvent += OnPressResetToPos;
	}

	private void OnDestroy()
	{
		BallMovement.PushEvent -= OnBallPush;
		Telranex.Input.PressResetToPosEvent -= OnPressResetToPos;
	}

	/// <summary>
	/// The reset button sends the ball back as a fall out of bounds does, without the wait.
	/// </summary>
	void OnPressResetToPos()
	{
		if (!ResetToPos())
		{
			ResetToCPOrStartPos();
		}
	}

	void OnBallPush(BallMovement _ballMovement)
	{
		if (CanCreateResetPos())
		{
			CreateResetPos();
		}

		// Runs after the marker code, so the first push also saves a marker; only the first push
		// sets the start pose.
		if (!haveStartPos)
		{
			haveStartPos = true;
			startPos = transform.position;
			startRot = transform.rotation;
		}
	}

	bool CanCreateResetPos()
	{
		return ballUnsafeZoneBeh.CanCreateResetPos() && !ballHoleBeh.IsBallOnCP;
	}

	private void CreateResetPos()
	{
		if (!IsBallResetedToPrevPos)
		{
			// A disabled marker anywhere in the list is preferred. Example with maxPrevPosesCount
			// 10: while fewer than 10 markers exist and all are enabled, a new one is
			// instantiated; at 10, the oldest at index 0 is moved to the end and reused.
			BallResetPosition availablePos = resetPositions.Find(resetPos => !resetPos.IsEnabled);

			if (availablePos == null)
			{
				if (resetPositions.Count >= maxPrevPosesCount)
				{
					availablePos = resetPositions[0];
					resetPositions.Remove(availablePos);
				}
				else
				{
					availablePos = Instantiate(resetPositionPrefab).GetComponentInChildren<BallResetPosition>(true);
					availablePos.Initialize(resetPosName);
				}
			}
			else
			{
				resetPositions.Remove(availablePos);
			}

			availablePos.EnablePos(transform.position, transform.rotation, ballAimer.AimDirection);
			resetPositions.Add(availablePos);
		}
		else
		{
			// After a reset, the newest enabled marker is overwritten with the ball's current pose
			// rather than a new one being added.
			BallResetPosition resetPos = null;
			for (int i = resetPositions.Count - 1; i > -1; i--)
			{
				if (resetPositions[i].IsEnabled)
				{
					resetPos = resetPositions[i];
					break;
				}
			}

			// No enabled marker is left, so the flag is cleared and no update event is sent.
			if (IsBallResetedToPrevPos && resetPos == null)
			{
				IsBallResetedToPrevPos = false;

				return;
			}

			resetPos.EnablePos(transform.position, transform.rotation, ballAimer.AimDirection);
		}

		if (UpdatePrevPosesEvent != null)
		{
			UpdatePrevPosesEvent.Invoke(this);
		}

		IsBallResetedToPrevPos = false;
	}

	public bool ResetToPos()
	{
		if (resetPositions.Any(resetPos => resetPos.IsEnabled))
		{
			// If the ball was just reset, the marker it sits on is dropped first, so repeated
			// resets step back one marker each time. With one marker left, this disables it, the
			// update event still fires, and the method returns false.
			if (IsBallResetedToPrevPos)
			{
				for (int i = resetPositions.Count - 1; i >= 0; i--)
				{
					if (resetPositions[i].IsEnabled)
					{
						resetPositions[i].DisablePos();
						break;
					}
				}

				if (UpdatePrevPosesEvent != null)
				{
					UpdatePrevPosesEvent.Invoke(this);
				}
			}

			BallResetPosition resetPos = null;
			for (int i = resetPositions.Count - 1; i > -1; i--)
			{
				if (resetPositions[i].IsEnabled)
				{
					resetPos = resetPositions[i];
					break;
				}
			}

			if (resetPos == null)
			{
				return false;
			}

			resetPos.ApplyPos(gameObject, ballAimer);
			// The ball is left stopped and unfrozen, including after a fall froze it.
			ballMovement.CurMovementState = BallMovement.MovementState.Stopped;
			if (ballMovement.IsBallFreezed)
			{
				ballMovement.FreezeBallState(false);
			}
			if (ResetToPosEvent != null)
			{
				ResetToPosEvent.Invoke();
			}

			IsBallResetedToPrevPos = true;

			return true;
		}

		return false;
	}

	/// <summary>
	/// With a control point set, the whole history is cleared and BallHoleBeh moves the ball there;
	/// otherwise the start pose is used.
	/// </summary>
	public void ResetToCPOrStartPos()
	{
		if (ballHoleBeh.ControlPoint == null)
		{
			ResetToStart();
		}
		else
		{
			ClearPrevPositions();
			IsBallResetedToPrevPos = false;
			ballHoleBeh.UseControlPoint();
		}
	}

	public void ClearPrevPositions()
	{
		foreach (BallResetPosition resetPosition in resetPositions)
		{
			resetPosition.DisablePos();
		}

		if (UpdatePrevPosesEvent != null)
		{
			UpdatePrevPosesEvent.Invoke(this);
		}
	}

	void ResetToStart()
	{
		// Before the first push no start pose is known, so nothing moves and no event fires.
		if (haveStartPos)
		{
			transform.position = startPos;
			transform.rotation = startRot;
			ballAimer.SetDir(startDir);
			ballMovement.CurMovementState = BallMovement.MovementState.Stopped;
			if (ballMovement.IsBallFreezed)
			{
				ballMovement.FreezeBallState(false);
			}

			if (ResetToPosEvent != null)
			{
				ResetToPosEvent.Invoke();
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// While a freeze is running, further trigger hits are ignored, so one fall gives one
		// reset.
		if (freezingCor != null || !(other.gameObject.CompareTag("ResetPosTrigger")))
		{
			return;
		}

		IsBallOut = true;

		ballCamController.FreezeCam();
		ballMovement.FreezeBallState(true);

		if (freezingCor != null)
		{
			StopCoroutine(freezingCor);
		}

		freezingCor = StartCoroutine(Freezing());

		outEvent?.Invoke();
	}

	IEnumerator Freezing()
	{
		// Frame time is summed, so the wait follows Time.deltaTime and lasts at least one frame
		// even when freezeCamInterval is 0.
		float freezeCamCooldown = 0f;
		do
		{
			freezeCamCooldown += Time.deltaTime;
			yield return null;
		} while (freezeCamCooldown < freezeCamInterval);

		// With no hits left, the ball is only unfrozen and stopped where it fell.
		if (LevelRestarter.Instance.GetRemainingHits() != 0)
		{
			if (!ResetToPos())
			{
				ResetToCPOrStartPos();
			}
		}
		else
		{
			ballMovement.FreezeBallState(false);
			ballMovement.CurMovementState = BallMovement.MovementState.Stopped;
		}

		ballCamController.LerpCamPosInstant();
		IsBallOut = false;
		// Clearing freezingCor last reopens OnTriggerEnter for the next fall.
		freezingCor = null;
	}

	public void Restart()
	{
		// Stopping the coroutine skips its own cleanup, so freezingCor and IsBallOut are cleared
		// here before the reset.
		if (freezingCor != null)
		{
			StopCoroutine(freezingCor);
			freezingCor = null;

			if (IsBallOut)
			{
				IsBallOut = false;
			}
		}

		ResetToCPOrStartPos();
		ballCamController.LerpCamPosInstant();
	}
}
