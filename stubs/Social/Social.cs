// Stand-in for UnityEngine.Social and SocialPlatforms.ILocalUser: a local user that signs in at once, the scores it reports kept in memory and the platform's screens counted.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        string id { get; }

        void Authenticate(Action<bool> callback);

        void Authenticate(Action<bool, string> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static readonly LocalUser user = new LocalUser();

        /// <summary>Stand-in only: every score reported while signed in, in order, by leaderboard id.</summary>
        public static readonly Dictionary<string, List<long>> ReportedScores = new Dictionary<string, List<long>>();

        /// <summary>Stand-in only: how many times the achievements screen was shown.</summary>
        public static int AchievementsUIShown { get; private set; }

        /// <summary>Stand-in only: how many times the leaderboards screen was shown.</summary>
        public static int LeaderboardUIShown { get; private set; }

        /// <summary>Stand-in only: true makes every sign-in fail, as with no account or no connection.</summary>
        public static bool SignInFails { get; set; }

        public static ILocalUser localUser => user;

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                Debug.LogWarning("Social: ReportScore needs a signed-in user");
                callback?.Invoke(false);
                return;
            }
            if (!ReportedScores.TryGetValue(board, out List<long> scores))
            {
                ReportedScores[board] = scores = new List<long>();
            }
            scores.Add(score);
            callback?.Invoke(true);
        }

        public static void ShowAchievementsUI()
        {
            if (user.authenticated)
            {
                AchievementsUIShown++;
            }
        }

        public static void ShowLeaderboardUI()
        {
            if (user.authenticated)
            {
                LeaderboardUIShown++;
            }
        }

        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            public string id => authenticated ? "local" : "0";

            public void Authenticate(Action<bool> callback) => Authenticate((ok, _) => callback?.Invoke(ok));

            public void Authenticate(Action<bool, string> callback)
            {
                authenticated = authenticated || !SignInFails;
                callback?.Invoke(authenticated, authenticated ? null : "Authentication failed");
            }
        }
    }
}
