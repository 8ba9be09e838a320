// Stand-in for the Bezier Curve Editor asset's BezierCurve (with the game's own GetPointsPercent and GetPointIndex): cubic segments between the BezierPoints of its children, in hierarchy order.
using System;
using UnityEngine;

public class BezierCurve : MonoBehaviour
{
    const int SamplesPerSegment = 32;

    BezierPoint[] Points => GetComponentsInChildren<BezierPoint>(true);

    // The arc length of the whole curve, summed from sampled segments.
    public float length
    {
        get
        {
            BezierPoint[] points = Points;
            float sum = 0f;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                sum += SegmentLength(points[i], points[i + 1]);
            }
            return sum;
        }
    }

    // t in 0..1 picks the segment by its share of the curve's length; inside the segment the rest of t is the cubic parameter.
    public Vector3 GetPointAt(float t)
    {
        BezierPoint[] points = Points;
        if (points.Length == 0)
        {
            throw new InvalidOperationException("BezierCurve " + name + " has no points");
        }
        if (points.Length == 1)
        {
            return points[0].position;
        }
        int segment = Locate(points, t, out float local);
        return Cubic(points[segment], points[segment + 1], local);
    }

    // The two points around t and how far t is from the first to the second (0..1, as GetPointAt maps t). Before the curve
    // (t < 0) p1 is null and p2 the first point; at or past its end (t >= 1) p1 is the last point and p2 null; both give 0.
    public float GetPointsPercent(float t, out BezierPoint p1, out BezierPoint p2)
    {
        BezierPoint[] points = Points;
        p1 = null;
        p2 = null;
        if (points.Length == 0)
        {
            return 0f;
        }
        if (t < 0f)
        {
            p2 = points[0];
            return 0f;
        }
        if (t >= 1f || points.Length == 1)
        {
            p1 = points[points.Length - 1];
            return 0f;
        }
        int segment = Locate(points, t, out float local);
        p1 = points[segment];
        p2 = points[segment + 1];
        return local;
    }

    // The point's place in the curve, or -1 when it is not one of its points.
    public int GetPointIndex(BezierPoint point) => Array.IndexOf(Points, point);

    // Needs two points or more; segments of a curve without length share it evenly.
    static int Locate(BezierPoint[] points, float t, out float local)
    {
        int count = points.Length - 1;
        t = Mathf.Clamp01(t);
        var lengths = new float[count];
        float total = 0f;
        for (int i = 0; i < count; i++)
        {
            total += lengths[i] = SegmentLength(points[i], points[i + 1]);
        }
        float start = 0f;
        for (int i = 0; i < count; i++)
        {
            float share = total > 0f ? lengths[i] / total : 1f / count;
            if (t < start + share || i == count - 1)
            {
                local = share > 0f ? Mathf.Clamp01((t - start) / share) : 0f;
                return i;
            }
            start += share;
        }
        local = 0f;
        return 0;
    }

    static Vector3 Cubic(BezierPoint a, BezierPoint b, float t)
    {
        float u = 1f - t;
        return u * u * u * a.position + 3f * u * u * t * a.globalHandle2 + 3f * u * t * t * b.globalHandle1 + t * t * t * b.position;
    }

    static float SegmentLength(BezierPoint a, BezierPoint b)
    {
        float sum = 0f;
        Vector3 last = a.position;
        for (int i = 1; i <= SamplesPerSegment; i++)
        {
            Vector3 next = Cubic(a, b, i / (float)SamplesPerSegment);
            sum += Vector3.Distance(last, next);
            last = next;
        }
        return sum;
    }
}
