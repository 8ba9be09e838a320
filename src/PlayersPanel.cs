/*
 * Shows the list of players in the current Photon room, keeping one PlayerRow per client in
 * RoleManager.Clients. OnInitializeUI subscribes to room, client list, match state, window, scene
 * and restart events; OnDestroy removes the same handlers. Each event and a periodic timer in
 * Update call UpdatePlayersTableData, which rebuilds header texts, adds and removes rows, sets the
 * stop match button, updates every row and re-sorts by skill. Match state changes and window
 * openings switch the panel on or off. When a match ends the panel slides sideways, and it returns
 * on scene load or restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telranex.Network;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

//--------------------------------------------------------------------
/// <summary>
/// Панель-список игроков мултиплеерной комнаты.
/// </summary>
//--------------------------------------------------------------------
public class PlayersPanel : MonoBehaviour, IInitializableUI {
    /// <summary>
    /// Raised without arguments whenever the panel is enabled or disabled, except on disable after
    /// the managers are gone.
    /// </summary>
    public static event Action ChangePanelStateEvent;

    [SerializeField] private float updateFrequencyWhenOpen = 0.5f;
    [SerializeField][Tooltip("Указывается верхнеуровневый RectTransform для смещения всей панели во время конца игры")]
    private RectTransform rectTransformMainPanel;
    [SerializeField] private float panelOffsetDistance;
    [SerializeField] private Text playersCountText;
    [SerializeField] private Text matchesNumberText;
    [SerializeField] private Text roomNameText;
    [SerializeField] private I2.Loc.Localize roomNameLocalize;
    [SerializeField] private GameObject playerRowPrefab;
    [SerializeField] private Transform tableTransform;
    [SerializeField] private I2.Loc.Localize infoLoc;
    [SerializeField] private GameObject infoPanelGO;
    [SerializeField] private Button stopMatchButton;
    [SerializeField] private CanvasGroup stopMatchButtonCanvasGroup;

    /// <summary>
    /// Seconds since the last periodic refresh; reset when it reaches updateFrequencyWhenOpen and
    /// on enable.
    /// </summary>
    private float curUpdateCooldown;

    /// <summary>
    /// One row per client currently in the room, kept in display order after each SortPlayersList
    /// call.
    /// </summary>
    private List<PlayerRow> playerRowList = new List<PlayerRow>();
    
    //--------------------------------------------------------------------
    public void OnInitializeUI() {
        // Handlers are only attached here, so the panel does not react to any event until
        // OnInitializeUI has run.
        NetworkManager.JoinRoomEvent += OnJoinRoom;
        NetworkManager.LeftedRoomEvent += OnLeftedRoom;

        RoleManager.updateClientsListEvent += OnUpdateClientsList;        
        MatchManager.ChangeStateEvent += OnLevelManagerChangeState;

        Window.WindowOpenedEvent += OnWindowOpened;
        PlayerStatsManager.playingEndEvent += OnPlayingEnd;
        
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        LevelRestarter.restartLevelEvent += OnRestartLevel;
    }

    //--------------------------------------------------------------------
    private void OnDestroy() {
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
        NetworkManager.LeftedRoomEvent -= OnLeftedRoom;

        RoleManager.updateClientsListEvent -= OnUpdateClientsList;
        MatchManager.ChangeStateEvent -= OnLevelManagerChangeState;

        Window.WindowOpenedEvent -= OnWindowOpened;

        PlayerStatsManager.playingEndEvent -= OnPlayingEnd;

        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        LevelRestarter.restartLevelEvent -= OnRestartLevel;
    }

    //--------------------------------------------------------------------
    private void OnPlayingEnd() {
        // The panel is shifted out when a match ends and put back on any scene load or level
        // restart.
        PanelOffset(true);
    }

    //--------------------------------------------------------------------
    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode) {
        PanelOffset(false);
    }

    //--------------------------------------------------------------------
    private void OnRestartLevel() {
        PanelOffset(false);
    }

    //--------------------------------------------------------------------
    /// <summary>
    /// Смещение панели если окончен матч, и обратно на место если началась игра.
    /// </summary>
    //--------------------------------------------------------------------
    private void PanelOffset(bool matchIsOver) {
        // The direction follows hand setting: right-handed layouts move localPosition.x to
        // +panelOffsetDistance, others move anchoredPosition.x to −panelOffsetDistance. Both
        // branches keep the current y.
        if (matchIsOver) {
            if (ManagerBase<SettingsManager>.Instance.handUse == InterfaceMirroringController.HandUse.RightHand) {
                rectTransformMainPanel.localPosition = 
                    new Vector3(panelOffsetDistance, rectTransformMainPanel.localPosition.y, rectTransformMainPanel.localPosition.z);
            } else {
                // этот вариант работает адекватнее всего, но сравнить по девайсам не выходит
                rectTransformMainPanel.anchoredPosition = 
                    new Vector2(-1f*panelOffsetDistance, rectTransformMainPanel.localPosition.y);
            }
        } else {
            // Reset mirrors the offset branch, using the same position property per hand setting
            // and setting x to 0.
            if (ManagerBase<SettingsManager>.Instance.handUse == InterfaceMirroringController.HandUse.RightHand) {
                rectTransformMainPanel.localPosition = new Vector3(0, rectTransformMainPanel.localPosition.y, rectTransformMainPanel.localPosition.z);
            } else {
                rectTransformMainPanel.anchoredPosition = new Vector3(0, rectTransformMainPanel.localPosition.y, rectTransformMainPanel.localPosition.z);
            }
        }
    }

    private void OnEnable() {
        // Refreshes immediately on enable and restarts the timer, so the next periodic refresh
        // comes a full interval later.
        UpdatePlayersTableData();
        curUpdateCooldown = 0f;
        ChangePanelStateEvent?.Invoke();
    }

    private void OnDisable() {
        // might be m.b. after singleton destruction
        if (!Managers.IsExist) {
            return;
        }
        ChangePanelStateEvent?.Invoke();
    }

    //--------------------------------------------------------------------
    private void Update() {
        // Time.deltaTime is scaled time, so the periodic refresh pauses while Time.timeScale is 0.
        curUpdateCooldown += Time.deltaTime;
        if (curUpdateCooldown >= updateFrequencyWhenOpen)
        {
            curUpdateCooldown = 0.0f;
            UpdatePlayersTableData();
        }

        // While waiting to start, Update alone owns the info text and hides the stop button.
        // UpdatePlayersTableData skips these controls in this state.
        if (ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.PrePlayWaiting) {
            if (ManagerBase<LevelLoadManager>.Instance.IsAllPlayersLoaded()) {
                // The term is set only on a change and re-localized only when the countdown value
                // differs from the cached one, so the text is not rebuilt every frame.
                if (infoLoc.Term != "playersPanel/getReady") {
                    infoLoc.SetTerm("playersPanel/getReady");
                    infoLoc.OnLocalize(true);
                }
                if (ManagerBase<MatchManager>.Instance.GetReadySec != prevGetReadySec) {
                    infoLoc.OnLocalize(true);
                }
                prevGetReadySec = ManagerBase<MatchManager>.Instance.GetReadySec;

                // activeSelf checks avoid calling SetActive every frame with an unchanged value.
                if (stopMatchButton.gameObject.activeSelf) {
                    stopMatchButton.gameObject.SetActive(false);
                }

                if (!infoPanelGO.activeSelf) {
                    infoPanelGO.SetActive(true);
                }
            } else {
                if (infoLoc.Term != "playersPanel/waiting") {
                    infoLoc.SetTerm("playersPanel/waiting");
                    infoLoc.OnLocalize(true);
                }
                if (ManagerBase<LevelLoadManager>.Instance.LoadTimeLeft != prevTimeLeftSec) {
                    infoLoc.OnLocalize(true);
                }
                prevTimeLeftSec = ManagerBase<LevelLoadManager>.Instance.LoadTimeLeft;

                if (stopMatchButton.gameObject.activeSelf) {
                    stopMatchButton.gameObject.SetActive(false);
                }

                if (!infoPanelGO.activeSelf) {
                    infoPanelGO.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Last countdown values seen by Update, used to detect when the info text needs re-localizing.
    /// </summary>
    private int prevGetReadySec = 0;
    private int prevTimeLeftSec = 0;
    //--------------------------------------------------------------------
    private void OnJoinRoom(NetworkManager.JoinRoomType joinType) {
        UpdatePlayersTableData();
    }

    //--------------------------------------------------------------------
    private void OnLeftedRoom(NetworkManager.LeftRoomType leftRoomType) {
        UpdatePlayersTableData();
    }

    //--------------------------------------------------------------------
    private void OnUpdateClientsList() {

        // Removes rows whose player is no longer in RoleManager.Clients, one per pass, until a
        // pass finds none. Unlike the removal in UpdatePlayersTableData, this runs even when not
        // in a room or offline.
        PlayerRow staleRow = null;
        do {
            staleRow = playerRowList.Find(playerRow =>
                !ManagerBase<RoleManager>.Instance.Clients.Any(client => client == playerRow.player));

            if (staleRow != null) {
                Destroy(staleRow.gameObject);
                playerRowList.Remove(staleRow);
            }
        } while (staleRow != null);

        // Rows for newly added clients are created by this refresh.
        UpdatePlayersTableData();
    }

    //--------------------------------------------------------------------
    private void OnLevelManagerChangeState(MatchManager.State prevState, MatchManager.State curState) {
        // Menu loading, playing and menu states hide the panel. Loading, pre-play and next-attempt
        // states show it only in friends modes. Any other state leaves visibility as it is.
        if (curState == MatchManager.State.LoadingMenu || curState == MatchManager.State.Playing || curState == MatchManager.State.InMenu) {
            gameObject.SetActive(false);
        } else if ((curState == MatchManager.State.LoadingLevel || curState == MatchManager.State.PrePlayWaiting || curState == MatchManager.State.NextMatchAttempt) &&
                   (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0) {
            gameObject.SetActive(true);
        }

        UpdatePlayersTableData();
    }

    //--------------------------------------------------------------------
    public void ChangeActiveState() {
        // match restart or next match is pvp, not friends
        // pvp game started (in match)
        if (ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.Playing ||
            ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.NextMatchAttempt &&
            (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) == 0) {
            // Toggling only works during a PvP match; in every other state the call has no effect.
            gameObject.SetActive(!gameObject.activeSelf);
        }
    }

    //--------------------------------------------------------------------
    private void OnWindowOpened(Window prevWindow) {
        // This handler can only hide the panel; it is never shown here, even when the game or
        // waiting window opens.
        if (Window.CurWindow != GameWindow.Instance && Window.CurWindow != WaitingWindow.Instance) {
            gameObject.SetActive(false);
        }
    }

    //--------------------------------------------------------------------
    private void UpdatePlayersTableData() {
        // Outside a room or in offline mode nothing is updated, including row removal.
        if (!PhotonNetwork.inRoom || NetworkManager.Instance.CurMultiplayerMode == NetworkManager.MultiplayerMode.Offline) {
            return;
        }
        // Example: 3 players in an 8-slot room shows "3/8".
        playersCountText.text = $"{PhotonNetwork.room.PlayerCount}/{PhotonNetwork.room.MaxPlayers}";

        if ((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0) {
            // In friends modes the room name is plain text, so the Localize component is disabled
            // to stop it overwriting the text.
            roomNameText.text = NetworkManager.Instance.GetDisplayedRoomName(PhotonNetwork.room);

            // items sometimes replced, so we dont know anymore, see FriendBattlePanel.SetArenaParams()
            if (roomNameLocalize.enabled) {
                roomNameLocalize.enabled = false;
            }
        } else {
            // The level name is only localized while the panel is visible in the hierarchy. The
            // room's "C0" property is passed to Database.GetLevelData, and its levelNumber builds
            // the term; for example levelNumber 7 gives "FullLevelNames/Level7Full".
            if (gameObject.activeInHierarchy) {
                if (!roomNameLocalize.enabled) {
                    roomNameLocalize.enabled = true;
                }
                var data = Database.GetLevelData(NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "C0"));
                roomNameLocalize.SetTerm($"FullLevelNames/Level{data.levelNumber}Full");
                roomNameLocalize.OnLocalize(false);
            }
        }

        // Both numbers are clamped to at least 1, so a match number of 0 with 3 matches shows
        // "1/3".
        matchesNumberText.text = Mathf.Clamp(ManagerBase<MatchManager>.Instance.CurMatchNumber, 1, int.MaxValue).ToString();
        matchesNumberText.text += "/";
        matchesNumberText.text += Mathf.Clamp(ManagerBase<MatchManager>.Instance.NumberOfMatches, 1, int.MaxValue);

        foreach (var player in ManagerBase<RoleManager>.Instance.Clients) {
            if (playerRowList.Find(x => x.player == player) == null) {
                // The PlayerRow may sit on a child of the prefab root, including an inactive one.
                var go = Instantiate(playerRowPrefab, tableTransform);
                var playerRow = go.GetComponentInChildren<PlayerRow>(true);

                playerRowList.Add(playerRow);
                playerRow.transform.SetAsLastSibling();

                // The player is assigned after the row is added; the row's UI is first filled by
                // the UpdateUI loop below.
                playerRow.player = player;
            }
        }

        // delete left players
        for (var i = 0; i < playerRowList.Count;) {
            var playerRow = playerRowList[i];
            if (!ManagerBase<RoleManager>.Instance.Clients.Contains(playerRow.player)) {
                Destroy(playerRow.gameObject);
                playerRowList.Remove(playerRow);
            } else {
                ++i;
            }
        }
            
        // Outside loading and pre-play, this method owns the stop button and info panel; in those
        // two states Update controls them.
        if (ManagerBase<MatchManager>.Instance.MyState != MatchManager.State.LoadingLevel &&
            ManagerBase<MatchManager>.Instance.MyState != MatchManager.State.PrePlayWaiting) {
            // stop match button
            stopMatchButton.gameObject.SetActive((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0);
            // we cant stop match on arena bet mode, otherwise fake result with 0 coins win will be shown
            stopMatchButton.interactable = PhotonNetwork.isMasterClient &&
                                           (ManagerBase<MatchSetupManager>.Instance.Mode !=
                                            MatchSetupManager.GameMode.FriendsArenaBet ||
                                            ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsArenaBet &&
                                            ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.NextMatchAttempt);

            infoPanelGO.SetActive(false);
        }

        // if button is interactable, alpha 100%, if not so 70%
        if (stopMatchButton.interactable) {
            stopMatchButtonCanvasGroup.alpha = 1f;
        } else {
            stopMatchButtonCanvasGroup.alpha = 0.7f;
        }

        // Every row is updated before sorting, because SortPlayersList reads the skill numbers
        // that UpdateUI writes.
        foreach (var playerRow in playerRowList) {
            playerRow.UpdateUI();
        }

        SortPlayersList();
    }
    
    //--------------------------------------------------------------------
    /// <summary>
    /// Остановить текущий матч.
    /// </summary>
    //--------------------------------------------------------------------
    public void StopMatch() {
        // Delegates to MatchManager; the panel changes through the ChangeStateEvent that may
        // follow.
        ManagerBase<MatchManager>.Instance.StopMatch();
    }

    //--------------------------------------------------------------------
    /// <summary>
    /// Отсортировать список игроков по уровню опыта.
    /// </summary>
    //--------------------------------------------------------------------
    private void SortPlayersList() {
        // Sorts by descending skill, and sibling indices follow the list order so the table shows
        // the same order. Example: skills 120, 300, 50 become 300, 120, 50. List.Sort is not
        // stable, so rows with equal skill may swap.
        playerRowList.Sort((PlayerRow pl1, PlayerRow pl2) => pl2.CurrentSkill.CompareTo(pl1.CurrentSkill));
        playerRowList.ForEach(playerRow => playerRow.transform.SetSiblingIndex(playerRowList.IndexOf(playerRow)));
    }
}
