/*
 * Tracks per-player match results and a skill score for a networked golf match, and shares them
 * through Photon player custom properties. Hole-completion times arrive as "HOLE_SAVE_TIME"+hole
 * id properties, and each update recomputes per-hole skill, finish times and places. Two
 * handshakes follow. In finish sync, each client echoes every player's "FINISH_SYNC"+id flag until
 * all players hold it or a timeout passes. In game-end sync, the code waits until enough players
 * have a finish-hole entry, then folds skill into room and arena averages. Match-state changes and
 * leaving or joining a room reset these flags, and Update retries both syncs once their deadline
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerStatsManager : ManagerBase<PlayerStatsManager>, ISaveable {
    [Serializable]
    public class PlayerStats {
        public PhotonPlayer player;
        public Dictionary<string, float> currentSkillList = new Dictionary<string, float>();

        /// <summary>
        /// Sums the per-hole shares, so an empty list gives 0 and holes zeroed by
        /// UpdateCurrentSkill add nothing.
        /// </summary>
        public float CurrentSkill {
            get {
                float result = 0;
                foreach (var currentSkill in currentSkillList) {
                    result += currentSkill.Value;
                }

                return result;
            }
        }

        public int place;
        /// <summary>
        /// Defaults to Double.MaxValue, so every ascending sort by finishTime puts unfinished
        /// players last.
        /// </summary>
        public double finishTime = NOT_FINISHED_TIME;

        public PlayerStats(PhotonPlayer player) {
            this.player = player;
        }

        /// <summary>
        /// Clears only place and finish time; per-hole skill is cleared separately when a loading
        /// state begins.
        /// </summary>
        public void ResetGameResult() {
            place = 0;
            finishTime = NOT_FINISHED_TIME;
        }
    }

    /// <summary>
    /// Set when this match's skill has been pushed into arenaSkillList, so a repeated game-end pass
    /// cannot add it twice; it is reset on loading states.
    /// </summary>
    private bool isArenaSkillAdded;
    private int holesCount;
    /// <summary>
    /// Number of non-start holes, refreshed on entering Playing; it is the divisor that splits
    /// maxSkill into per-hole shares.
    /// </summary>
    private int allCPCount;

    [SerializeField] private int maxSkill = 1000;
    /// <summary>
    /// Seconds behind the first player to reach a hole at which that hole's skill share falls to
    /// zero.
    /// </summary>
    [SerializeField] private double timeToCatchUp = 25d;
    /// <summary>
    /// Extra seconds added to the elapsed time when estimating the finish-hole share of an arena
    /// player who has not finished.
    /// </summary>
    [SerializeField] private double potentialTSTime = 20d;

    [SerializeField] private int arenaSkillQueueLength = 10;

    /// <summary>
    /// Persisted rolling list of arena results, capped at arenaSkillQueueLength by dropping the
    /// oldest entry.
    /// </summary>
    [Save]
    [SerializeField] private List<float> arenaSkillList = new List<float>();

    /// <summary>
    /// Plain mean of the stored results; 0 when nothing has been recorded yet.
    /// </summary>
    public float ArenaSkill =>
        arenaSkillList.Count == 0 ? 0 : arenaSkillList.Average();

    public List<PlayerStats> playersStats = new List<PlayerStats>();

    private bool finishSyncCompleted;
    /// <summary>
    /// Sync state: the Started flags let Update retry after a timeout, and the times are the
    /// network-clock starts the syncMaxTime deadline is measured from.
    /// </summary>
    private bool isGameEndSyncStarted;
    private double startGameEndSyncTime;
    private bool isFinishSyncStarted;
    private double startFinishSyncTime;

    /// <summary>
    /// Modes in which game-end sync runs; tested with a bitwise AND against the current mode.
    /// </summary>
    private const MatchSetupManager.GameMode gameEndSyncMask = MatchSetupManager.GameMode.Arena1x1 |
                                             MatchSetupManager.GameMode.FriendsCampaign |
                                             MatchSetupManager.GameMode.FriendsArena |
                                             MatchSetupManager.GameMode.FriendsArenaBet;

    private const MatchSetupManager.GameMode finishSyncMask = MatchSetupManager.GameMode.FriendsMask;

    /// <summary>
    /// Finish-hole property key, for example "HOLE_SAVE_TIME" followed by the finish hole's id; it
    /// changes with GolfHole.FinishHole.
    /// </summary>
    private string FinishCPKey => "HOLE_SAVE_TIME" + GolfHole.FinishHole.HoleId;

    /// <summary>
    /// A player who holds the finish key with the NOT_FINISHED_TIME placeholder written by
    /// TryEndGameSync is not counted.
    /// </summary>
    public IEnumerable<PhotonPlayer> FinishedPlayers => RoleManager.Instance.Players.Where(
        x => x.CustomProperties.ContainsKey(FinishCPKey) && (double) x.CustomProperties[FinishCPKey] != NOT_FINISHED_TIME);

    /// <summary>
    /// Keeps TryEndGameSync from re-entering itself while a pass is still running.
    /// </summary>
    private bool endGameProcessing;

    public static event System.Action<bool> GameEndSyncEvent;
    public static event System.Action<bool> FinishSyncEvent;
    public static event System.Action looseEvent;
    public static event System.Action playingEndEvent;

    [SerializeField] private double syncMaxTime = 5;

    /// <summary>
    /// Most recent per-match skills of the local player in this room, trimmed to
    /// curRoomSkillListLength.
    /// </summary>
    private Queue<int> curRoomSkillList = new Queue<int>();

    [SerializeField] private int curRoomSkillListLength = 3;
    /// <summary>
    /// Reused buffer of sync keys to remove from the local player.
    /// </summary>
    private List<string> expiredSyncProps = new List<string>();

    /// <summary>
    /// Publishes the stored arena skill, truncated to int, as soon as the manager starts.
    /// </summary>
    protected override void OnInit() {
        MatchManager.ChangeStateEvent += OnLevelManagerChangeState;
        NetworkManager.playerConnectEvent += OnPlayerConnect;
        NetworkManager.PlayerDisconnectEvent += OnPlayerDisconnect;
        NetworkManager.LeftedRoomEvent += OnLeftedRoom;
        NetworkManager.JoinRoomEvent += OnJoinRoom;
        BallHoleBeh.FinishEvent += OnFinish;

        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "ARENA_SKILL", (int) ArenaSkill);
        NetworkManager.playerPropsUpdateEvent += OnPlayerPropsUpdate;

        RoleManager.updateClientsListEvent += OnUpdateClientsList;
    }

    /// <summary>
    /// Unsubscribes from every event OnInit subscribed to.
    /// </summary>
    private void OnDestroy() {
        MatchManager.ChangeStateEvent -= OnLevelManagerChangeState;
        NetworkManager.playerConnectEvent -= OnPlayerConnect;
        NetworkManager.PlayerDisconnectEvent -= OnPlayerDisconnect;
        NetworkManager.LeftedRoomEvent -= OnLeftedRoom;
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
        NetworkManager.playerPropsUpdateEvent -= OnPlayerPropsUpdate;
        BallHoleBeh.FinishEvent -= OnFinish;
        RoleManager.updateClientsListEvent -= OnUpdateClientsList;
    }

    /// <summary>
    /// Only an expected leave wipes room state; other leave types keep stats, hit times and sync
    /// flags.
    /// </summary>
    private void OnLeftedRoom(NetworkManager.LeftRoomType leftRoomType) {
        if (leftRoomType == NetworkManager.LeftRoomType.Expected) {
            curRoomSkillList.Clear();
            playersStats.Clear();
            ClearLocalPlayerHitsData();
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "CURRENT_ROOM_SKILL", null);

            expiredSyncProps.Clear();
            // Keys are copied into a list first, so the property table is not being enumerated
            // while ClearFinishSyncProps removes entries from it.
            PhotonNetwork.player.CustomProperties.Keys
                .Where(x => x.ToString().StartsWith("FINISH_SYNC"))
                .ToList()
                .ForEach(x => expiredSyncProps.Add((string)x));

            isFinishSyncStarted = false;
            isGameEndSyncStarted = false;
            ClearFinishSyncProps(expiredSyncProps);
        }
    }

    /// <summary>
    /// Offline campaign never touches room properties.
    /// </summary>
    private void OnJoinRoom(NetworkManager.JoinRoomType joinType) {
        if (MatchSetupManager.Instance.Mode == MatchSetupManager.GameMode.OfflineCampaign) {
            return;
        }

        // A new room starts with no stats; on rejoin, stale hole times and room skill left on the
        // player are cleared and the outgoing commands are sent at once.
        if (joinType == NetworkManager.JoinRoomType.Create) {
            playersStats.Clear();
        }
        else if (joinType == NetworkManager.JoinRoomType.Rejoin) {
            ClearLocalPlayerHitsData();
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "CURRENT_ROOM_SKILL", null);

            PhotonNetwork.SendOutgoingCommands();
        }

        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "ARENA_SKILL", (int) ArenaSkill);
    }

    /// <summary>
    /// Reacts only during an online match inside a room, dispatching on which keys changed: hole
    /// times recompute skill, sync flags advance finish sync, and the finish key advances game-end
    /// sync.
    /// </summary>
    private void OnPlayerPropsUpdate(PhotonPlayer player, ExitGames.Client.Photon.Hashtable properties) {
        if (SceneManager.GetActiveScene().name != "Menu" &&
            MatchSetupManager.Instance.Mode != MatchSetupManager.GameMode.OfflineCampaign &&
            PhotonNetwork.inRoom) {
            if (properties.Any(x => x.Key.ToString().StartsWith("HOLE_SAVE_TIME"))) {
                UpdateCurrentSkill();
            }

            if (properties.Keys.Any(key => key.ToString().StartsWith("FINISH_SYNC"))) {
                TryFinishSync();
            }

            if (properties.ContainsKey(FinishCPKey)) {
                TryEndGameSync();
            }
        }
    }

    /// <summary>
    /// A change in the client list can satisfy or expire either handshake.
    /// </summary>
    private void OnUpdateClientsList() {
        TryFinishSync();
        TryEndGameSync();
    }

    /// <summary>
    /// Runs once per match until finishSyncCompleted is reset. Modes outside FriendsMask end play
    /// at once; friends modes start finish sync by raising the local player's own flag and starting
    /// the timeout clock.
    /// </summary>
    private void OnFinish() {
        if (!finishSyncCompleted) {
            if ((MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) == 0) {
                playingEndEvent?.Invoke();
                return;
            }

            startFinishSyncTime = NetworkTimer.Instance.GetTime();
            isFinishSyncStarted = true;
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "FINISH_SYNC" + PhotonNetwork.player.ID,
                true);
        }
    }

    /// <summary>
    /// On entering Playing, hole counts are cached and old results reset before the sync flags are
    /// cleared below.
    /// </summary>
    private void OnLevelManagerChangeState(MatchManager.State prevState, MatchManager.State curState) {
        if (curState == MatchManager.State.Playing) {
            holesCount = GolfHole.Instances.Count;
            allCPCount = GolfHole.Instances.Count(x => !x.IsStartHole);

            foreach (var p in playersStats) {
                p.ResetGameResult();
            }
        }

        // Any loading state drops per-hole skill and allows the next arena result to be recorded.
        if ((curState & MatchManager.State.LoadingSceneMask) != 0) {
            playersStats.ForEach(x => x.currentSkillList.Clear());
            isArenaSkillAdded = false;
        }

        if (curState == MatchManager.State.PrePlayWaiting ||
            curState == MatchManager.State.Playing ||
            curState == MatchManager.State.InMenu) {
            ClearLocalPlayerHitsData();

            finishSyncCompleted = false;
            isFinishSyncStarted = false;
            isGameEndSyncStarted = false;

            expiredSyncProps.Clear();
            // Snapshots this client's own sync flags so they can be removed without enumerating
            // the table they are removed from.
            PhotonNetwork.player.CustomProperties.Where(x => x.Key.ToString().StartsWith("FINISH_SYNC"))
                .Select(x => (string) x.Key)
                .ToList()
                .ForEach(x => expiredSyncProps.Add(x));

            ClearFinishSyncProps(expiredSyncProps);
        }

        // Checked right away in case the finish properties already satisfy game-end sync.
        if (curState == MatchManager.State.Playing) {
            TryEndGameSync();
        }

        if (curState == MatchManager.State.InMenu) {
            playersStats.Clear();
        }
    }

    /// <summary>
    /// Intentionally empty.
    /// </summary>
    private void OnPlayerConnect(PhotonPlayer player) {
    }

    /// <summary>
    /// A departed player can be the last one a handshake was waiting for.
    /// </summary>
    private void OnPlayerDisconnect(PhotonPlayer disconnectedPlayer) {
        TryEndGameSync();
        TryFinishSync();
    }

    /// <summary>
    /// Linear falloff split per hole. With maxSkill 1000, timeToCatchUp 25 and 4 holes, 5 s behind
    /// gives (1000 - 40*5)/4 = 200, and 25 s or more gives 0. A negative time clamps to the full
    /// 1000/4.
    /// </summary>
    private float CalcCurrentSkill(double timeFromFirstHit, int allCPCount) {
        return Mathf.Clamp((float) (maxSkill - maxSkill / timeToCatchUp * timeFromFirstHit), 0, maxSkill) / allCPCount;
    }

    private void UpdateCurrentSkill() {
        var players = RoleManager.Instance.Players;

        // Players who left the room keep their record but lose their skill.
        foreach (var playerStat in playersStats) {
            if (!RoleManager.Instance.Players.Contains(playerStat.player)) {
                playerStat.currentSkillList.Clear();
            }
        }

        // Skill and places change only while Playing.
        if (MatchManager.Instance.MyState == MatchManager.State.Playing) {
            foreach (var player in players) {
                var playerStats = playersStats.Find(x => x.player == player);

                if (playerStats == null) {
                    playerStats = new PlayerStats(player);
                    playersStats.Add(playerStats);
                }

                if (IsPlayerFinished(player)) {
                    playerStats.finishTime = (double) player.CustomProperties[FinishCPKey];
                }
            }

            /* Find the first player who completed this hole */
            var firstHoleTimes = new Dictionary<string, double>();
            foreach (var player in players) {
                foreach (var ghole in GolfHole.Instances) {
                    if (!ghole.IsStartHole) {
                        var key = "HOLE_SAVE_TIME" + ghole.HoleId;
                        // Only players who reached the hole are counted; a hole nobody reached
                        // gets no entry.
                        if (player.CustomProperties.ContainsKey(key)) {
                            if (!firstHoleTimes.ContainsKey(key)) {
                                firstHoleTimes.Add(key, (double) player.CustomProperties[key]);
                            }
                            else if ((double) player.CustomProperties[key] < firstHoleTimes[key]) {
                                firstHoleTimes[key] = (double) player.CustomProperties[key];
                            }
                        }
                    }
                }
            }

            // FindWinner sorts playersStats in place as a side effect.
            var winner = FindWinner();

            foreach (var player in players) {
                var isFinished = player.CustomProperties.ContainsKey(FinishCPKey) &&
                                 (double) player.CustomProperties[FinishCPKey] != NOT_FINISHED_TIME;

                var playerStats = playersStats.Find(x => x.player == player);

                if (playerStats == null) {
                    playerStats = new PlayerStats(player);
                    playersStats.Add(playerStats);
                }

                // Online campaign ignores timing: each reached hole is worth a full share, for
                // example 1000/4 = 250.
                if (MatchSetupManager.Instance.Mode == MatchSetupManager.GameMode.OnlineCampaign)
                    foreach (var ghole in GolfHole.Instances) {
                        if (!ghole.IsStartHole) {
                            var key = "HOLE_SAVE_TIME" + ghole.HoleId;
                            if (player.CustomProperties.ContainsKey(key)) {
                                var newSkill = (float) maxSkill / allCPCount;
                                if (!playerStats.currentSkillList.ContainsKey(key)) {
                                    playerStats.currentSkillList.Add(key, newSkill);
                                }
                                else {
                                    playerStats.currentSkillList[key] = newSkill;
                                }
                            }
                            else if (playerStats.currentSkillList.ContainsKey(key)) {
                                playerStats.currentSkillList[key] = 0;
                            }
                        }
                    }
                else {
                    foreach (var ghole in GolfHole.Instances) {
                        if (!ghole.IsStartHole) {
                            var key = "HOLE_SAVE_TIME" + ghole.HoleId;
                            if (player.CustomProperties.ContainsKey(key)) {
                                // The key is always present in firstHoleTimes here, because this
                                // player's own time was gathered into it above.
                                var timeFromFirstCP = (double) player.CustomProperties[key] - firstHoleTimes[key];
                                var newSkill = CalcCurrentSkill(timeFromFirstCP, allCPCount);

                                if (!playerStats.currentSkillList.ContainsKey(key)) {
                                    playerStats.currentSkillList.Add(key, newSkill);
                                }
                                else {
                                    playerStats.currentSkillList[key] = newSkill;
                                }
                            }
                            else if (playerStats.currentSkillList.ContainsKey(key)) {
                                playerStats.currentSkillList[key] = 0;
                            }
                        }
                    }
                }

                // A finished player gets a full share for every hole they have no time for.
                if (isFinished)
                    foreach (var ghole in GolfHole.Instances) {
                        if (!ghole.IsStartHole) {
                            var key = "HOLE_SAVE_TIME" + ghole.HoleId;
                            if (!player.CustomProperties.ContainsKey(key)) {
                                var newSkill = (float) maxSkill / allCPCount;

                                if (!playerStats.currentSkillList.ContainsKey(key)) {
                                    playerStats.currentSkillList.Add(key, newSkill);
                                }
                                else {
                                    playerStats.currentSkillList[key] = newSkill;
                                }
                            }
                        }
                    }
                else if (winner != null &&
                         (MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.ArenaMask) != 0 &&
                         player != winner.player &&
                         !(playerStats.currentSkillList.ContainsKey(FinishCPKey))) {
                    var isOtherPlayersFinished =
                        FinishedPlayers.Count() == players.Count() - 1 &&
                        !IsPlayerFinished(player);

                    var isCurCPListIsFull =
                        playerStats.currentSkillList.Count == allCPCount - 1;

                    if (isOtherPlayersFinished && isCurCPListIsFull) {
                        var timeFromFirstCP =
                            NetworkTimer.Instance.GetTime() - firstHoleTimes[FinishCPKey] + potentialTSTime;

                        var newSkill = CalcCurrentSkill(timeFromFirstCP, allCPCount);
                        playerStats.currentSkillList.Add(FinishCPKey, newSkill);
                    }
                }
            }

            // Places are 1-based positions after sorting by finish time, so unfinished players
            // take the last places.
            playersStats.Sort((x, y) => x.finishTime.CompareTo(y.finishTime));

            foreach (var playerStat in playersStats) {
                playerStat.place = playersStats.IndexOf(playerStat) + 1;
            }
        }
    }

    /// <summary>
    /// Game-end handshake: runs in gameEndSyncMask modes while Playing, with clients present.
    /// </summary>
    private void TryEndGameSync() {
        var players = RoleManager.Instance.Players;
        var isLocalPlayerPlaying = RoleManager.Instance.IsPlayer(PhotonNetwork.player);

        if (RoleManager.Instance.Clients.Count > 0 &&
            (MatchSetupManager.Instance.Mode & gameEndSyncMask) != 0 &&
            MatchManager.Instance.MyState == MatchManager.State.Playing &&
            !endGameProcessing) {
            endGameProcessing = true;
            var finishedPlayersCount = players.Count(x =>
                x.CustomProperties.ContainsKey(FinishCPKey) &&
                (double) x.CustomProperties[FinishCPKey] != NOT_FINISHED_TIME);

            var isArena = (MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.ArenaMask) != 0;
            // Arena needs all but one player finished; other modes need every player finished.
            if (isArena && finishedPlayersCount < (players.Count() - 1) ||
                !isArena && finishedPlayersCount < players.Count()) {
                endGameProcessing = false;
                return;
            }

            var playerStats = playersStats.Find(x => x.player == PhotonNetwork.player);

            if (playerStats == null) {
                playerStats = new PlayerStats(PhotonNetwork.player);
                playersStats.Add(playerStats);
            }

            // The deadline counts from the latest real finish time; past it, both syncs complete
            // as failed.
            if (finishedPlayersCount > 0) {
                startGameEndSyncTime = FinishedPlayers.Max(player => (double) (player.CustomProperties[FinishCPKey]));
                isGameEndSyncStarted = true;

                if (NetworkTimer.Instance.GetTime() > startGameEndSyncTime + syncMaxTime) {
                    isGameEndSyncStarted = false;
                    CompleteFinishSync(false);
                    GameEndSyncEvent?.Invoke(false);
                    endGameProcessing = false;
                    return;
                }

                // Writing the placeholder under the finish key lets the ContainsKey-based
                // allFinished test below pass on every client, even for a player who never
                // finished.
                if (isLocalPlayerPlaying && !PhotonNetwork.player.CustomProperties.ContainsKey(FinishCPKey)) {
                    playerStats.finishTime = NOT_FINISHED_TIME;
                    NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, FinishCPKey,
                        playerStats.finishTime);
                }
            }

            // The check uses ContainsKey only, so a placeholder counts as finished; an empty
            // player list, or a lone arena player, also ends the game.
            var allFinished = players.All(x => x.CustomProperties.ContainsKey(FinishCPKey)) ||
                              players.Count() == 0 ||
                              players.Count() == 1 && isArena;

            if (allFinished) {
                var winner = FindWinner();
                if (winner != null) {
                    // Unfinished players all share the place after the worst finished place, for
                    // example 3 when places 1 and 2 are taken.
                    if (playersStats.Any(x => x.finishTime != NOT_FINISHED_TIME)) {
                        var lastPlace =
                            playersStats.Where(x => x.finishTime != NOT_FINISHED_TIME).Max(x => x.place) + 1;
                        playersStats.Where(x => x.finishTime == NOT_FINISHED_TIME).ToList().ForEach(x => x.place = lastPlace);
                    }
                }
                else if (isArena && isLocalPlayerPlaying) {
                    if (IsPlayerFinished(PhotonNetwork.player)) {
                        playerStats.finishTime = (double) PhotonNetwork.player.CustomProperties[FinishCPKey];
                    }
                    else {
                        playerStats.finishTime = NOT_FINISHED_TIME;
                    }

                    playerStats.place = 1;
                }

                if (isLocalPlayerPlaying) {
                    // Rolling room average. With length 3 and history 600, 800, 700, adding 900
                    // drops 600 and publishes 800.
                    curRoomSkillList.Enqueue((int) playerStats.CurrentSkill);
                    if (curRoomSkillList.Count > curRoomSkillListLength) {
                        curRoomSkillList.Dequeue();
                    }

                    NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "CURRENT_ROOM_SKILL",
                        (int) curRoomSkillList.Average());

                    // Arena skill is recorded at most once per match and republished as an int
                    // average.
                    if (isArena && !isArenaSkillAdded) {
                        isArenaSkillAdded = true;
                        arenaSkillList.Add(playerStats.CurrentSkill);
                        if (arenaSkillList.Count > arenaSkillQueueLength) {
                            arenaSkillList.RemoveAt(0);
                        }

                        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "ARENA_SKILL", (int) ArenaSkill);
                    }
                }

                CompleteFinishSync(true);
                isGameEndSyncStarted = false;

                GameEndSyncEvent?.Invoke(true);
            }

            endGameProcessing = false;
        }
    }

    /// <summary>
    /// Finish handshake: each client copies every player's own flag onto itself, so a flag present
    /// on all players means everyone has seen it.
    /// </summary>
    private void TryFinishSync() {
        if ((MatchManager.Instance.MyState != MatchManager.State.Playing &&
             MatchManager.Instance.MyState != MatchManager.State.NextMatchAttempt) ||
            RoleManager.Instance.Clients.Count == 0) {
            return;
        }

        var players = RoleManager.Instance.Players;

        foreach (var player in players) {
            var syncKey = "FINISH_SYNC" + player.ID;
            if (player.CustomProperties.ContainsKey(syncKey)) {
                if (!PhotonNetwork.player.CustomProperties.ContainsKey(syncKey)) {
                    NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, syncKey, true);
                }
            }
            else if (PhotonNetwork.player.CustomProperties.ContainsKey(syncKey)) {
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, syncKey, null);
            }
        }

        expiredSyncProps.Clear();
        // The suffix after "FINISH_SYNC" is read as a player ID (for example "FINISH_SYNC12" gives
        // 12); flags for IDs not among the clients are removed.
        PhotonNetwork.player.CustomProperties.Keys.Where(x =>
        {
            var keyString = x.ToString();
            if (keyString.StartsWith("FINISH_SYNC")) {
                var playerID =
                    Convert.ToInt32(keyString.Substring("FINISH_SYNC".Length,
                        keyString.Length - "FINISH_SYNC".Length));

                return RoleManager.Instance.Clients.All(y => y.ID != playerID);
            }

            return false;
        })
            .ToList()
            .ForEach(x => expiredSyncProps.Add((string) x));

        ClearFinishSyncProps(expiredSyncProps);

        var localPlayerSyncKey = "FINISH_SYNC" + PhotonNetwork.player.ID;
        if (PhotonNetwork.player.CustomProperties.ContainsKey(localPlayerSyncKey)) {
            // The local flag succeeds once every player echoes it, or fails after syncMaxTime.
            if (NetworkTimer.Instance.GetTime() > startFinishSyncTime + syncMaxTime) {
                CompleteFinishSync(false);
                return;
            }

            if (players.All(x => x.CustomProperties.ContainsKey(localPlayerSyncKey))) {
                CompleteFinishSync(true);
            }
        }
    }

    /// <summary>
    /// A null sequence is ignored, and only keys the local player actually holds are cleared.
    /// </summary>
    private void ClearFinishSyncProps(IEnumerable<object> finishSyncProps) {
        if (finishSyncProps != null) {
            foreach (var key in finishSyncProps) {
                if (PhotonNetwork.player.CustomProperties.ContainsKey(key)) {
                    NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, key.ToString(), null);
                }
            }
        }
    }

    /// <summary>
    /// Sorts playersStats in place and returns the earliest finisher; it returns null when the list
    /// is empty or nobody has a real finish time.
    /// </summary>
    public PlayerStats FindWinner() {
        playersStats.Sort((x, y) => x.finishTime.CompareTo(y.finishTime));

        if (playersStats.Count == 0 || playersStats[0].finishTime == NOT_FINISHED_TIME) {
            return null;
        }

        return playersStats[0];
    }

    /// <summary>
    /// A null player, a missing finish key and the placeholder time all count as not finished.
    /// </summary>
    public bool IsPlayerFinished(PhotonPlayer player) {
        if (player == null) {
            return false;
        }

        return player.CustomProperties.ContainsKey(FinishCPKey) &&
               (double) player.CustomProperties[FinishCPKey] != NOT_FINISHED_TIME;
    }

    /// <summary>
    /// All hole-time keys are cleared in one batched property update, and nothing is sent when
    /// there are none.
    /// </summary>
    public void ClearLocalPlayerHitsData() {
        var props = new ExitGames.Client.Photon.Hashtable();

        foreach (var p in PhotonNetwork.player.CustomProperties.Where(x => x.Key.ToString().StartsWith("HOLE_SAVE_TIME"))) {
            props.Add(p.Key, null);
        }

        if (props.Count > 0) {
            NetworkManager.Instance.SetCustomProperties(PhotonNetwork.player, props);
        }
    }

    /// <summary>
    /// Marks no finish time; as the largest double, it also sorts after every real time.
    /// </summary>
    public const double NOT_FINISHED_TIME = Double.MaxValue;

    /// <summary>
    /// Completes once per match and only for players, never for spectators. It clears the local
    /// flag, raises FinishSyncEvent, then recomputes places.
    /// </summary>
    private void CompleteFinishSync(bool success) {
        if (finishSyncCompleted || !RoleManager.Instance.IsPlayer(PhotonNetwork.player)) {
            return;
        }

        finishSyncCompleted = true;
        isFinishSyncStarted = false;

        NetworkManager.Instance.SetCustomProperty(
            PhotonNetwork.player,
            "FINISH_SYNC" + PhotonNetwork.player.ID,
            null);

        FinishSyncEvent?.Invoke(success);

        playersStats.Sort((x, y) => x.finishTime.CompareTo(y.finishTime));

        foreach (var playerStats in playersStats) {
            playerStats.place = playersStats.IndexOf(playerStats) + 1;
        }

        if (RoleManager.Instance.IsPlayer(PhotonNetwork.player)) {
            // Last place with more than one player raises looseEvent.
            if (playersStats.Find(playerStats => playerStats.player == PhotonNetwork.player).place ==
                playersStats.Count && playersStats.Count > 1) {
                looseEvent?.Invoke();
            }
        }

        // Friends modes end play here; other modes ended it in OnFinish.
        if ((MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0) {
            playingEndEvent?.Invoke();
        }
    }

    /// <summary>
    /// Polls only after a deadline has passed, so a timeout still resolves when no further property
    /// update arrives.
    /// </summary>
    private void Update() {
        if (isFinishSyncStarted && NetworkTimer.Instance.GetTime() > startFinishSyncTime + syncMaxTime) {
            TryFinishSync();
        }

        if (isGameEndSyncStarted && NetworkTimer.Instance.GetTime() > startGameEndSyncTime + syncMaxTime) {
            TryEndGameSync();
        }
    }
}
