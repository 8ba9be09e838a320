/*
 * Restarts the match on press, and on each window state change shows itself only when the game
 * mode has no bits in the friends mask.
 */
using UnityEngine;

public class RestartButton : MonoBehaviour, IWindowChild
{
    public void OnPressRestart()
    {
        ManagerBase<MatchManager>.Instance.RestartMatch();
    }

    public void WindowChangeState(bool windowEnabled)
    {
        gameObject.SetActive((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) == 0);
    }
}
