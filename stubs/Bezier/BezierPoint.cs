// Stand-in for the Bezier Curve Editor asset's BezierPoint: one anchor of a BezierCurve (its own transform) with the two handles of the segments around it.
using UnityEngine;

public class BezierPoint : MonoBehaviour
{
    // The handles, relative to the point in its local space: handle1 shapes the segment that arrives here, handle2 the one that leaves.
    public Vector3 handle1;
    public Vector3 handle2;

    public BezierCurve curve => GetComponentInParent<BezierCurve>();

    public Vector3 position
    {
        get => transform.position;
        set => transform.position = value;
    }

    public Vector3 localPosition
    {
        get => transform.localPosition;
        set => transform.localPosition = value;
    }

    public Vector3 globalHandle1
    {
        get => transform.TransformPoint(handle1);
        set => handle1 = transform.InverseTransformPoint(value);
    }

    public Vector3 globalHandle2
    {
        get => transform.TransformPoint(handle2);
        set => handle2 = transform.InverseTransformPoint(value);
    }
}
