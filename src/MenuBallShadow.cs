/*
 * Keeps this object at its starting offset from the parent and unrotated, so it follows without
 * spinning.
 */
using UnityEngine;

public class MenuBallShadow : MonoBehaviour
{
    private Vector3 offset;

    private void Start()
    {
        offset = transform.position - transform.parent.position;
    }

    private void LateUpdate()
    {
        transform.rotation = Quaternion.identity;
        transform.position = transform.parent.position + offset;
    }
}
