/*
 * Fires the next-match input, then hides this button when the game mode has any friends-mode bit
 * set.
 */
using UnityEngine;

public class NextMatchButton : MonoBehaviour
{
	public void OnPressNextMatch()
	{
		Telranex.Input.FirePressNextMatch();
		
		if ((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0)
		{
			gameObject.SetActive(false);
		}
	}
}
