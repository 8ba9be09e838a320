/*
 * Builds localization term keys from level names and recognizes random-level options by their
 * Random prefix.
 */
using System.Collections.Generic;
using UnityEngine;

class LevelNameConsts
{
    public const string RandomLevel = "RandomLevel";
    public const string SOURCE_POSTFIX = "_Source";
    public static readonly List<string> randomLevelNames = new List<string>() { RandomLevel };

    /// <summary>
    /// Names starting with Random get no suffix. For example, Forest becomes
    /// ShortLevelNames/ForestShort, and RandomLevel becomes ShortLevelNames/RandomLevel.
    /// </summary>
    public static string GetShortLevelTerm(string levelName)
    {
        string key = $"ShortLevelNames/{levelName}";
        if (!levelName.StartsWith("Random"))
            key += "Short";
        return key;
    }

    public static string GetFullLevelTerm(string levelName)
    {
        string key = $"FullLevelNames/{levelName}";
        if (!levelName.StartsWith("Random"))
            key += "Full";
        return key;
    }

    /// <summary>
    /// This is a prefix test, so any name starting with Random counts, not only the entry in
    /// randomLevelNames.
    /// </summary>
    public static bool IsRandomLevel(string levelOption)
    {
        return levelOption.StartsWith("Random");
    }
}
