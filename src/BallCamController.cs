using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses the camera controller that follows the ball: the one of the camera trigger the ball is
/// in, the follow camera elsewhere.
/// </summary>
public class BallCamController : MonoBehaviour
{
    private List<CamTrigger> curCamTriggers = new List<CamTrigger>();
    private List<Collider> curTriggersHit = new List<Collider>();

    private void Awake()
    {
        BallHoleBeh.UsedControlPointEvent += OnUsedControlPoint;
    }

    private void OnDestroy()
    {
        BallHoleBeh.UsedControlPointEvent -= OnUsedControlPoint;
    }

    /// <summary>
    /// Back on a control point, the level's fly-over may be due; it hands the view back to the
    /// ball's camera when it ends.
    /// </summary>
    private void OnUsedControlPoint()
    {
        if (FindObjectOfType<DemoFlightCamera>() != null && DemoFlightCamera.Instance.NeedDemoFlight())
        {
            DemoFlightCamera.Instance.StartFlight(UpdateCam);
        }
    }

    /// <summary>
    /// The observe camera that orbits this ball's skin hears which triggers the ball is in.
    /// </summary>
    private void SendTriggersHit()
    {
        if (FindObjectOfType<MovableObserveCamController>() != null)
        {
            MovableObserveCamController.Instance.OnTargetTriggered(curTriggersHit);
        }
    }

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
        curTriggersHit.Add(other);
        SendTriggersHit();
        CamTrigger camTrigger = other.GetComponent<CamTrigger>();
        if (camTrigger != null && !curCamTriggers.Contains(camTrigger))
        {
            curCamTriggers.Add(camTrigger);
            UpdateCam();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        curTriggersHit.Remove(other);
        SendTriggersHit();
        CamTrigger camTrigger = other.GetComponent<CamTrigger>();
        if (camTrigger != null && curCamTriggers.Remove(camTrigger))
        {
            UpdateCam();
        }
    }
}
