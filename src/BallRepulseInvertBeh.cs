/*
 * Bounces the object back off colliders on chosen layers. On contact it reverses the velocity
 * recorded in the last FixedUpdate and scales it by a fixed multiplier or by the collider's
 * bounciness. It can also turn the horizontal heading by a random angle, and it moves the object
 * back to its position from two physics steps earlier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BallRepulseInvertBeh : MonoBehaviour
{
    [SerializeField]
    private bool multiplierByBounciness;
    [SerializeField]
    private float repulseMulty = 1f;
    [SerializeField]
    private bool randomizeDir = true;
    [SerializeField]
    private float maxRandAngle = 50f;
    [SerializeField]
    private LayerMask collidersMask;

    private List<Vector3> lastPoses = new List<Vector3>();
    private Rigidbody myRigidbody;
    private Collider myCollider;

    private Vector3 lastVelocity;
    private Vector3 lastPos;

    private void Start()
    {
        myRigidbody = GetComponent<Rigidbody>();
        myCollider = GetComponent<Collider>();
        // Added twice so that lastPoses[0] exists before the first FixedUpdate.
        lastPoses.Add(transform.position);
        lastPoses.Add(transform.position);
    }

    private void FixedUpdate()
    {
        lastVelocity = myRigidbody.velocity;
        lastPoses.Add(transform.position);
        if (lastPoses.Count > 2) lastPoses.RemoveAt(0);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // A collision counts only if the collider's layer bit is set in collidersMask. Example:
        // layer 8 gives 256.
        int layerMask = (1 << collision.collider.gameObject.layer);
        if (((layerMask & collidersMask.value)) == layerMask)
        {
            if (multiplierByBounciness)
            {
                if (randomizeDir)
                {
                    myRigidbody.velocity = GetRandomDir(-lastVelocity) * collision.collider.material.bounciness;
                }
                else
                {
                    myRigidbody.velocity = -lastVelocity * collision.collider.material.bounciness;
                }
            }
            else
            {
                if (randomizeDir)
                {
                    myRigidbody.velocity = GetRandomDir(-lastVelocity) * repulseMulty;
                }
                else
                {
                    myRigidbody.velocity = -lastVelocity * repulseMulty;
                }
            }
            transform.position = lastPoses[0];
        }
    }

    private Vector3 GetRandomDir(Vector3 sourceDir)
    {
        // Flattens the direction onto the horizontal plane while keeping its length.
        Vector3 randDirOnPlane = Vector3.ProjectOnPlane(sourceDir, Vector3.up).normalized * sourceDir.magnitude;
        
        Quaternion rotation = Quaternion.FromToRotation(sourceDir, randDirOnPlane);

        Vector2 randPolarAngle = new Vector2(randDirOnPlane.x, randDirOnPlane.z);

        // A purely vertical direction has no heading to turn, so it is returned unchanged.
        if (randPolarAngle == Vector2.zero)
        {
            return sourceDir;
        }
        // Turned by a random angle drawn from -maxRandAngle to maxRandAngle.
        randPolarAngle = randPolarAngle.Rotate(UnityEngine.Random.Range(-maxRandAngle, maxRandAngle));

        // The inverse rotation tilts the turned horizontal vector back to the original's vertical
        // angle.
        return Quaternion.Inverse(rotation) * new Vector3(randPolarAngle.x, 0, randPolarAngle.y);
        
    }
}
