/*
 * Keeps saved personal bests and reports them to the platform social leaderboards when they
 * improve: friends-arena wins, the highest coin balance, and, once all levels are passed, the
 * summed best stroke counts and times. While the local user is not authenticated, reports are
 * skipped but the saved values still update.
 */
using System.Linq;

public class LeaderboardsManager : ManagerBase<LeaderboardsManager>, ISaveable
{
    [Save]
    private int countWonMatches;
    [Save]
    private int maxCoinsCount;
    /// <summary>
    /// MaxValue starting values ensure the first full completion is always reported.
    /// </summary>
    [Save]
    private int bestHits = int.MaxValue;
    [Save]
    private long bestTime = long.MaxValue;
    protected override void OnInit()
    {
        PlayerStatsManager.playingEndEvent += OnPlayingEnd;
        MoneyManager.coinsChangedEvent += OnCoinsChanged;
        GameProgressManager.LevelPassedEvent += OnLevelPassed;
    }
    private void OnDestroy()
    {
        PlayerStatsManager.playingEndEvent -= OnPlayingEnd;
        MoneyManager.coinsChangedEvent -= OnCoinsChanged;
        GameProgressManager.LevelPassedEvent -= OnLevelPassed;
    }

    private void ReportScore(string idLeaderboard, long value)
    {

        if (UnityEngine.Social.localUser.authenticated)
        {
            // The callback is null, so the result of the report is ignored.
            UnityEngine.Social.ReportScore(value, idLeaderboard, null);
        }
    }
    private void OnPlayingEnd()
    {
        if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsArena)
        {
            // Only a first place in friends-arena mode counts as a win.
            if (ManagerBase<PlayerStatsManager>.Instance.playersStats.Find(x => x.player.IsLocal).place == 1)
            {
                countWonMatches++;
                ReportScore("LEADERBOARD_ID_WON_MATCHES", countWonMatches);
            }
        }
    }
    private void OnLevelPassed()
    {
        if (ManagerBase<GameProgressManager>.Instance.IsAllLevelsPassed) {
            var passedLevels = ManagerBase<GameProgressManager>.Instance.levelsPassState.Where(x => x.IsLevelPassed);
            int sumHits = passedLevels.Sum(x => x.bestHitsMadeCount);
            // Seconds are converted to milliseconds before truncating to long; for example, 61.25
            // s in total becomes 61250.
            long sumTime = (long)(passedLevels.Sum(x => x.bestLevelPassTime) * 1000f);
            // An equal total also passes this check and is reported again.
            if (bestHits >= sumHits)
            {
                bestHits = sumHits;
                ReportScore("LEADERBOARD_ID_FEWEST_STROKES", bestHits);
            }
            if (bestTime >= sumTime)
            {
                bestTime = sumTime;
                ReportScore("LEADERBOARD_ID_FASTEST_COMPLETION", bestTime);
            }
        }
    }
    private void OnCoinsChanged()
    {
        if (ManagerBase<MoneyManager>.Instance.CurCoins > maxCoinsCount)
        {
            maxCoinsCount = ManagerBase<MoneyManager>.Instance.CurCoins;
            ReportScore("LEADERBOARD_ID_MAX_COINS", maxCoinsCount);
        }
    }
}
