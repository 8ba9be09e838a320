using UnityEngine;

public static class MathExtensions
{
    /// <summary>
    /// Turns the vector counter-clockwise by the angle in degrees.
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float sin = Mathf.Sin(rad);
        float cos = Mathf.Cos(rad);
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }

    /// <summary>
    /// Cuts the value down to the given number of decimals.
    /// </summary>
    public static float Cutoff(this float value, int decimals)
    {
        float scale = Mathf.Pow(10f, decimals);
        return (int)(value * scale) / scale;
    }
}
