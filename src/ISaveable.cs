/// <summary>
/// Marks the managers whose [Save] fields SaveManager keeps.
/// </summary>
public interface ISaveable
{
}
