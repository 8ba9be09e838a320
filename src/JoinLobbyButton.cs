/*
 * Switches networking to online mode, then joins a named lobby and opens the next window on
 * success. The button stays non-interactable while the two asynchronous steps run, so repeated
 * presses cannot start them twice.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class JoinLobbyButton : MonoBehaviour, IInitializableUI
{
    private Button myButton;

    [SerializeField] private string lobbyName = "Friends";

    [SerializeField] private Window nextWindow;

    public void OnInitializeUI()
    {
        myButton = GetComponent<Button>();
    }

    public void JoinLobby()
    {
        // Re-enabled if the mode switch fails, or after the lobby join answers, whether or not the
        // join succeeded.
        myButton.interactable = false;

        NetworkManager.Instance.SwitchMultiplayer(NetworkManager.MultiplayerMode.Online, OnSwitchEnd);
    }

    private void OnSwitchEnd(bool success)
    {
        if (success)
        {
            NetworkManager.Instance.JoinLobby(lobbyName, OnJoinLobby);
        }
        else
        {
            myButton.interactable = true;
        }
    }

    private void OnJoinLobby(bool success)
    {
        myButton.interactable = true;
        if (success)
        {
            nextWindow.Open();
        }
    }
}
