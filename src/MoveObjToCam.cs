/*
 * Moves this object under the scene's DirCamera on Start and zeroes its local rotation, so it
 * rides along with that camera.
 */
using UnityEngine;

public class MoveObjToCam : MonoBehaviour
{
    void Start()
    {
        var dirCam = FindObjectOfType<DirCamera>();

        if (dirCam != null)
        {
            transform.parent = dirCam.transform;
            transform.localEulerAngles = new Vector3(0, 0, 0);
        }
    }   
}
