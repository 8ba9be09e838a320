/*
 * Wraps the scene's tracking camera rig, enabling or disabling its child Camera and AudioListener
 * together and easing its transform toward goals. The first Init to run claims the static
 * instance, and later calls return early. Instance runs Init on a found object if none has claimed
 * it yet. Both UpdateCamPos overloads lerp the position first and then the rotation.
 */
using UnityEngine;

public class TrackingCamera : MonoBehaviour
{
    private static TrackingCamera instance;
    
    private Camera myCam;

    private AudioListener audioListener;

    private bool isEnabled;

    public static TrackingCamera Instance
    {
        get
        {
            if (instance == null)
            {
                FindObjectOfType<TrackingCamera>().Init();
            }

            return instance;
        }
    }

    public void Start()
    {
        Init();
    }

    private void Init()
    {
        // Only the first initialized rig becomes the instance and gets its camera and listener
        // cached.
        if (instance != null)
        {
            return;
        }

        instance = this;
        // Inactive children are included, so a disabled camera or listener is still found.
        myCam = GetComponentInChildren<Camera>(true);
        audioListener = GetComponentInChildren<AudioListener>(true);
    }

    public void DisableCam()
    {
        myCam.enabled = false;
        audioListener.enabled = false;
        isEnabled = false;
    }

    public void EnableCam()
    {
        myCam.enabled = true;
        audioListener.enabled = true;
        isEnabled = true;
    }

    public void UpdateCamPos(float lerpPos, float lerpRot, Vector3 camPos, Vector3 targetPos)
    {
        transform.position = Vector3.Lerp(transform.position, camPos, lerpPos);
        // The look direction is measured from the position already moved this step, not the
        // previous one.
        var newRot = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation((targetPos - transform.position).normalized), lerpRot);
        transform.rotation = newRot;
    }

    public void UpdateCamPos(float lerpPos, float lerpRot, Vector3 camPos, Quaternion camRot)
    {
        transform.position = Vector3.Lerp(transform.position, camPos, lerpPos);
        transform.rotation = Quaternion.Lerp(transform.rotation, camRot, lerpRot);
    }

    /// <summary>
    /// The rotation that would face targetPos from the current position, with no lerp applied.
    /// </summary>
    public Quaternion GetNextRot(Vector3 targetPos)
    {
        return Quaternion.LookRotation((targetPos - transform.position).normalized);
    }
}
