/*
 * Campaign level-select window. It keeps the selected level panel on the next level after level
 * passed, save load or restart events. On opening it joins the online or offline campaign
 * depending on the auto-matchmaking mode and swaps the multiplayer switch sprite by the result.
 * While open it periodically shows how many players are in online rooms whose C0 property matches
 * the selected level. It also checks the rooms' C1 values once against the game connect version to
 * offer an update.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CampaignWindow : Window
{
    public static CampaignWindow Instance { get; private set; }

    [SerializeField]
    private SelectedLevelPanel selectedLevelPanel;
    [SerializeField]
    private GameObject levelUsersPanel;
    [SerializeField]
    private Text levelUsersCountText;
    [SerializeField]
    private float updateLevelUsersTimer = 2;
    [SerializeField]
    private Sprite multiplayerSwitchOnSprite;
    [SerializeField]
    private Sprite multiplayerSwitchOffSprite;
    [SerializeField]
    private Image multiplayerSwitcherImg;
    [SerializeField]
    private BackToMenuButton backToMenuButton;

    private float updateLevelUsersCooldown;
    private bool isNewSession = true;
    private bool gameVersionIsChecked = false;

    protected override void OnInit()
    {
        // Guard keeps the static event handlers from being added twice.
        if (Instance == this)
            return;
        Instance = this;
        GameProgressManager.LevelPassedEvent += SetNextLevel;
        SaveManager.LoadEndEvent += SetNextLevel;
        LevelRestarter.restartLevelEvent += OnRestartLevel;
    }

    private void OnDestroy()
    {
        GameProgressManager.LevelPassedEvent -= SetNextLevel;
        SaveManager.LoadEndEvent -= SetNextLevel;
        LevelRestarter.restartLevelEvent -= OnRestartLevel;
    }

    private void OnRestartLevel()
    {
        // A restart reopens the current level rather than advancing to the next one.
        var nextLevel = GameProgressManager.Instance.CurLevelData;
        selectedLevelPanel.OpenPanel(nextLevel.sceneName);
        UpdateUsersPanel();
    }

    private void SetNextLevel()
    {
        // Runs on level passed and after a save load, so the panel points at the next level.
        var nextLevel = GameProgressManager.Instance.GetNextLevel();
        selectedLevelPanel.OpenPanel(nextLevel.sceneName);
        UpdateUsersPanel();
    }

    private void OnEnable()
    {
        // Ignores enables that happen before OnInit has registered this instance.
        if (Instance != this)
            return;
        var levelsPassed = GameProgressManager.Instance.levelsPassState.Count(x => x.IsLevelPassed);

        // Only on the first enable of a session is the next level chosen automatically, and only
        // if no level is already selected.
        if (isNewSession)
        {
            if (string.IsNullOrEmpty(SelectedLevelPanel.SelectedLevel))
                SetNextLevel();
            isNewSession = false;
        }

        // Auto-matchmaking for the online campaign goes online; every other mode uses an offline
        // campaign room.
        if (MatchSetupManager.Instance.AutoMatchmakingGameMode == MatchSetupManager.GameMode.OnlineCampaign)
            JoinOnlineCampaign();
        else
            MatchSetupManager.Instance.JoinOfflineCampaignRoom(OnCreateRoom);
    }

    private void Update()
    {
        updateLevelUsersCooldown += Time.deltaTime;
        // Refreshes the user count every updateLevelUsersTimer seconds, 2 by default. The cooldown
        // resets to zero, dropping any overshoot.
        if (updateLevelUsersCooldown >= updateLevelUsersTimer)
        {
            updateLevelUsersCooldown = 0;
            UpdateUsersPanel();
        }

        // Escape only clears the game mode here.
        if (Input.GetKeyDown(KeyCode.Escape))
            MatchSetupManager.Instance.Mode = MatchSetupManager.GameMode.None;
    }

    private void UpdateUsersPanel()
    {
        // The panel shows only in online multiplayer mode with a level selected; otherwise it is
        // hidden.
        if (NetworkManager.Instance.CurMultiplayerMode == NetworkManager.MultiplayerMode.Online &&
            !string.IsNullOrEmpty(SelectedLevelPanel.SelectedLevel))
        {
            // Rooms for the selected level are those whose C0 custom property equals its name. The
            // query is lazy and is summed only in the else branch.
            var rooms = PhotonNetwork.GetRoomList().Where(x => NetworkManager.Instance.ContainsCustomProperty(x, "C0") &&
                NetworkManager.Instance.GetCustomProperty<string>(x, "C0") == SelectedLevelPanel.SelectedLevel);
            // The version check runs once, on the first refresh that sees any room, and that
            // refresh does not update the count. If the highest C1 across all rooms exceeds
            // GameConnectVersion, UpdateWindow opens with this window as the one to return to.
            if (!gameVersionIsChecked && PhotonNetwork.GetRoomList().Length > 0)
            {
                if (PhotonNetwork.GetRoomList().Max(roomInfo => NetworkManager.Instance.GetCustomProperty<int>(roomInfo,
                    "C1")) > GameConfigManager.Instance.GameConnectVersion)
                {
                    UpdateWindow.Instance.prevWindow = this;
                    UpdateWindow.Instance.Open();
                }
                gameVersionIsChecked = true;
            }
            else
            {
                // For example, matching rooms with 3 and 1 players show 4.
                var playersCount = rooms.Sum(x => x.PlayerCount);
                levelUsersCountText.text = playersCount.ToString();
                levelUsersPanel.SetActive(true);
            }
        }
        else
            levelUsersPanel.SetActive(false);
    }

    public void SwitchCampaignMode()
    {
        // Toggles according to the current mode: online switches to offline, anything else goes
        // online.
        if (MatchSetupManager.Instance.Mode == MatchSetupManager.GameMode.OnlineCampaign)
            MatchSetupManager.Instance.JoinOfflineCampaignRoom(OnCreateRoom);
        else
            JoinOnlineCampaign();
    }

    private void JoinOnlineCampaign()
    {
        // Already inside the OnlineCampaign lobby, so no rejoin is made.
        if (PhotonNetwork.insideLobby && PhotonNetwork.lobby.Name == "OnlineCampaign")
            return;
        MatchSetupManager.Instance.JoinOnlineCampaignRoom(null, true, null,
            (success) =>
            {
                // On failure the connection-lost window opens and play falls back to an offline
                // campaign room.
                if (success)
                    OnJoinLobby(success);
                else
                {
                    ConnectionLostWindow.Instance.Open();
                    MatchSetupManager.Instance.JoinOfflineCampaignRoom(OnCreateRoom);
                }
            }
        );
    }

    private void OnJoinLobby(bool success)
    {
        if (success)
        {
            multiplayerSwitcherImg.sprite = multiplayerSwitchOnSprite;
            UpdateUsersPanel();
        }
    }

    private void OnCreateRoom(bool success)
    {
        // Any result from joining the offline room shows the switch as off.
        multiplayerSwitcherImg.sprite = multiplayerSwitchOffSprite;
    }

    public void OnSelectLevel(string levelName)
    {
        selectedLevelPanel.OpenPanel(levelName);
        UpdateUsersPanel();
    }

    public void BackToMenu()
    {
        // Clears the mode before the shared back handling.
        MatchSetupManager.Instance.Mode = MatchSetupManager.GameMode.None;
        backToMenuButton.Back();
    }
}
