/*
 * Main menu window registered as the static Instance. Pressing play-with-friends disables that
 * button and opens the rooms list. Enabling the window makes the button pressable again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuWindow : Window
{
    public static MenuWindow Instance { get; private set; }

    [SerializeField] private Button playingWithFriendsButton;

    protected override void OnInit()
    {
        // Keeps the first registered window; later windows of this type do not replace it.
        if (Instance != null)
        {
            return;
        }

        Instance = this;
    }

    private void OnEnable()
    {
        playingWithFriendsButton.interactable = true;
    }

    public void PressPlayingWithFriends()
    {
        playingWithFriendsButton.interactable = false;
        RoomsListWindow.Instance.Open();
    }

    private void OnSwitchMultyplayer(bool success)
    {
        if (success)
        {
            RoomsListWindow.Instance.Open();
        }
        else
        {
            playingWithFriendsButton.interactable = true;
        }
    }
}
