/*
 * Tracks in-game achievements with a saved list that records which database achievements have been
 * earned, plus saved counters and per-level flags fed by gameplay events. Handlers subscribed in
 * OnInit update a counter or flag and then call TryGetAchievments with the ids they affect. Each
 * id that passes its check goes through ReportAchievment or ReportPatialAchievment. Either one
 * unlocks it through Steamworks, marks the list entry received, pays its coin reward and raises
 * reportAchievmentEvent. After a pass that reported anything, the sound plays once and a local
 * save is written. OnLoadEnd must fill the list first, because ids with no entry are skipped.
 */
using Telranex;
using Telranex.Base;
using Telranex.UI;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AchievmentManager : ManagerBase<AchievmentManager>, ISaveable
{
    /// <summary>
    /// Holds one entry per database id once OnLoadEnd has run. TryGetAchievments checks only ids
    /// that have an entry here and are not yet received.
    /// </summary>
    [Save]
    List<ReceivedAchievment> receivedAchievments = new List<ReceivedAchievment>();

    /// <summary>
    /// These are saved progress counters. Recruit counts finished arena matches, warrior counts
    /// arena wins, emperor sums coins from finished bets, winstreak counts consecutive arena wins
    /// and drops to 0 on a loss, and ouch counts ball outs.
    /// </summary>
    [Save]
    private int valueToRecruitAchiev = 0;
    [Save]
    private int valueToWarriorAchiev = 0;
    [Save]
    private int valueToEmperorAchiev = 0;
    [Save]
    private int valueToWinstreakAchiev = 0;
    [Save]
    private int valueToOuchAchiev = 0;

    /// <summary>
    /// These per-level flags are reset to true on scene load and on level restart. A ball out
    /// clears the first and a laser blow clears the second, so each stays true only for a run
    /// without that event.
    /// </summary>
    private bool dontHaveOuts = true;
    private bool dontFiredByLaser = true;

    /// <summary>
    /// Set by either report method so that the sound and the save happen once per TryGetAchievments
    /// pass, not once per achievement.
    /// </summary>
    private bool isGetAchievments;

    /// <summary>
    /// Counts only the entries marked received, while the total comes from the database, so the two
    /// can differ.
    /// </summary>
    public int CountReceivedAcheivments => receivedAchievments.Count(x => x.received);
    public int CountAllAchievments => Database.AchievmentsData.Count;

    [Serializable]
    private class ReceivedAchievment
    {
        public string achievmentId;
        public bool received;
        public string platformId;

        public ReceivedAchievment(string id, bool received, string platformId)
        {
            this.achievmentId = id;
            this.received = received;
            this.platformId = platformId;
        }
    }

    /// <summary>
    /// Listeners receive the achievement's term and reward. fillAchievementsFromSocialEvent fires
    /// after OnLoadEnd has filled the list.
    /// </summary>
    public static event ReportAchievmentHandler reportAchievmentEvent;
    public static event Action fillAchievementsFromSocialEvent;

    /// <summary>
    /// If save data is already loaded, the list is filled now; otherwise LoadEndEvent fills it
    /// later. A later load runs OnLoadEnd again, which only adds entries that are missing.
    /// </summary>
    protected override void OnInit()
    {
        if (ManagerBase<SaveManager>.Instance.IsDataLoaded)
            OnLoadEnd();

        SaveManager.LoadEndEvent += OnLoadEnd;
        SceneManager.sceneLoaded += OnSceneLoaded;
        BallReseter.outEvent += OnBallOut;
        BallLaserBeh.LaserBlowStartEvent += OnLaserBlow;
        BallHoleBeh.SetControlPointEvent += OnSetControlPoint;
        MoneyManager.FinishBetEvent += OnFinishBet;
        PlayerStatsManager.playingEndEvent += OnFinishSync;
        LevelRestarter.restartLevelEvent += OnRestartLevel;
    }

    /// <summary>
    /// Removes the same handlers OnInit added, so the static events keep no reference to a
    /// destroyed manager.
    /// </summary>
    private void OnDestroy()
    {
        SaveManager.LoadEndEvent -= OnLoadEnd;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        BallReseter.outEvent -= OnBallOut;
        BallLaserBeh.LaserBlowStartEvent -= OnLaserBlow;
        BallHoleBeh.SetControlPointEvent -= OnSetControlPoint;
        MoneyManager.FinishBetEvent -= OnFinishBet;
        PlayerStatsManager.playingEndEvent -= OnFinishSync;
        LevelRestarter.restartLevelEvent -= OnRestartLevel;
    }

    /// <summary>
    /// Each id is checked only when its entry exists and is not yet received, and the id selects a
    /// branch with its own test, using the database param as the threshold. Ids matched with
    /// Contains (immortal, racer, sniper) let several database entries share one rule with
    /// different params. An id that matches no branch does nothing.
    /// </summary>
    public void TryGetAchievments(params string[] achievmentsId)
    {
        foreach (var achievmentId in achievmentsId)
        {
            if (receivedAchievments.Find(x => x.achievmentId == achievmentId) != null &&
                !receivedAchievments.Find(x => x.achievmentId == achievmentId).received)
            {
                var achievData = Database.GetAchievmentData(achievmentId);

                // Every client must carry the IS_RESHOT_SKIN custom property. With zero clients
                // both counts are 0, so this also reports.
                if (achievmentId == "battleroyale")
                {
                    var players = ManagerBase<RoleManager>.Instance.Clients;
                    if (players.Count(x => x.CustomProperties.ContainsKey("IS_RESHOT_SKIN")) == players.Count)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "collector")
                {
                    // Counts the usable sub-products across all drones. The partial report unlocks
                    // once this count reaches param: for example, 15 of a param of 20 gives 75 and
                    // no unlock.
                    var count = 0;
                    foreach (var drone in ManagerBase<WorkshopManager>.Instance.drones)
                        count += drone.subProducts.Count(x => x.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse));
                    
                    ReportPatialAchievment(achievmentId, count);
                }
                else if (achievmentId == "compleat")
                {
                    if (ManagerBase<GameProgressManager>.Instance.IsAllLevelsPassed)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "dollars")
                {
                    if (ManagerBase<MoneyManager>.Instance.CurCoins >= 1000000)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "emperor")
                {
                    // Compares the coins summed from finished bets with the param.
                    var needWinRounds = achievData.param;

                    if (valueToEmperorAchiev >= needWinRounds)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "favourite")
                {
                    // The first drone not named calibrator (any case) whose every sub-product is
                    // usable reports, and the loop stops. A drone with no sub-products also
                    // passes, since 0 equals 0.
                    foreach (var drone in ManagerBase<WorkshopManager>.Instance.drones)
                    {
                        if(drone.name.ToLower() != "calibrator")
                        {
                            var subProductsCount = drone.subProducts.Count;
                            if (drone.subProducts.Count(x => x.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse)) == subProductsCount)
                            {
                                ReportAchievment(achievmentId);
                                break;
                            }
                        }
                    }
                }
                else if (achievmentId == "genious")
                {
                    // Needs at least three holes. The check fails if any hole other than the start
                    // and finish holes has IsCPSaved set.
                    var holes = GolfHole.Instances;

                    if (holes.Count >= 3)
                    {
                        var isPassed = true;
                        foreach (var hole in holes)
                        {
                            if (!hole.IsStartHole &&
                                !hole.IsFinishHole &&
                                hole.IsCPSaved)
                            {
                                isPassed = false;
                                break;
                            }
                        }

                        if (isPassed)
                        {
                            ReportAchievment(achievmentId);
                        }
                    }
                }
                else if (achievmentId.Contains("immortal"))
                {
                    if (dontHaveOuts)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "partyking")
                {
                    // Finds the drone named re-shot, ignoring case, and reports if any one of its
                    // sub-products is usable.
                    var subProducts = ManagerBase<WorkshopManager>.Instance.drones.Find(x => x.name.ToLower() == "re-shot").subProducts;
                    if (subProducts.Any(x => x.GetPurchaseState(WorkshopManager.WorkshopProduct.SubProduct.PurchaseStateUsing.ForUse)))
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId.Contains("racer"))
                {
                    // Reports when the level time converted to int is at most param; for example,
                    // param 60 with a time of 58 reports.
                    var curLevelTime = Convert.ToInt32(ManagerBase<GameProgressManager>.Instance.CurLevelTime);
                    if (achievData.param >= curLevelTime)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "recruit")
                {
                    ReportPatialAchievment(achievmentId, valueToRecruitAchiev);
                }
                else if (achievmentId.Contains("sniper"))
                {
                    // Reports when the current hit count is at most param.
                    var hits = LevelRestarter.Instance.curHits;
                    if (achievData.param >= hits)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "warrior")
                {
                    ReportPatialAchievment(achievmentId, valueToWarriorAchiev);
                }
                else if (achievmentId == "winstreak")
                {
                    var needWinRounds = achievData.param;

                    if (valueToWinstreakAchiev >= needWinRounds)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "dodge")
                {
                    // Stays reportable only while no laser blow has happened since the last scene
                    // load or restart.
                    if (dontFiredByLaser)
                        ReportAchievment(achievmentId);
                }
                else if (achievmentId == "ouch")
                {
                    ReportPatialAchievment(achievmentId, valueToOuchAchiev);
                }
                else if (achievmentId == "original")
                {
                    // Needs more than three holes, unlike the genious check, which accepts three.
                    // It reports when hole 2 has IsCPSaved set and hole 1 does not.
                    var holes = GolfHole.Instances;
                    if (holes.Count > 3)
                    {
                        var firstHole = holes.Find(x => x.HoleId == 1);
                        if (holes.Find(x => x.HoleId == 2).IsCPSaved && !firstHole.IsCPSaved)
                        {
                            ReportAchievment("original");
                        }
                    }
                }
                else if (achievmentId == "ofigenious")
                {
                    // Compares the level time directly with param, with no int conversion, so
                    // fractional times are kept.
                    if (achievData.param >= ManagerBase<GameProgressManager>.Instance.CurLevelTime)
                        ReportAchievment(achievmentId);
                }
            }
        }

        // The flag is cleared first so that the next pass starts fresh; then the sound and the
        // local save happen once for everything reported in this pass.
        if (isGetAchievments)
        {
            isGetAchievments = false;
            PlayAchievmentClip();
            ManagerBase<SaveManager>.Instance.SaveLocal();
        }
    }

    /// <summary>
    /// Unlocks on the platform, then marks the entry received so later passes skip it, then pays
    /// the reward and notifies listeners.
    /// </summary>
    private void ReportAchievment(string id)
    {
        var currentAchiev = Database.GetAchievmentData(id);
        UnlockSteamAchievement(currentAchiev.id);

        receivedAchievments.Find(x => x.achievmentId == id).received = true;
        ManagerBase<MoneyManager>.Instance.ChangeCoins(currentAchiev.reward);

        if (!isGetAchievments)
            isGetAchievments = true;
        reportAchievmentEvent?.Invoke(currentAchiev.term, currentAchiev.reward);
    }

    /// <summary>
    /// Progress is currentValue as a percentage of param, and it unlocks at 100 or more. With param
    /// 10, a value of 7 gives 70 and nothing happens; a value of 10 gives 100 and unlocks. With
    /// param 0, a positive value gives infinity and unlocks, while 0 gives NaN and does not.
    /// </summary>
    private void ReportPatialAchievment(string id, double currentValue)
    {
        var data = Database.GetAchievmentData(id);
        var isReported = false;


        double steamProgress = (currentValue * 100) / data.param;
        if (steamProgress >= 100)
            isReported = true;


        if (isReported)
        {
            UnlockSteamAchievement(data.id);
            receivedAchievments.Find(x => x.achievmentId == id).received = true;
            ManagerBase<MoneyManager>.Instance.ChangeCoins(data.reward);

            if (!isGetAchievments)
                isGetAchievments = true;

            reportAchievmentEvent?.Invoke(data.term, data.reward);
        }
    }

    /// <summary>
    /// Plays only when the sound holder and its clip exist, at the clip volume multiplied by the
    /// current sounds volume setting.
    /// </summary>
    private void PlayAchievmentClip()
    {
        if (ManagerBase<SoundManager>.Instance.achievmentSound != null && ManagerBase<SoundManager>.Instance.achievmentSound.achivmentClip.clip != null)
        {
            ManagerBase<SoundManager>.Instance.achievmentSound.audioSource.PlayOneShot(ManagerBase<SoundManager>.Instance.achievmentSound.achivmentClip.clip,
                ManagerBase<SoundManager>.Instance.achievmentSound.achivmentClip.volume * ManagerBase<SettingsManager>.Instance.curSoundsVolume);
        }
    }

    /// <summary>
    /// Does nothing until Steam is initialized. Otherwise the out value from GetAchievement
    /// replaces the initial true, and stats are set and stored only when Steam reports the
    /// achievement as not yet achieved.
    /// </summary>
    private void UnlockSteamAchievement(string id)
    {
        var isStoreAchiev = true;
        if (!ManagerBase<SteamManager>.Instance.Initialized) return;

        SteamUserStats.GetAchievement(id, out isStoreAchiev);
        if (!isStoreAchiev)
        {
            SteamUserStats.SetAchievement(id);
            SteamUserStats.StoreStats();
        }
    }

    /// <summary>
    /// Adds a not-received entry for each database achievement missing from the saved list, so
    /// newly added achievements can be earned. Existing entries are kept. Listeners then read the
    /// loaded list.
    /// </summary>
    private void OnLoadEnd()
    {
        foreach (var achiev in Database.AchievmentsData)
        {
            if (!receivedAchievments.Exists(x => x.achievmentId == achiev.id))
            {
                var additAchiev = new ReceivedAchievment(achiev.id, false, achiev.platformId);
                receivedAchievments.Add(additAchiev);
            }
        }
        fillAchievementsFromSocialEvent?.Invoke();
    }

    /// <summary>
    /// A new scene resets the per-level flags and the per-pass flag, but not the saved counters.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        dontHaveOuts = true;
        dontFiredByLaser = true;
        isGetAchievments = false;
    }

    /// <summary>
    /// Each ball out clears the immortal flag, adds to the ouch counter and checks ouch at once.
    /// </summary>
    private void OnBallOut()
    {
        dontHaveOuts = false;
        valueToOuchAchiev++;
        TryGetAchievments("ouch");
    }

    private void OnLaserBlow()
    {
        dontFiredByLaser = false;
    }

    /// <summary>
    /// Every control point set rechecks original, whichever hole raised the event.
    /// </summary>
    private void OnSetControlPoint(GolfHole golfHole)
    {
        TryGetAchievments("original");
    }

    private void OnRestartLevel()
    {
        dontHaveOuts = true;
        dontFiredByLaser = true;
    }

    /// <summary>
    /// Each finished bet adds its coins to the emperor total before the check.
    /// </summary>
    private void OnFinishBet(int coins, int place)
    {
        valueToEmperorAchiev += coins;
        TryGetAchievments("emperor");
    }

    /// <summary>
    /// Runs only in arena modes, where Mode ANDed with ArenaMask is non-zero. Every arena match
    /// counts toward recruit. First place adds to warrior and winstreak, and any other place resets
    /// winstreak to 0. All four ids are checked in one pass, so at most one sound and one save
    /// follow.
    /// </summary>
    private void OnFinishSync()
    {
        if((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.ArenaMask) != 0)
        {
            var localPlayer = ManagerBase<PlayerStatsManager>.Instance.playersStats.Find(x => x.player.IsLocal);
            valueToRecruitAchiev++;

            if (localPlayer.place == 1)
            {
                valueToWarriorAchiev++;
                valueToWinstreakAchiev++;
            }
            else
            {
                valueToWinstreakAchiev = 0;
            }

            TryGetAchievments("recruit",
                "warrior",
                "winstreak",
                "battleroyale");
        }
    }

    public delegate void ReportAchievmentHandler(string achievmentTerm, int reward);
}
