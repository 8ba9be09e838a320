/*
 * Tracks the unsafe-zone triggers the ball is inside. It uses them to decide whether a push may
 * save a reset pose and whether the ball must be sent back after the app resumes. A trigger is
 * recognised only by both the Trigger layer and the UnsafeZoneTrigger tag, and the list holds no
 * duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BallUnsafeZoneBeh : MonoBehaviour, IInitializable
{
	private int triggerLayer;
	const string UNSAVE_TRIGGER_TAG = "UnsafeZoneTrigger";

	BallReseter ballReseter;
	BallMovement ballMovement;

	private List<UnsafeZoneTrigger> triggers = new List<UnsafeZoneTrigger>();
	/// <summary>
	/// Set on resume when the ball was stopped outside every zone. The next zone entered then
	/// resets the ball, and the flag clears on that reset or when the ball stops again.
	/// </summary>
	bool resetInFirstTrigger;

	public void Init()
	{
		triggerLayer = LayerMask.NameToLayer("Trigger");
		ballReseter = GetComponent<BallReseter>();
		ballMovement = GetComponent<BallMovement>();

		BallMovement.ChangeMoveStateEvent += OnBallChangeMoveState;
	}

	private void OnDestroy()
	{
		BallMovement.ChangeMoveStateEvent -= OnBallChangeMoveState;
	}

	void OnBallChangeMoveState(BallMovement.MovementState movementState)
	{
		if (resetInFirstTrigger && movementState == BallMovement.MovementState.Stopped)
		{
			resetInFirstTrigger = false;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// The duplicate check keeps one entry per trigger object even if enter fires twice.
		if (other.gameObject.layer != triggerLayer || !other.CompareTag(UNSAVE_TRIGGER_TAG) || triggers.Any(x => x.gameObject == other.gameObject))
		{
			return;
		}

		triggers.Add(other.GetComponent<UnsafeZoneTrigger>());

		if (resetInFirstTrigger)
		{
			ResetBall();
			resetInFirstTrigger = false;
		}
	}

	void ResetBall()
	{
		if (!ballReseter.ResetToPos())
		{
			ballReseter.ResetToCPOrStartPos();
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.gameObject.layer != triggerLayer || !other.CompareTag(UNSAVE_TRIGGER_TAG))
		{
			return;
		}

		var findTrigger = triggers.Find(x => x.gameObject == other.gameObject);
		if (findTrigger != null)
		{
			triggers.Remove(findTrigger);
		}
	}

	private void OnApplicationPause(bool pause)
	{
		// Acts only when resuming in online play.
		if (!pause && !PhotonNetwork.offlineMode)
		{
			OnResumeGame();
		}
	}

	void OnResumeGame()
	{
		if (InUnsafeZone())
		{
			ResetBall();
		}
		else if (ballMovement.CurMovementState == BallMovement.MovementState.Stopped)
		{
			resetInFirstTrigger = true;
		}
	}

	bool InUnsafeZone()
	{
		return triggers.Count > 0;
	}

	public bool CanCreateResetPos()
	{
		// Inside zones, saving is allowed when at least one current trigger has SaveEnabled;
		// outside every zone it is always allowed.
		if (InUnsafeZone())
		{
			return triggers.Any(trigger => trigger.SaveEnabled);
		}

		return true;
	}
}
