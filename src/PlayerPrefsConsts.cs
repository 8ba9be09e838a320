/// <summary>
/// PlayerPrefs keys that keep the banner state outside the save file.
/// </summary>
public static class PlayerPrefsConsts
{
    public const string BANNER_COOLDOWN_SEC = "BANNER_COOLDOWN_SEC";
    public const string BANNER_BLOCK_START_LEFT = "BANNER_BLOCK_START_LEFT";
    public const string BANNER_BLOCK_START_RIGHT = "BANNER_BLOCK_START_RIGHT";
    public const string BANNER_STARTED = "BANNER_STARTED";
}
