/*
 * Pause menu for a running match. On enable it shows details for the active scene's level, hides
 * the player count panel, and decides whether the stop-match button appears. Pressing Escape
 * returns to the game window.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenuWindow : Window
{
    public static PauseMenuWindow Instance { get; private set; }

    [SerializeField] private SelectedLevelPanel selectedLevelPanel;
    [SerializeField] private GameObject levelUsersCountPanel;
    [SerializeField] private GameObject stopMatchButton;

    protected override void OnInit()
    {
        if (Instance == this)
        {
            return;
        }

        Instance = this;
    }

    private void OnEnable()
    {
        // Instance is set in OnInit, so the level panel is filled only after that has run.
        if (Instance != null)
        {
            selectedLevelPanel.OpenPanel(SceneManager.GetActiveScene().name);
        }

        levelUsersCountPanel.SetActive(false);

        // Stopping is offered only to the master client in a friends mode. In FriendsArenaBet it
        // also requires the match state to be NextMatchAttempt; every other friends mode shows the
        // button regardless of state.
        bool isFriendsMask = (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0;
        bool stopMatchButtonShouldActive = isFriendsMask && PhotonNetwork.isMasterClient && (
                                                                      ManagerBase<MatchSetupManager>.Instance.Mode != MatchSetupManager.GameMode.FriendsArenaBet ||
                                                                      ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsArenaBet &&
                                                                      ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.NextMatchAttempt
                                                                      );

        stopMatchButton.SetActive(stopMatchButtonShouldActive);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GameWindow.Instance.Open();
        }
    }

    public void StopMatch()
    {
        ManagerBase<MatchManager>.Instance.StopMatch();
    }
}
