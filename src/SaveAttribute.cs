using System;

/// <summary>
/// Marks a field of an ISaveable manager that SaveManager saves and loads.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class SaveAttribute : Attribute
{
}
