/*
 * Moves the menu camera between fixed poses and keeps it drifting along Bezier loops while idle.
 * Start places it on camPosMenu and starts looping menuPath. MoveToPos stops whatever coroutine is
 * running, lerps to the chosen pose, and then starts that screen's path loop. The path loop keeps
 * the offset between the camera and the path start, so it begins without a jump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuCamera : MonoBehaviour
{
    public enum CameraPosition
    {
        Main,
        DronesBrowse,
    }

    [SerializeField]
    private GameObject camPosMenu;

    /// <summary>
    /// Pose used for the DronesBrowse position.
    /// </summary>
    [SerializeField]
    private GameObject camPosSkin;

    [SerializeField]
    private GameObject camPosTrail;

    [SerializeField]
    private BezierCurve menuPath;

    [SerializeField]
    private BezierCurve workshopPath;

    [SerializeField]
    private float nextPosMoveSpeed = 1;

    /// <summary>
    /// Fraction of the remaining turn applied each frame, not scaled by deltaTime, so the easing
    /// speed depends on the frame rate.
    /// </summary>
    [SerializeField]
    private float idleRotLerp = 0.03f;

    /// <summary>
    /// Fraction of a full path lap per second; with 0 the camera stays at the start of the path.
    /// </summary>
    [SerializeField]
    private float pathSpeed;

    void Start()
    {
        transform.position = camPosMenu.transform.position;
        transform.forward = camPosMenu.transform.forward;

        StartCoroutine(MovingByPath(menuPath));
    }

    /// <summary>
    /// Main pairs camPosMenu with menuPath, and DronesBrowse pairs camPosSkin with workshopPath.
    /// </summary>
    public void MoveToPos(CameraPosition menuCamPos)
    {
        if (menuCamPos == CameraPosition.Main)
        {
            MoveToPos(camPosMenu.transform.position, camPosMenu.transform.forward, () => StartCoroutine(MovingByPath(menuPath)));
        }
        else
        {
            if (menuCamPos == CameraPosition.DronesBrowse)
            {
                MoveToPos(camPosSkin.transform.position, camPosSkin.transform.forward, () => StartCoroutine(MovingByPath(workshopPath)));
            }
        }
    }

    void MoveToPos(Vector3 endPos, Vector3 lookDir, Action EndAction)
    {
        // The path loop never ends by itself, so it has to be stopped or it would fight the move
        // each frame.
        StopAllCoroutines();
        StartCoroutine(MovingToPos(endPos, lookDir, EndAction));
    }

    IEnumerator MovingToPos(Vector3 endPos, Vector3 lookDir, Action EndAction)
    {
        var startPos = transform.position;
        var startForward = transform.forward;
        float curLerp = 0;

        while (curLerp < 1.0f)
        {
            transform.position = Vector3.Lerp(startPos, endPos, curLerp);
            transform.forward = Vector3.Lerp(startForward, lookDir, curLerp);

            // The speed is in lerp fraction per second, so with nextPosMoveSpeed 1 the move takes
            // about a second; the clamp makes the loop end exactly at 1, where the end pose is set.
            curLerp = Mathf.Clamp(curLerp + (Time.deltaTime * nextPosMoveSpeed), 0, 1);
            yield return null;
        }
        transform.position = endPos;
        transform.forward = lookDir;

        // Runs after the final pose is set; here it starts the next path loop.
        EndAction?.Invoke();
    }

    IEnumerator MovingByPath(BezierCurve path)
    {
        float curPath = 0f;

        // Offsets taken at the start keep the camera's current pose relative to the path rather
        // than snapping onto it.
        var posOffset = transform.position - path.GetPointAt(0f);
        var forwardOffset = transform.forward - GetLookDir(0f, path);

        while (true)
        {
            // Wraps the lap, e.g. 1.02 becomes 0.02, so the loop continues seamlessly.
            if (curPath >= 1.0f)
            {
                curPath -= 1.0f;
            }

            transform.position = posOffset + path.GetPointAt(curPath);
            transform.forward = Vector3.Lerp(transform.forward, (forwardOffset + GetLookDir(curPath, path)).normalized, idleRotLerp);

            curPath += Time.deltaTime * pathSpeed;
            yield return null;
        }
    }

    /// <summary>
    /// Takes the forward direction of the first child of the two Bezier points around pathPart and
    /// blends them by the returned percent; if one point is null, the other's child is used alone.
    /// Each point therefore needs at least one child.
    /// </summary>
    Vector3 GetLookDir(float pathPart, BezierCurve path)
    {
        BezierPoint pointOne = null;
        BezierPoint pointTwo = null;

        var pointPercent = path.GetPointsPercent(pathPart, out pointOne, out pointTwo);

        Vector3 lookDir = Vector3.zero;

        if (pointOne == null)
        {
            lookDir = pointTwo.transform.GetChild(0).transform.forward;
        }
        else if (pointTwo == null)
        {
            lookDir = pointOne.transform.GetChild(0).transform.forward;
        }
        else
        {
            lookDir = Vector3.Lerp(pointOne.transform.GetChild(0).transform.forward, pointTwo.transform.GetChild(0).transform.forward, pointPercent);
        }

        return lookDir;
    }
}
