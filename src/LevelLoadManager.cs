/*
 * Loads scenes across a Photon room and, in synced game modes, waits until every player has
 * reported its load time within a shared deadline. The master client first uses PreloadSetup to
 * write the scene name, the load start time and game-state flags into room properties. Each client
 * then runs the SceneLoading coroutine, which loads the scene with the message queue paused,
 * stamps its own LEVEL_LOAD_TIME and then polls the stamps of all players. The caller gets the
 * outcome through the callback given to LoadScene: first as LoadEnd, then as SyncedLoadEnd with
 * success or failure for synced or observed loads. Match state changes clear the player and room
 * timestamps outside loading.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;
using System;

public class LevelLoadManager : ManagerBase<LevelLoadManager>
{
    /// <summary>
    /// Window in seconds, counted from START_LEVEL_LOAD_TIME, within which all players must finish
    /// loading; it also caps LoadTimeLeft.
    /// </summary>
    [SerializeField]
    [Header("Макс. время для загрузки всех игроков")]
    private double maxLoadWait = 10;
    /// <summary>
    /// Taken off the window to get each player's own deadline: with the default 10, a stamp must be
    /// no later than start plus 7, while the overall wait gives up after start plus 10.
    /// </summary>
    private const double loadSyncBufferTime = 3;
    /// <summary>
    /// A mode counts as synced if it shares any flag with this mask.
    /// </summary>
    private const MatchSetupManager.GameMode syncedLoadMask = MatchSetupManager.GameMode.Arena1x1 | MatchSetupManager.GameMode.FriendsCampaign | MatchSetupManager.GameMode.FriendsArena | MatchSetupManager.GameMode.FriendsArenaBet;
    /// <summary>
    /// Replaced by each LoadScene call and read by the running coroutine.
    /// </summary>
    private Action<(bool, LoadStage, double)> syncedLoadCallback;
    private Coroutine loadCor;
    /// <summary>
    /// Reset by LoadScene and raised by OnSceneLoaded; SceneLoading spins on it after LoadLevel.
    /// </summary>
    private bool sceneLoaded;
    public double MaxLoadWait => maxLoadWait;
    /// <summary>
    /// Whole seconds left in the synced-load window, clamped to 0..MaxLoadWait. For example, start
    /// 100.0, window 10 and now 104.6 give (int)5.4 = 5. Outside a room, or without a start time,
    /// it reports the full window.
    /// </summary>
    public int LoadTimeLeft
    {
        get
        {
            if (!PhotonNetwork.inRoom || !NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "START_LEVEL_LOAD_TIME"))
                return (int)MaxLoadWait;
            return Mathf.Clamp((int)(NetworkManager.Instance.GetCustomProperty<double>(PhotonNetwork.room, "START_LEVEL_LOAD_TIME") + MaxLoadWait - NetworkTimer.Instance.GetTime()), 0, (int)MaxLoadWait);
        }
    }

    public static event Action syncedLoadFailEvent;

    public enum LoadStage
    {
        LoadEnd,
        SyncedLoadEnd
    }

    /// <summary>
    /// Also true when there are no players, because All over an empty sequence holds.
    /// </summary>
    public bool IsAllPlayersLoaded()
    {
        return ManagerBase<RoleManager>.Instance.Players
            .All(player => player.CustomProperties.ContainsKey("LEVEL_LOAD_TIME"));
    }

    /// <summary>
    /// Runs once from ManagerBase.Init; OnDestroy removes both handlers again.
    /// </summary>
    protected override void OnInit()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        MatchManager.ChangeStateEvent += OnMatchManager_ChangeState;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        MatchManager.ChangeStateEvent -= OnMatchManager_ChangeState;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        // The flag is raised only after LoadScene has started a coroutine at least once.
        if (loadCor != null)
            sceneLoaded = true;
    }

    private void OnMatchManager_ChangeState(MatchManager.State prevState, MatchManager.State curState)
    {
        // In the menu or on a retry, the local player's load stamp is removed, so a later synced
        // wait does not see an old one.
        if (curState == MatchManager.State.LoadingMenu ||
            curState == MatchManager.State.NextMatchAttempt ||
            curState == MatchManager.State.InMenu)
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "LEVEL_LOAD_TIME", null);
        }

        // The room start time is kept only during LoadingLevel and PrePlayWaiting. In any other
        // state the master removes it, which also makes IsMasterStartSyncedLoad and
        // IsObserverWatchingSyncLoad return false.
        switch (curState)
        {
            case MatchManager.State.LoadingLevel:
            case MatchManager.State.PrePlayWaiting:
                break;
            default:
                if (PhotonNetwork.isMasterClient && PhotonNetwork.inRoom)
                    NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "START_LEVEL_LOAD_TIME", null);
                break;
        }
    }

    /// <summary>
    /// Synced only when the target is not the menu, the mode intersects syncedLoadMask and the
    /// local client has a player role.
    /// </summary>
    public bool GetSyncLoadState(bool isMenuLoading)
    {
        return !isMenuLoading && (ManagerBase<MatchSetupManager>.Instance.Mode & syncedLoadMask) != 0 &&
               ManagerBase<RoleManager>.Instance.IsPlayer(PhotonNetwork.player);
    }

    public string GetRandomLevel(Database.LevelType levelType = Database.LevelType.AllMask, string excludedScene = null)
    {
        // The cap is the lowest allowed level across all clients, read from the arena or the
        // general property depending on the mode, so the chosen level is within every client's own
        // limit.
        var maxAllowedLevel = ((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.ArenaMask) != 0)
            ? ManagerBase<RoleManager>.Instance.Clients.Min(client => (int)client.CustomProperties["MAX_ALLOWED_LEVEL_ARENA"])
            : ManagerBase<RoleManager>.Instance.Clients.Min(client => (int)client.CustomProperties["MAX_ALLOWED_LEVEL"]);
        var sceneNameCollection = Database.LevelsData
            .Where(x => (x.levelType & levelType) != 0 && x.levelNumber <= maxAllowedLevel);
        // The excluded scene is dropped only when more than one candidate exists. With candidates
        // A and B and A excluded, B is left; a lone A can still be picked.
        if (sceneNameCollection.Count() > 1)
            sceneNameCollection = sceneNameCollection.Where(x => x.sceneName != excludedScene);
        // With int bounds, Random.Range excludes the upper bound, so the index falls in
        // 0..Count-1.
        var randomIndex = UnityEngine.Random.Range(0, sceneNameCollection.Count());
        var sceneName = sceneNameCollection.ToArray()[randomIndex].sceneName;
        return sceneName;
    }

    /// <summary>
    /// Any running load coroutine is stopped first, so only the latest request reports through the
    /// callback.
    /// </summary>
    public void LoadScene(string sceneName, Action<(bool, LoadStage, double)> loadCallback)
    {
        sceneLoaded = false;
        syncedLoadCallback = loadCallback;
        if (loadCor != null)
            StopCoroutine(loadCor);

        loadCor = StartCoroutine(SceneLoading(sceneName));
    }

    private IEnumerator SceneLoading(string sceneName)
    {
        // A snapshot of the players when loading starts; if any of them later leaves, the synced
        // load counts as failed.
        var playersOnLoadingStart = ManagerBase<RoleManager>.Instance.Players.ToList();
        var isMenuLoading = sceneName == "Menu";
        var isSyncedLoad = GetSyncLoadState(isMenuLoading);
        PreloadSetup(sceneName);

        // Evaluated again at each check, so it notices players leaving and the master's window
        // running out; it is always false for unsynced loads.
        Func<bool> isSomeoneFailedToSyncLoad = () => isSyncedLoad
            && (playersOnLoadingStart.Any(player => !ManagerBase<RoleManager>.Instance.Players.Contains(player))
                || !IsMasterStartSyncedLoad());

        if (isSomeoneFailedToSyncLoad())
        {
            syncedLoadCallback?.Invoke((false, LoadStage.SyncedLoadEnd, NetworkTimer.Instance.GetTime()));
            syncedLoadFailEvent?.Invoke();
            yield break;
        }

        // Reloading the menu while already in it skips the load and reports LoadEnd at once.
        if (sceneName != null && sceneName == SceneManager.GetActiveScene().name && sceneName == "Menu")
        {
            sceneLoaded = true;
            syncedLoadCallback?.Invoke((true, LoadStage.LoadEnd, NetworkTimer.Instance.GetTime()));
            yield break;
        }

        // The master destroys networked objects before the switch. Incoming messages stay paused
        // for one frame and through the LoadLevel call.
        if (PhotonNetwork.isMasterClient)
            PhotonNetwork.DestroyAll();
        PhotonNetwork.isMessageQueueRunning = false;
        yield return null;
        // A null name falls back to the "C0" room property, which the master's PreloadSetup
        // writes.
        if (sceneName == null)
            sceneName = NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "C0");
        PhotonNetwork.LoadLevel(sceneName);
        PhotonNetwork.isMessageQueueRunning = true;

        while (!sceneLoaded)
            yield return null;

        // The local load time is published and flushed right away, so other clients' polling loops
        // can see it.
        if (isSyncedLoad)
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "LEVEL_LOAD_TIME", NetworkTimer.Instance.GetTime());
            PhotonNetwork.SendOutgoingCommands();
        }
        syncedLoadCallback?.Invoke((true, LoadStage.LoadEnd, NetworkTimer.Instance.GetTime()));

        // Clients without a player role also wait here whenever a room start time exists, but they
        // never stamp a time of their own.
        if (isSyncedLoad || IsObserverWatchingSyncLoad(PhotonNetwork.player))
        {
            // With no start time there is no window to wait for, so the load is reported as
            // failed.
            if (!PhotonNetwork.inRoom || !NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "START_LEVEL_LOAD_TIME") || isSomeoneFailedToSyncLoad())
            {
                syncedLoadCallback?.Invoke((false, LoadStage.SyncedLoadEnd, NetworkTimer.Instance.GetTime()));
                syncedLoadFailEvent?.Invoke();
                yield break;
            }

            var startLoadWait = NetworkManager.Instance.GetCustomProperty<double>(PhotonNetwork.room, "START_LEVEL_LOAD_TIME");
            // Deadline for each player's own stamp.
            var maxLoadTime = startLoadWait + maxLoadWait - loadSyncBufferTime;

            while (true)
            {
                // Success needs at least two players and a stamp from each of them.
                var isAllPlayersLoadedInSyncTime = ManagerBase<RoleManager>.Instance.Players.Count() >= 2 && ManagerBase<RoleManager>.Instance.Players.All(x => x.CustomProperties.ContainsKey("LEVEL_LOAD_TIME"));
                // Fails once the full window has passed without every stamp, or when any stamp is
                // later than maxLoadTime. With start 100 and window 10 the deadline is 107, so a
                // stamp of 107.5 fails even if everyone loaded.
                var isSomeoneFailToLoadInTime = NetworkTimer.Instance.GetTime() > startLoadWait + maxLoadWait && !isAllPlayersLoadedInSyncTime ||
                    ManagerBase<RoleManager>.Instance.Players.Where(player => player.CustomProperties.ContainsKey("LEVEL_LOAD_TIME")).Any(player => (double)player.CustomProperties["LEVEL_LOAD_TIME"] > maxLoadTime);

                if (isAllPlayersLoadedInSyncTime && !isSomeoneFailToLoadInTime)
                {
                    // Reports the latest stamp, the moment the last player finished loading.
                    var maxLevelLoadTime = ManagerBase<RoleManager>.Instance.Players.Where(x => x.CustomProperties.ContainsKey("LEVEL_LOAD_TIME")).Max(x => (double)x.CustomProperties["LEVEL_LOAD_TIME"]);
                    syncedLoadCallback?.Invoke((true, LoadStage.SyncedLoadEnd, maxLevelLoadTime));
                    yield break;
                }
                else if (isSomeoneFailToLoadInTime || isSomeoneFailedToSyncLoad())
                {
                    syncedLoadCallback?.Invoke((false, LoadStage.SyncedLoadEnd, NetworkTimer.Instance.GetTime()));
                    syncedLoadFailEvent?.Invoke();
                    yield break;
                }

                // Polls once per frame.
                yield return null;
            }
        }
    }

    /// <summary>
    /// Joining is allowed only before start + maxLoadWait - loadSyncBufferTime, which is stricter
    /// than the full window checked in IsMasterStartSyncedLoad.
    /// </summary>
    public bool CanClientStartSyncedLoad()
    {
        return IsMasterStartSyncedLoad() && NetworkTimer.Instance.GetTime() < NetworkManager.Instance.GetCustomProperty<double>(PhotonNetwork.room, "START_LEVEL_LOAD_TIME") + maxLoadWait - loadSyncBufferTime;
    }

    /// <summary>
    /// True while the master has published the sync flag, the scene and the start time, and the
    /// full window since that start has not yet ended.
    /// </summary>
    public bool IsMasterStartSyncedLoad()
    {
        return PhotonNetwork.inRoom &&
                        NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "NEED_LEVEL_SYNC") &&
                        NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "C0") &&
                        NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "START_LEVEL_LOAD_TIME") &&
                        NetworkManager.Instance.GetCustomProperty<double>(PhotonNetwork.room, "START_LEVEL_LOAD_TIME") + maxLoadWait > NetworkTimer.Instance.GetTime();
    }

    /// <summary>
    /// Clients without a player role follow the synced wait whenever a start time is present.
    /// </summary>
    public bool IsObserverWatchingSyncLoad(PhotonPlayer player)
    {
        return ManagerBase<RoleManager>.Instance.IsPlayer(player) == false &&
               PhotonNetwork.inRoom &&
               NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "START_LEVEL_LOAD_TIME");
    }

    /// <summary>
    /// Only the master in a room writes anything; for other clients the call does nothing.
    /// </summary>
    public void PreloadSetup(string sceneName)
    {
        if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
        {
            var isMenuLoading = sceneName == "Menu";
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "C0", sceneName);

            // Setting or clearing the start time decides whether clients wait for each other in
            // SceneLoading.
            if ((ManagerBase<MatchSetupManager>.Instance.Mode & syncedLoadMask) != 0 &&
                        !isMenuLoading)
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "START_LEVEL_LOAD_TIME", NetworkTimer.Instance.GetTime());
            else
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "START_LEVEL_LOAD_TIME", null);

            if (!isMenuLoading)
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "GAME_STARTED", true);
            else
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "GAME_STARTED", null);

            // Photon room TTLs are in milliseconds, so NetworkManager.PlayerTTL is scaled by 1000;
            // menu loads set both TTLs to 0.
            PhotonNetwork.room.EmptyRoomTtl = isMenuLoading ? 0 : NetworkManager.Instance.PlayerTTL * 1000;
            PhotonNetwork.room.PlayerTtl = isMenuLoading ? 0 : NetworkManager.Instance.PlayerTTL * 1000;
            // Clears every player's READY_TO_START for the new scene.
            ManagerBase<RoleManager>.Instance.Players.ToList().ForEach(player => NetworkManager.Instance.SetCustomProperty(player, "READY_TO_START", null));

            // Flushed immediately so other clients get the new properties before they load.
            PhotonNetwork.SendOutgoingCommands();
        }
    }
}
