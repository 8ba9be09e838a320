/*
 * Tracks the player's per-level progress in a saved list of per-scene records: best hole split
 * times, best stroke counts and how often each star tier was earned. Reaching the start hole
 * resets the level clock. Each later control point records a split and compares it with the stored
 * best. Finishing pays coins for the base reward and each qualifying extra tier, updates the
 * records, saves and raises the level-passed event. Totals such as stars and unlocked levels are
 * pushed as player custom properties whenever they may have changed.
 */
using static Database;
using Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameProgressManager : ManagerBase<GameProgressManager>, ISaveable
{
    /// <summary>
    /// Raised near the end of OnFinish, after progress has been saved locally.
    /// </summary>
    public static event Action LevelPassedEvent;
    public static event Action starsUpdateEvent;
    /// <summary>
    /// Raised only at a control point that already has a stored best; the float is the absolute gap
    /// to that best and the flag is true when the new split beat it.
    /// </summary>
    public static event HoleTimeHandler HoleHitTimeEvent;
    /// <summary>
    /// Raised once for each star tier paid out on finish, with that tier's star count and its
    /// boosted coins.
    /// </summary>
    public static event RewardHandler RewardEvent;
    public delegate void HoleTimeHandler(float timeHoleHit, bool isBetter);
    public delegate void RewardHandler(int stars, int coins);
    [Save]
    public List<LevelPassState> levelsPassState = new List<LevelPassState>();
#pragma warning disable CS0649
    [SerializeField]
    private SceneNamesContainer levelInfoContainer;
#pragma warning restore CS0649
    /// <summary>
    /// Cached record for the active scene; CurLevelPassState replaces it when the scene name no
    /// longer matches.
    /// </summary>
    private LevelPassState _curLevelPassState;
    /// <summary>
    /// Split times of the current run keyed by hole id; replaced at the start hole and trimmed by
    /// Rollback.
    /// </summary>
    public List<HoleHitTime> curHoleHitTimes;
    /// <summary>
    /// Index into LevelsData of the level last finished, used by GetNextLevel once every level
    /// counts as passed.
    /// </summary>
    private int lastPassedLevelIndex;
    /// <summary>
    /// Offline run time, accumulated frame by frame in Update.
    /// </summary>
    private float levelTimer;
#pragma warning disable CS0649
    [SerializeField]
    private float coinsDecMulty = 2f;
    [SerializeField]
    private float coinsDecLimit = 2f;
#pragma warning restore CS0649
    /// <summary>
    /// Finds the record for the active scene, creating and storing a new one the first time a scene
    /// is queried, so callers never get null. The Add reads the property again, which returns the
    /// object just assigned to the cache.
    /// </summary>
    public LevelPassState CurLevelPassState
    {
        get
        {
            var curScene = SceneManager.GetActiveScene();
            if (_curLevelPassState == null || _curLevelPassState.sceneName != curScene.name)
            {
                _curLevelPassState = GetLevelPassState(curScene.name);
                if (_curLevelPassState == null)
                {
                    _curLevelPassState = new LevelPassState(curScene.name, CurLevelData.levelNumber);
                    levelsPassState.Add(CurLevelPassState);
                }
            }
            return _curLevelPassState;
        }
    }
    public bool IsAllLevelsPassed
    {
        get
        {
            // Counts levels that have no passed record and whose scene is listed in the runtime
            // level info; levels missing from that list never block the result.
            var countNotPassedLevels = LevelsData.Where(
                levelData => levelsPassState.All(
                    levelPassState => !levelPassState.IsLevelPassed || levelPassState.levelNumber != levelData.levelNumber
                    )).Where(
                    x => levelInfoContainer.runtimeLevelsInfo.Any(y => y.name == x.sceneName)).Count();
            if (countNotPassedLevels > 0) return false;
            return true;
        }
    }
    public LevelData CurLevelData { get { return Database.GetLevelData(SceneManager.GetActiveScene().name); } }
    [System.Serializable]
    public class HoleHitTime
    {
        public int holeId;
        public float hitTime;
        public HoleHitTime(int holeId, float hitTime)
        {
            this.holeId = holeId;
            this.hitTime = hitTime;
        }
    }
    [System.Serializable]
    public class LevelPassState
    {
        public string sceneName = "";
        public int levelNumber = -1;
        public List<HoleHitTime> bestHoleHitTimes = new List<HoleHitTime>();
        /// <summary>
        /// MaxValue starting values mean the first finish always replaces them.
        /// </summary>
        public int bestHitsMadeCount = int.MaxValue;
        /// <summary>
        /// One counter per star tier, index 0 for one star up to index 2 for three stars,
        /// incremented on each finish that pays that tier.
        /// </summary>
        public List<int> levelPassedByStars = new List<int> { 0, 0, 0 };
        public bool IsLevelPassed => levelPassedByStars.Sum() > 0;
        public float bestLevelPassTime = float.MaxValue;
        public LevelPassState(string sceneName, int levelNumber)
        {
            this.sceneName = sceneName;
            this.levelNumber = levelNumber;
        }
    }
    public float LevelStartTime { get; private set; }
    /// <summary>
    /// Each record adds its highest earned tier rather than its counters: a level with tiers one
    /// and three earned adds 3, one with only tier one adds 1.
    /// </summary>
    public int CurStars
    {
        get
        {
            int stars = 0;
            foreach (var levelPassState in ManagerBase<GameProgressManager>.Instance.levelsPassState)
            {
                if (levelPassState.levelPassedByStars[2] > 0) stars += 3;
                else if (levelPassState.levelPassedByStars[1] > 0) stars += 2;
                else if (levelPassState.levelPassedByStars[0] > 0) stars += 1;
            }
            return stars;
        }
    }
    /// <summary>
    /// Assumes every level offers three stars.
    /// </summary>
    public int MaxStars { get { return Database.LevelsData.Count() * 3; } }
    public float CurLevelTime
    {
        get
        {
            // Offline uses the accumulated timer; online uses real time elapsed since the start
            // stamp, which keeps running whatever the match state.
            if (PhotonNetwork.offlineMode)
            {
                return levelTimer;
            }
            else
            {
                return Time.realtimeSinceStartup - LevelStartTime;
            }
        }
    }
    /// <summary>
    /// Publishes the totals right away and again after each save load, because loading replaces
    /// levelsPassState.
    /// </summary>
    protected override void OnInit()
    {
        BallHoleBeh.SetControlPointEvent += OnSetControlPoint;
        LevelRestarter.restartLevelEvent += OnRestartLevel;
        BallHoleBeh.FinishEvent += OnFinish;
        NetworkManager.JoinRoomEvent += OnJoinRoom;
        UpdateStarsAndPassedLevels();
        SaveManager.LoadEndEvent += UpdateStarsAndPassedLevels;
    }
    private void OnDestroy()
    {
        BallHoleBeh.SetControlPointEvent -= OnSetControlPoint;
        LevelRestarter.restartLevelEvent -= OnRestartLevel;
        BallHoleBeh.FinishEvent -= OnFinish;
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
        SaveManager.LoadEndEvent -= UpdateStarsAndPassedLevels;
    }
    private void Update()
    {
        // Only offline play in the playing state advances the timer, so time in other match states
        // is not counted.
        if (ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.Playing && PhotonNetwork.offlineMode)
        {
            levelTimer += Time.deltaTime;
        }
    }
    private void OnSetControlPoint(GolfHole golfHole)
    {
        // The start hole begins a new run: both clocks restart and the split list is replaced.
        if (golfHole.IsStartHole)
        {
            LevelStartTime = Time.realtimeSinceStartup;
            levelTimer = 0;
            curHoleHitTimes = new List<HoleHitTime>();
        }
        else
        {
            // Only the first arrival at a hole within a run is recorded; revisits keep the
            // original split.
            var holeHitTime = curHoleHitTimes.Find(x => x.holeId == golfHole.HoleId);
            if (holeHitTime == null)
            {
                holeHitTime = new HoleHitTime(golfHole.HoleId, CurLevelTime);
                curHoleHitTimes.Add(holeHitTime);
                // For example, a stored best of 42.0 and a new split of 40.5 overwrite the best
                // with 40.5 and report 1.5 as better; a split of 44.0 keeps the best and reports
                // 2.0 as worse.
                var previousBestHit = CurLevelPassState.bestHoleHitTimes.Find(x => x.holeId == golfHole.HoleId);
                if (previousBestHit != null)
                {
                    if (previousBestHit.hitTime > holeHitTime.hitTime)
                    {
                        var difference = previousBestHit.hitTime - holeHitTime.hitTime;
                        previousBestHit.hitTime = holeHitTime.hitTime;
                        HoleHitTimeEvent?.Invoke(difference, true);
                    }
                    else
                    {
                        var difference = holeHitTime.hitTime - previousBestHit.hitTime;
                        HoleHitTimeEvent?.Invoke(difference, false);
                    }
                }
                else
                {
                    // A hole with no stored best takes this run's time as its best without raising
                    // an event.
                    CurLevelPassState.bestHoleHitTimes.Add(new HoleHitTime(golfHole.HoleId, CurLevelTime));
                }
            }
        }
    }
    private void OnRestartLevel()
    {
        // Restart rewinds to the start hole's split instead of clearing the run.
        Rollback(GolfHole.StartHole);
    }
    /// <summary>
    /// Rewinds the clock to the moment the given hole was first reached and drops later splits.
    /// Example: hole reached at 10 s with the clock at 25 s gives diffTime 15; offline the timer
    /// loses 15, online the start stamp moves 15 s later, and CurLevelTime reads 10 either way.
    /// Nothing happens if the hole has no split in this run.
    /// </summary>
    private void Rollback(GolfHole golfHole)
    {
        HoleHitTime curHoleHitTime = curHoleHitTimes.Find(x => x.holeId == golfHole.HoleId);
        if (curHoleHitTime != null)
        {
            var rollbackTime = curHoleHitTime.hitTime;
            var diffTime = CurLevelTime - rollbackTime;
            if (PhotonNetwork.offlineMode)
            {
                levelTimer -= diffTime;
            }
            else
            {
                LevelStartTime += diffTime;
            }
            curHoleHitTimes.RemoveAll(curHoleHitTime => curHoleHitTime.hitTime > rollbackTime);
        }
    }
    private void OnFinish()
    {
        var curScene = SceneManager.GetActiveScene();
        var curLevelData = CurLevelData;
        lastPassedLevelIndex = LevelsData.IndexOf(curLevelData);
        RewardData baseReward = curLevelData.rewards[0];
        // The base reward at index 0 is paid on every finish. The boost uses integer math: 100
        // coins with a 15 percent boost gives 100 + 1500 / 100 = 115.
        int coinsReward = CalcCoinsReward(CurLevelPassState, baseReward);
        coinsReward += coinsReward * ManagerBase<WorkshopManager>.Instance.SumCoinsBoostPercent / 100;
        ManagerBase<MoneyManager>.Instance.ChangeCoins(coinsReward);
        // A reward's star count minus one indexes levelPassedByStars, so it must be 1 to 3.
        CurLevelPassState.levelPassedByStars[baseReward.stars - 1]++;
        RewardEvent?.Invoke(baseReward.stars, coinsReward);
        // Scans from the last reward down for the highest index whose hitsRequire still allows
        // this run's strokes; availableStars becomes that index plus one, or stays 1 if none does.
        int availableStars = 1;
        for (int i = curLevelData.rewards.Count - 1; i >= 0; i--)
        {
            if (curLevelData.rewards[i].hitsRequire >= LevelRestarter.Instance.curHits)
            {
                availableStars = i + 1;
                break;
            }
        }
        // Each extra tier from index 1 is paid separately when the strokes meet its requirement
        // and its stars do not exceed availableStars. With hitsRequire 5 and 3 for tiers two and
        // three and 4 strokes, availableStars is 2, so tier two is paid and tier three is not.
        for (int i = 1; i < curLevelData.rewards.Count; i++)
        {
            if (curLevelData.rewards[i].hitsRequire >= LevelRestarter.Instance.curHits)
            {
                RewardData extraReward = curLevelData.rewards[i];
                if (extraReward.stars <= availableStars)
                {
                    coinsReward = CalcCoinsReward(CurLevelPassState, extraReward);
                    coinsReward += coinsReward * ManagerBase<WorkshopManager>.Instance.SumCoinsBoostPercent / 100;
                    ManagerBase<MoneyManager>.Instance.ChangeCoins(coinsReward);
                    CurLevelPassState.levelPassedByStars[extraReward.stars - 1]++;
                    RewardEvent?.Invoke(extraReward.stars, coinsReward);
                }
            }
        }
        // Totals are published before the best-time and best-hits records below are updated.
        UpdateStarsAndPassedLevels();
        // The run time is the latest split; Max throws on an empty list, so a split must exist by
        // the finish.
        float timeHitsMax = curHoleHitTimes.Max(x => x.hitTime);
        if (timeHitsMax < CurLevelPassState.bestLevelPassTime)
        {
            CurLevelPassState.bestLevelPassTime = timeHitsMax;
        }
        if (CurLevelPassState.bestHitsMadeCount > LevelRestarter.Instance.curHits)
        {
            CurLevelPassState.bestHitsMadeCount = LevelRestarter.Instance.curHits;
        }
        // Saved before LevelPassedEvent so listeners read stored records.
        ManagerBase<SaveManager>.Instance.SaveLocal();
        LevelPassedEvent?.Invoke();
        ManagerBase<AchievmentManager>.Instance.TryGetAchievments("compleat", "genious");
        CheckSubAchievments();

    }
    /// <summary>
    /// Per-level achievement ids are built by appending the level number and tried only when that
    /// id exists in the database; levels 20 and 26 also try fixed ids.
    /// </summary>
    private void CheckSubAchievments()
    {
        int curLevelNumber = CurLevelData.levelNumber;
        string sniper = "sniperLvl" + curLevelNumber;
        if (Database.GetAchievmentData(sniper) != null)
        {
            ManagerBase<AchievmentManager>.Instance.TryGetAchievments(sniper);
        }
        string racer = "racerLvl" + curLevelNumber;
        if (Database.GetAchievmentData(racer) != null)
        {
            ManagerBase<AchievmentManager>.Instance.TryGetAchievments(racer);
        }
        string immortal = "immortalLvl" + curLevelNumber;
        if (Database.GetAchievmentData(immortal) != null)
        {
            ManagerBase<AchievmentManager>.Instance.TryGetAchievments(immortal);
        }
        if (curLevelNumber == 20)
        {
            ManagerBase<AchievmentManager>.Instance.TryGetAchievments("dodge");
        }
        if (curLevelNumber == 26)
        {
            ManagerBase<AchievmentManager>.Instance.TryGetAchievments("ofigenious");
        }
    }
    private void OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        UpdateStarsAndPassedLevels();
    }
    /// <summary>
    /// Pushes total stars, passed-level count, both unlock limits and the achievement count as
    /// player custom properties; starsUpdateEvent fires after the first of them.
    /// </summary>
    private void UpdateStarsAndPassedLevels()
    {
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "STARS", CurStars);
        starsUpdateEvent?.Invoke();
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "COUNT_COMPLETED_LEVELS", levelsPassState.Count(x => x.IsLevelPassed));
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "MAX_ALLOWED_LEVEL", GetMaxAllowedLevel().levelNumber);
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "MAX_ALLOWED_LEVEL_ARENA", GetMaxAllowedLevelForArena().levelNumber);
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "COUNT_RECEIVED_ACHIEVMENTS", ManagerBase<AchievmentManager>.Instance.CountReceivedAcheivments);
    }
    /// <summary>
    /// No record or nothing passed pays full coins. Otherwise coins are divided by the tier's earn
    /// count times coinsDecMulty and clamped between coins / (coinsDecLimit * coinsDecMulty) and
    /// full coins, then truncated. With 100 coins and both settings 2: count 1 gives 50, count 3
    /// gives 16.67 raised to 25, and a zero count divides to infinity and clamps to 100.
    /// </summary>
    public int CalcCoinsReward(LevelPassState levelPassState, RewardData reward)
    {
        if (levelPassState == null || !levelPassState.IsLevelPassed)
        {
            return reward.coins;
        }
        return (int)Mathf.Clamp(reward.coins / (levelPassState.levelPassedByStars[reward.stars - 1] * coinsDecMulty), reward.coins / (coinsDecLimit * coinsDecMulty), reward.coins);
    }
    public LevelPassState GetLevelPassState(string sceneName)
    {
        // Also matches a stored name plus the "_Source" suffix, so that scene resolves to its base
        // record.
        return levelsPassState.Find(x => x.sceneName == sceneName || x.sceneName + "_Source" == sceneName);
    }
    /// <summary>
    /// Normally returns the lowest-numbered level not yet passed.
    /// </summary>
    public LevelData GetNextLevel()
    {
        var passedLevels = GetAllPassedLevels();
        var notPassedLevels = LevelsData.Where(levelData => passedLevels.Contains(levelData) == false);
        int nextLevel = LevelsData[0].levelNumber;
        if (notPassedLevels.Count() > 0)
        {
            nextLevel = notPassedLevels.Min(x => x.levelNumber);
        }
        else
        {
            // When every level is passed, continue after the last finished level, wrapping to the
            // first level after the last one.
            if (lastPassedLevelIndex == LevelsData.Count - 1)
            {
                nextLevel = LevelsData[0].levelNumber;
            }
            else
            {
                nextLevel = LevelsData[lastPassedLevelIndex + 1].levelNumber;
            }
        }
        return LevelsData.Find(x => x.levelNumber == nextLevel);
    }
    /// <summary>
    /// Lowest unpassed level number, or the highest level number once every level counts as passed.
    /// </summary>
    public LevelData GetMaxAllowedLevel()
    {
        var passedLevels = GetAllPassedLevels();
        var notPassedLevels = LevelsData.Where(levelData => passedLevels.Contains(levelData) == false);
        int maxAllowedLevel = 0;
        if (notPassedLevels.Count() > 0)
        {
            maxAllowedLevel = notPassedLevels.Min(x => x.levelNumber);
        }
        else
        {
            maxAllowedLevel = LevelsData.Max(levelData => levelData.levelNumber);
        }
        return LevelsData.Find(levelData => levelData.levelNumber == maxAllowedLevel);
    }
    public List<LevelData> GetAllPassedLevels()
    {
        // The debug unlock flag or the unlock purchase makes every level count as passed,
        // returning the LevelsData list itself.
        if (ManagerBase<DebugManager>.Instance.CurParams.unlockAllLevels || ManagerBase<IAPManager>.Instance.HaveUnlockProduct)
        {
            return LevelsData;
        }
        return LevelsData.Where(levelData => levelsPassState.Any(levelPassState => levelPassState.IsLevelPassed && levelPassState.levelNumber == levelData.levelNumber)).ToList();
    }
    /// <summary>
    /// Highest passed level number, or the lowest level number when nothing is passed.
    /// </summary>
    public LevelData GetMaxAllowedLevelForArena()
    {
        var passedLevels = GetAllPassedLevels();
        int levelNumber = passedLevels.Count > 0 ? passedLevels.Max(x => x.levelNumber) : LevelsData.Min(levelData => levelData.levelNumber);
        return LevelsData.Find(levelData => levelData.levelNumber == levelNumber);
    }
}
