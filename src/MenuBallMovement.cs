/*
 * Runs this object around a Bezier curve in a loop and rolls it, with coroutines that share
 * curPathPart and the current speeds. StartMove cancels any pending stop, and starts acceleration
 * and movement if they are not already running. StopMove starts a deceleration that waits for one
 * of two stopping zones and ramps the speed down over accelerateDistance of the path. It then ends
 * the movement, snaps the object to the curve's midpoint or end, and invokes the callback once.
 * The coroutine handles are nulled when each coroutine finishes, so the start and stop calls can
 * check what is active.
 */
using System.Collections;
using UnityEngine;

public class MenuBallMovement : MonoBehaviour
{
    [SerializeField] private float maxRotSpeed = 600f;
    [SerializeField] private float minRotSpeed = 60f;
    [SerializeField] private float maxMoveSpeed = 1f;
    [SerializeField] private float minMoveSpeed = 0.1f;
    /// <summary>
    /// Fraction of the curve parameter covered by each speed ramp; it also sets where stopping
    /// zones begin.
    /// </summary>
    [Range(0f, 1f)] [SerializeField] private float accelerateDistance = 0.2f;
    [SerializeField] private BezierCurve moveCurve;

    private float curMoveSpeed;
    private float curRotSpeed;

    [SerializeField] private bool alignBallToForward;
    /// <summary>
    /// Curve parameter from 0 to 1; it wraps to 0 after reaching 1, so the path loops.
    /// </summary>
    private float curPathPart;
    /// <summary>
    /// Total roll angle, needed when alignBallToForward resets the orientation every frame.
    /// </summary>
    private float angleSumm;

    private Coroutine accelerationCor;
    private Coroutine decelerationCor;
    private Coroutine moveCor;
    private System.Action MoveEndCallback;

    private void Start()
    {
        transform.position = moveCurve.GetPointAt(0f);
        transform.LookAt(moveCurve.GetPointAt(0.01f));
    }

    private void OnDestroy()
    {
    }

    public void StartMove()
    {
        if (decelerationCor != null)
            {
            StopCoroutine(decelerationCor);
            decelerationCor = null;
        }

        if (curMoveSpeed < maxMoveSpeed && accelerationCor == null)
            accelerationCor = StartCoroutine(Accelerating());
        if (moveCor == null)
            moveCor = StartCoroutine(Moving());
    }

    /// <summary>
    /// Ignored while a deceleration is already running, in which case the new callback is dropped.
    /// </summary>
    public void StopMove(System.Action MoveEndCallback)
    {
        if (decelerationCor == null)
        {
            decelerationCor = StartCoroutine(Decelerating());
            this.MoveEndCallback = MoveEndCallback;

        }
    }
    private IEnumerator Moving()
    {
        while (true)
        {
            if (curPathPart >= 1f)
            {
                curPathPart = 0f;
            }

            var prevPos = transform.position;
            // Speed is in curve parameter per second, so 0.5 covers the whole parameter range in 2
            // seconds, whatever the curve's length.
            curPathPart = Mathf.Clamp(curPathPart + Time.deltaTime * curMoveSpeed, 0, 1f);
            transform.position = moveCurve.GetPointAt(curPathPart);
            var deltaVec = transform.position - prevPos;
            if (deltaVec.magnitude != 0f)
            {
                // For flat motion (y = 0) this axis is horizontal and perpendicular to the
                // movement; (1, 0, 0) gives (0, 0, 1).
                var curRotAxis =  new Vector3(-deltaVec.z, deltaVec.y, deltaVec.x);
                if (alignBallToForward)
                {
                    // Setting forward discards the previous roll, so the accumulated angle is
                    // applied instead of a per-frame step.
                    transform.forward = deltaVec;
                    angleSumm += curRotSpeed * Time.deltaTime;
                    transform.Rotate(curRotAxis, -angleSumm);
                }
                else transform.Rotate(curRotAxis, -curRotSpeed * Time.deltaTime);
            }
            yield return null;
        }
    }

    private IEnumerator Accelerating()
    {
        var prevPathPart = curPathPart;
        var accelPathPart = 0f;
        while (accelPathPart < accelerateDistance)
        {
            // Handles wrapping past 1; with prev 0.98 and cur 0.02, the distance added is 1 + 0.02
            // - 0.98 = 0.04.
            if (prevPathPart <= curPathPart) accelPathPart += curPathPart - prevPathPart;
            else accelPathPart += 1f + curPathPart - prevPathPart;
            prevPathPart = curPathPart;
            // The lower clamp bound is the current speed, so this ramp never slows an object that
            // is already faster.
            curMoveSpeed = Mathf.Clamp(Mathf.Lerp(minMoveSpeed, maxMoveSpeed, accelPathPart / accelerateDistance), curMoveSpeed, maxMoveSpeed);
            curRotSpeed = Mathf.Clamp(Mathf.Lerp(minRotSpeed, maxRotSpeed, accelPathPart / accelerateDistance), curRotSpeed, maxRotSpeed);

            yield return null;
        }
        accelerationCor = null;
    }

    private IEnumerator Decelerating()
    {

        bool isMiddlePathDecelerating = false;
        // With accelerateDistance 0.2, a position inside (0.3, 0.8) waits until 0.8 and stops at
        // the end (1). Any other position waits until it is in [0.3, 0.8), decelerates from there
        // and stops at the midpoint (0.5).
        if (curPathPart > 1f / 2f - accelerateDistance && curPathPart < 1f - accelerateDistance)
        {
            while (curPathPart < 1f - accelerateDistance)
            {
                yield return null;
            }

        }else
        {
            isMiddlePathDecelerating = true;
            while (curPathPart >= 1f - accelerateDistance || curPathPart < 1f / 2f - accelerateDistance)
            {
                yield return null;
            }
        }
        // Stops acceleration only once braking begins, so the speed keeps rising during the wait.
        if (accelerationCor != null)
        {
            StopCoroutine(accelerationCor);
            accelerationCor = null;
        }

        var prevPathPart = curPathPart;
        var decelPathPart = 0f;
        while (decelPathPart < accelerateDistance)
        {
            if (prevPathPart <= curPathPart) decelPathPart += curPathPart-prevPathPart;
            else decelPathPart += 1f + curPathPart - prevPathPart;
            prevPathPart = curPathPart;
            // The upper clamp bound is the current speed, so braking never speeds the object up.
            curMoveSpeed = Mathf.Clamp(Mathf.Lerp(maxMoveSpeed, minMoveSpeed, decelPathPart / accelerateDistance), minMoveSpeed, curMoveSpeed);
            curRotSpeed = Mathf.Clamp(Mathf.Lerp(maxRotSpeed, minRotSpeed, decelPathPart / accelerateDistance), minRotSpeed, curRotSpeed);
            yield return null;
        }

        decelerationCor = null;

        StopCoroutine(moveCor);
        moveCor = null;

        // Snapping covers the distance still travelled at minimum speed, so the object always
        // rests exactly at 0.5 or 1.
        if (isMiddlePathDecelerating)
            transform.position = moveCurve.GetPointAt(0.5f);
        else
            transform.position = moveCurve.GetPointAt(1f);

        if (MoveEndCallback != null)
        {
            MoveEndCallback();
            MoveEndCallback = null;
        }
    }
}
