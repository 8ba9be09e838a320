/*
 * Enable switches the static ActiveController to this controller, disabling the previous one
 * first. Each subclass does the actual camera switching in EnableCam and DisableCam, which run
 * after the flags are updated.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class CamControllerBase : MonoBehaviour
{
	public bool IsControllerEnabled { get; protected set; }
	public static CamControllerBase ActiveController { get; private set; }

	public void Enable()
	{
		// A repeated Enable or Disable returns early, so EnableCam or DisableCam is not run twice.
		if (IsControllerEnabled)
		{
			return;
		}

		if (ActiveController != null)
		{
			ActiveController.Disable();
		}
		ActiveController = this;
		IsControllerEnabled = true;

		EnableCam();
	}

	public void Disable()
	{
		if (!IsControllerEnabled)
		{
			return;
		}

		if (IsControllerEnabled)
		{
			IsControllerEnabled = false;
			ActiveController = null;
		}

		DisableCam();
	}

	protected abstract void DisableCam();
	protected abstract void EnableCam();
	public abstract void InstantMoveCamPos();
}
