using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses the camera controller that follows the ball: the one of the camera trigger the ball is
/// in, the follow camera elsewhere.
/// </summary>
public class BallCamController : MonoBehaviour
{
    private List<CamTrigger> curCamTriggers = new List<CamTrigger>();

    /// <summary>
    /// Stops the follow camera where it is, e.g. while the ball falls out; the next instant move
    /// lets it follow again.
    /// </summary>
    public void FreezeCam()
    {
        if (CamControllerBase.ActiveController is DirCamController dirCamController)
        {
            dirCamController.isFreezed = true;
        }
    }

    public void LerpCamPosInstant()
    {
        if (CamControllerBase.ActiveController != null)
        {
            CamControllerBase.ActiveController.InstantMoveCamPos();
        }
    }

    /// <summary>
    /// Enables the controller of the camera trigger entered last, or the follow camera when the
    /// ball is in none.
    /// </summary>
    public void UpdateCam()
    {
        CamControllerBase camController = curCamTriggers.Count > 0 ? curCamTriggers[curCamTriggers.Count - 1].camController : null;
        if (camController == null)
        {
            camController = DirCamController.Instance;
        }

        camController.Enable();
    }

    private void OnTriggerEnter(Collider other)
    {
        CamTrigger camTrigger = other.GetComponent<CamTrigger>();
        if (camTrigger != null && !curCamTriggers.Contains(camTrigger))
        {
            curCamTriggers.Add(camTrigger);
            UpdateCam();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        CamTrigger camTrigger = other.GetComponent<CamTrigger>();
        if (camTrigger != null && curCamTriggers.Remove(camTrigger))
        {
            UpdateCam();
        }
    }
}
