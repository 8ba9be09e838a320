/// <summary>
/// Level objects that LevelRestarter puts back to their start state.
/// </summary>
public interface IRestartable
{
    void Restart();
}
