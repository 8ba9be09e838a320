using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's fixed data: levels with their rewards and shots, achievements and the workshop skins.
/// It is read once from Resources/Database, on first use.
/// </summary>
public static class Database
{
    [Flags]
    public enum LevelType
    {
        Sand = 1 << 0,
        Ice = 1 << 1,
        Nature = 1 << 2,
        AllMask = Sand | Ice | Nature
    }

    [Serializable]
    public class RewardData
    {
        public int stars;
        public int coins;
        /// <summary>
        /// The most strokes with which the tier is still earned.
        /// </summary>
        public int hitsRequire;
    }

    [Serializable]
    public class LevelData
    {
        public string sceneName;
        public int levelNumber;
        public LevelType levelType;
        /// <summary>
        /// One tier per star count; index 0 is the one-star tier, paid on every finish.
        /// </summary>
        public List<RewardData> rewards = new List<RewardData>();
        /// <summary>
        /// Shots granted at each hole, indexed by GolfHole.HoleId.
        /// </summary>
        public List<int> hitsFromHole = new List<int>();
    }

    [Serializable]
    public class AchievmentData
    {
        public string id;
        public string platformId;
        /// <summary>
        /// The threshold of the achievement's condition: strokes, seconds, a count or coins.
        /// </summary>
        public int param;
        public int reward;
        public string term;
    }

    [Serializable]
    public class SkinData
    {
        public string productName;
        public int requiredSameTypeProducts;
        public WorkshopManager.ProductQuality quality;
        public int price;
        public int coinsBoostPercent;
        public int chargeBoostPercent;
    }

    [Serializable]
    private class DatabaseContent
    {
        public List<LevelData> levelsData = new List<LevelData>();
        public List<AchievmentData> achievmentsData = new List<AchievmentData>();
        public List<SkinData> skinsData = new List<SkinData>();
    }

    private const string DATABASE_RESOURCE = "Database";

    private static DatabaseContent content;

    private static DatabaseContent Content
    {
        get
        {
            if (content == null)
            {
                content = JsonUtility.FromJson<DatabaseContent>(Resources.Load<TextAsset>(DATABASE_RESOURCE).text);
                // Callers take the next list entry as the next level, so the list is kept in level order.
                content.levelsData.Sort((level1, level2) => level1.levelNumber.CompareTo(level2.levelNumber));
            }
            return content;
        }
    }

    public static List<LevelData> LevelsData => Content.levelsData;

    public static List<AchievmentData> AchievmentsData => Content.achievmentsData;

    /// <summary>
    /// A level's "_Source" scene gets the level's data too; any other scene gets null.
    /// </summary>
    public static LevelData GetLevelData(string sceneName)
    {
        return LevelsData.Find(x => x.sceneName == sceneName || x.sceneName + "_Source" == sceneName);
    }

    public static AchievmentData GetAchievmentData(string id)
    {
        return AchievmentsData.Find(x => x.id == id);
    }

    public static SkinData GetSkinData(string productName)
    {
        return Content.skinsData.Find(x => x.productName == productName);
    }
}
