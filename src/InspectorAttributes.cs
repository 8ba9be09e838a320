using UnityEngine;

/// <summary>
/// Shows a field in the inspector without letting it be edited.
/// </summary>
public class ReadonlyInspectorAttribute : PropertyAttribute
{
}

/// <summary>
/// Draws a titled separator line above a field in the inspector.
/// </summary>
public class SeparatorAttribute : PropertyAttribute
{
    public enum Colors
    {
        WHITE
    }

    public readonly string title;
    public readonly Colors color;
    public readonly float space;

    public SeparatorAttribute(string title, Colors color, float space)
    {
        this.title = title;
        this.color = color;
        this.space = space;
    }
}
