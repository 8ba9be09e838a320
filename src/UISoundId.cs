/// <summary>
/// The UI sounds a button can play.
/// </summary>
public enum UISoundId
{
    Click
}
