using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs a match from the level load to the way back to the menu: loading, the get-ready countdown,
/// play, and the match end that waits for the next match. In a friends room the master starts each
/// match of the series once every player is ready, and the other clients load the level after it.
/// </summary>
public class MatchManager : ManagerBase<MatchManager>
{
    [Flags]
    public enum State
    {
        InMenu = 1 << 0,
        LoadingLevel = 1 << 1,
        PrePlayWaiting = 1 << 2,
        Playing = 1 << 3,
        NextMatchAttempt = 1 << 4,
        LoadingMenu = 1 << 5,
        LoadingSceneMask = LoadingLevel | LoadingMenu
    }

    public enum LeaveMatchType
    {
        WithLeftRoom,
        StayInRoom,
        WithDisconnect
    }

    public static event Action<State, State> ChangeStateEvent;
    /// <summary>
    /// The match was left because a synced load or a reconnect failed.
    /// </summary>
    public static event Action unexpectedLeaveMatchEvent;

    /// <summary>
    /// The modes whose players load together and whose match ends when the game end is synced.
    /// </summary>
    private const MatchSetupManager.GameMode syncedMatchMask = MatchSetupManager.GameMode.Arena1x1 | MatchSetupManager.GameMode.FriendsCampaign | MatchSetupManager.GameMode.FriendsArena | MatchSetupManager.GameMode.FriendsArenaBet;

    [SerializeField]
    private float getReadyTime = 3f;

    private double playStartTime;
    private bool isPlayStartSet;

    public State MyState { get; private set; } = State.InMenu;

    /// <summary>
    /// The ball reached the finish hole of the level being played.
    /// </summary>
    public bool IsCurrentLevelPassed { get; private set; }

    /// <summary>
    /// Whole seconds left before play starts. Until the start time is known (a synced load still
    /// waits for the other players) it is the whole get-ready time.
    /// </summary>
    public int GetReadySec
    {
        get
        {
            if (!isPlayStartSet)
            {
                return Mathf.CeilToInt(getReadyTime);
            }
            return Mathf.Max(0, Mathf.CeilToInt((float)(playStartTime - NetworkTimer.Instance.GetTime())));
        }
    }

    /// <summary>
    /// The matches of a series in a friends room, kept in the room; 0 outside such a room.
    /// </summary>
    public int NumberOfMatches
    {
        get
        {
            if (!PhotonNetwork.inRoom || !NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "NUMBER_OF_MATCHES"))
            {
                return 0;
            }
            return NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "NUMBER_OF_MATCHES");
        }
        set
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "NUMBER_OF_MATCHES", value);
        }
    }

    /// <summary>
    /// The number of the match being played in the series of a friends room, counted from 1; 0
    /// before the first one.
    /// </summary>
    public int CurMatchNumber
    {
        get
        {
            if (!PhotonNetwork.inRoom || !NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "CUR_MATCH_NUMBER"))
            {
                return 0;
            }
            return NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "CUR_MATCH_NUMBER");
        }
    }

    protected override void OnInit()
    {
        Telranex.Input.PressNextMatchEvent += OnPressNextMatch;
        BallHoleBeh.FinishEvent += OnFinish;
        PlayerStatsManager.playingEndEvent += OnPlayingEnd;
        PlayerStatsManager.GameEndSyncEvent += OnGameEndSync;
        NetworkManager.ReconnectEndEvent += OnReconnectEnd;
    }

    private void OnDestroy()
    {
        Telranex.Input.PressNextMatchEvent -= OnPressNextMatch;
        BallHoleBeh.FinishEvent -= OnFinish;
        PlayerStatsManager.playingEndEvent -= OnPlayingEnd;
        PlayerStatsManager.GameEndSyncEvent -= OnGameEndSync;
        NetworkManager.ReconnectEndEvent -= OnReconnectEnd;
    }

    private void Update()
    {
        if (MyState == State.PrePlayWaiting && isPlayStartSet && NetworkTimer.Instance.GetTime() >= playStartTime)
        {
            SetState(State.Playing);
        }

        if (PhotonNetwork.inRoom && (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0)
        {
            UpdateFriendsMatch();
        }
    }

    /// <summary>
    /// Loads the level and counts down to play. A null name loads the level the master published
    /// in the room.
    /// </summary>
    public void StartMatch(string sceneName)
    {
        IsCurrentLevelPassed = false;
        isPlayStartSet = false;
        SetState(State.LoadingLevel);
        ManagerBase<LevelLoadManager>.Instance.LoadScene(sceneName, OnLevelLoad);
    }

    /// <summary>
    /// Plays the current level again from its start.
    /// </summary>
    public void RestartMatch()
    {
        IsCurrentLevelPassed = false;
        LevelRestarter.Instance.Restart();
        SetState(State.Playing);
    }

    /// <summary>
    /// Goes back to the menu scene, leaving the room or disconnecting first if asked; endCallback
    /// runs once the menu is loaded.
    /// </summary>
    public void LeaveMatch(LeaveMatchType leaveMatchType, Action endCallback)
    {
        SetState(State.LoadingMenu);

        Action<bool> loadMenu = networkResult =>
        {
            ManagerBase<LevelLoadManager>.Instance.LoadScene("Menu", loadResult =>
            {
                // An observer of a synced load may get a second result; the menu is in place at
                // the first.
                if (loadResult.Item2 == LevelLoadManager.LoadStage.LoadEnd)
                {
                    SetState(State.InMenu);
                    endCallback?.Invoke();
                }
            });
        };

        if (leaveMatchType == LeaveMatchType.WithLeftRoom)
        {
            NetworkManager.Instance.LeftRoom(loadMenu);
        }
        else if (leaveMatchType == LeaveMatchType.WithDisconnect)
        {
            NetworkManager.Instance.Disconnect(loadMenu);
        }
        else
        {
            loadMenu(true);
        }
    }

    /// <summary>
    /// Ends the series of a friends room: the master goes back to the room screen, and the other
    /// clients follow when the room's game is no longer started.
    /// </summary>
    public void StopMatch()
    {
        LeaveMatch(LeaveMatchType.StayInRoom, null);
    }

    /// <summary>
    /// In a friends room, the next level after the current one among the levels every client may
    /// play, wrapping to the first; otherwise the next campaign level of the player.
    /// </summary>
    public string GetNextLevelName()
    {
        var mode = ManagerBase<MatchSetupManager>.Instance.Mode;
        if ((mode & MatchSetupManager.GameMode.FriendsMask) != 0)
        {
            string maxAllowedLevelKey = (mode & MatchSetupManager.GameMode.ArenaMask) != 0 ? "MAX_ALLOWED_LEVEL_ARENA" : "MAX_ALLOWED_LEVEL";
            int maxAllowedLevel = ManagerBase<RoleManager>.Instance.Clients.Min(client => (int)client.CustomProperties[maxAllowedLevelKey]);
            var allowedLevels = Database.LevelsData.Where(levelData => levelData.levelNumber <= maxAllowedLevel).ToList();
            var curLevel = Database.GetLevelData(SceneManager.GetActiveScene().name);
            var nextLevel = allowedLevels.Find(levelData => curLevel != null && levelData.levelNumber > curLevel.levelNumber) ?? allowedLevels[0];
            return nextLevel.sceneName;
        }
        return ManagerBase<GameProgressManager>.Instance.GetNextLevel().sceneName;
    }

    private void SetState(State state)
    {
        var prevState = MyState;
        MyState = state;
        ChangeStateEvent?.Invoke(prevState, state);
    }

    /// <summary>
    /// A load of its own starts the countdown at once. A synced load (and an observer watching one)
    /// starts it from the moment the last player finished loading.
    /// </summary>
    private void OnLevelLoad((bool, LevelLoadManager.LoadStage, double) loadResult)
    {
        var (success, loadStage, time) = loadResult;
        if (!success)
        {
            UnexpectedLeaveMatch();
            return;
        }

        if (loadStage == LevelLoadManager.LoadStage.LoadEnd)
        {
            SetState(State.PrePlayWaiting);

            var levelLoadManager = ManagerBase<LevelLoadManager>.Instance;
            if (!levelLoadManager.GetSyncLoadState(false) && !levelLoadManager.IsObserverWatchingSyncLoad(PhotonNetwork.player))
            {
                StartGetReady(time);
            }
        }
        else
        {
            StartGetReady(time);
        }
    }

    private void StartGetReady(double loadEndTime)
    {
        playStartTime = loadEndTime + getReadyTime;
        isPlayStartSet = true;
        ManagerBase<SoundManager>.Instance.PlayCountdown((float)(playStartTime - NetworkTimer.Instance.GetTime()));
    }

    private void OnFinish()
    {
        IsCurrentLevelPassed = true;
    }

    /// <summary>
    /// Alone, the match ends with the local player's end of play.
    /// </summary>
    private void OnPlayingEnd()
    {
        if (MyState == State.Playing && (ManagerBase<MatchSetupManager>.Instance.Mode & syncedMatchMask) == 0)
        {
            SetState(State.NextMatchAttempt);
        }
    }

    /// <summary>
    /// Together, the match ends when the game end is synced (or its sync time runs out).
    /// </summary>
    private void OnGameEndSync(bool success)
    {
        if (MyState == State.Playing && (ManagerBase<MatchSetupManager>.Instance.Mode & syncedMatchMask) != 0)
        {
            SetState(State.NextMatchAttempt);
        }
    }

    /// <summary>
    /// In a friends room the player only says it is ready for the next match; the campaign goes on
    /// to the next level, online in that level's room.
    /// </summary>
    private void OnPressNextMatch()
    {
        if (MyState != State.NextMatchAttempt)
        {
            return;
        }

        var mode = ManagerBase<MatchSetupManager>.Instance.Mode;
        if ((mode & MatchSetupManager.GameMode.FriendsMask) != 0)
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "READY_TO_START", true);
        }
        else if (mode == MatchSetupManager.GameMode.OnlineCampaign)
        {
            string nextLevelName = GetNextLevelName();
            ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom(nextLevelName, false, null, joined =>
            {
                if (joined)
                {
                    StartMatch(nextLevelName);
                }
                else
                {
                    UnexpectedLeaveMatch();
                }
            });
        }
        else
        {
            StartMatch(GetNextLevelName());
        }
    }

    /// <summary>
    /// The master starts a match once all of at least two players are ready, or ends the series
    /// after its last match. The other clients start loading when the master's synced load starts
    /// and go back to the menu when the room's game is no longer started.
    /// </summary>
    private void UpdateFriendsMatch()
    {
        bool isBetweenMatches = MyState == State.InMenu || MyState == State.NextMatchAttempt;

        if (PhotonNetwork.isMasterClient)
        {
            var players = ManagerBase<RoleManager>.Instance.Players;
            if (isBetweenMatches && players.Count() >= 2 && players.All(player => player.CustomProperties.ContainsKey("READY_TO_START")))
            {
                if (MyState == State.NextMatchAttempt && CurMatchNumber >= NumberOfMatches)
                {
                    StopMatch();
                }
                else
                {
                    StartFriendsMatch();
                }
            }
        }
        else if (isBetweenMatches && ManagerBase<LevelLoadManager>.Instance.CanClientStartSyncedLoad())
        {
            ManagerBase<MatchSetupManager>.Instance.Mode = NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE");
            StartMatch(null);
        }
        else if (MyState != State.InMenu && (MyState & State.LoadingSceneMask) == 0 &&
                 !NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "GAME_STARTED"))
        {
            LeaveMatch(LeaveMatchType.StayInRoom, null);
        }
    }

    /// <summary>
    /// The room's mode and level may have changed in the room screen, so both are read from the
    /// room. A random level option picks a level other than the current one.
    /// </summary>
    private void StartFriendsMatch()
    {
        ManagerBase<MatchSetupManager>.Instance.Mode = NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE");

        string levelOption = NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION");
        string sceneName = LevelNameConsts.IsRandomLevel(levelOption)
            ? ManagerBase<LevelLoadManager>.Instance.GetRandomLevel(excludedScene: SceneManager.GetActiveScene().name)
            : levelOption;

        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "CUR_MATCH_NUMBER", MyState == State.InMenu ? 1 : CurMatchNumber + 1);
        StartMatch(sceneName);
    }

    private void OnReconnectEnd(bool success)
    {
        if (!success && MyState != State.InMenu && MyState != State.LoadingMenu)
        {
            UnexpectedLeaveMatch();
        }
    }

    private void UnexpectedLeaveMatch()
    {
        LeaveMatch(LeaveMatchType.StayInRoom, () => unexpectedLeaveMatchEvent?.Invoke());
    }
}
