/*
 * Holds the moving block's rigidbody and the offset added to route positions.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BlockTrapTransform : MonoBehaviour
{

    [SerializeField]
    public Rigidbody myRigidbody;
    [SerializeField]
    public Vector3 waypointsOffset;

}
