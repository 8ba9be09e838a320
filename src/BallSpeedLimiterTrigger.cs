/*
 * Caps the upward speed of any collider on the "Ball" layer while it stays inside this trigger;
 * downward and horizontal velocity pass through unchanged.
 */
using UnityEngine;

public class BallSpeedLimiterTrigger : MonoBehaviour
{
    [SerializeField]
    private float maxYSpeed = 1;

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Ball"))
        {
            var bRb = other.GetComponent<Rigidbody>();
            float yVelocity = 0;

            // Only rising motion is clamped: with maxYSpeed 1, a y velocity of 3 becomes 1, while
            // -3 is kept as is.
            if (bRb.velocity.y > 0)
            {
                yVelocity = Mathf.Clamp(bRb.velocity.y, 0, maxYSpeed);
            }
            else
            {
                yVelocity = bRb.velocity.y;
            }

            bRb.velocity = new Vector3(bRb.velocity.x, yVelocity, bRb.velocity.z);
        }
    }
}
