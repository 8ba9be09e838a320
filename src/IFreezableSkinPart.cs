/// <summary>
/// Skin parts that stop their motion while the drone is frozen for a screenshot.
/// </summary>
public interface IFreezableSkinPart
{
    void SwitchFreezeState(bool isFreezed);
}
