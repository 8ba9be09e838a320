/// <summary>
/// Parts of a window that are told when their window opens or closes.
/// </summary>
public interface IWindowChild
{
    void WindowChangeState(bool windowEnabled);
}
