/*
 * Holds ad timing, charge and reward settings. Several of them are saved through the Save
 * attribute, and their property setters also write them to PlayerPrefs. OnInit reads them back
 * from PlayerPrefs when SaveManager says prefs need loading. Rewards and the skip price scale with
 * the level number of the highest allowed level.
 */
using Telranex;
using Telranex.UI;
using System;
using UnityEngine;

public class AdsManager : ManagerBase<AdsManager>, ISaveable
{
    [SerializeField]
    private int rewardedAdFrequencyMin = 15;
    [SerializeField]
    private int rewardedAdReward = 1000;
    [Save]
    private long rewardedAdShowedTime = 0;
    [SerializeField]
    public int _bannerFrequencyMin = 15;
    [SerializeField]
    public int _bannerBlockMin = 7;

    [Save]
    [SerializeField]
    private float bannerCooldownSec = 0;
    public int numberOfAdViews = 0;
    [Save]
    [SerializeField]
    private long bannerBlockStart = 0;

    [Save]
    private int skipAdByCoinsCount = 1;
    [SerializeField]
    public int _skipAdPrice = 3500;
    [SerializeField]
    private int bannerAdReward = 250;
    [SerializeField]
    [Header("Время отображаемое в статусе игрока")]
    private int chargingTimeSec = 30;

    [Save]
    [SerializeField]
    private bool bannerStarted = false;

    public int RewardedAdFrequencyMin => rewardedAdFrequencyMin;
    /// <summary>
    /// Scales with the highest allowed level; for example, level 4 gives 4 × 1000 = 4000.
    /// </summary>
    public int RewardedAdReward { get => ManagerBase<GameProgressManager>.Instance.GetMaxAllowedLevel().levelNumber * rewardedAdReward; }

    public long RewardedAdShowedTime
    {
        get => rewardedAdShowedTime;
        set
        {
            rewardedAdShowedTime = value;
            // A float would round the seconds, so the long is stored as two ints, as BannerBlockStart is.
            rewardedAdShowedTime.ToInts(out int left, out int right);
            ManagerBase<SaveManager>.Instance.SaveToPrefs("rewardedAdShowedTimeLeft", left);
            ManagerBase<SaveManager>.Instance.SaveToPrefs("rewardedAdShowedTimeRight", right);
        }
    }

    /// <summary>
    /// Adds the charge boost percent of the base, using integer division, plus 5 minutes for each
    /// ad view. For example, base 15, a boost of 20 and 2 views give 15 + 300/100 + 10 = 28.
    /// </summary>
    public int BannerFrequencyMin => _bannerFrequencyMin + ((_bannerFrequencyMin * ManagerBase<WorkshopManager>.Instance.SumChargeBoostPercent) / 100) + (numberOfAdViews * 5);
    /// <summary>
    /// Every assignment writes the new value to PlayerPrefs at once.
    /// </summary>
    public float BannerCooldownSec
    {
        get => bannerCooldownSec;
        set
        {
            bannerCooldownSec = value;
            ManagerBase<SaveManager>.Instance.SaveToPrefs(PlayerPrefsConsts.BANNER_COOLDOWN_SEC, bannerCooldownSec);
        }
    }

    public int BannerBlockMin
    {
        get
        {
            return _bannerBlockMin;
        }
        set => _bannerBlockMin = value;
    }
    /// <summary>
    /// LoadFromPrefs joins the two stored halves back into the long with ConvertUtils.ToLong.
    /// </summary>
    public long BannerBlockStart
    {
        get => bannerBlockStart;
        set
        {
            bannerBlockStart = value;
            bannerBlockStart.ToInts(out int left, out int right);
            ManagerBase<SaveManager>.Instance.SaveToPrefs(PlayerPrefsConsts.BANNER_BLOCK_START_LEFT, left);
            ManagerBase<SaveManager>.Instance.SaveToPrefs(PlayerPrefsConsts.BANNER_BLOCK_START_RIGHT, right);
        }
    }

    /// <summary>
    /// Stored in PlayerPrefs as 1 or 0.
    /// </summary>
    public bool BannerStarted
    {
        get => bannerStarted;
        set
        {
            bannerStarted = value;
            ManagerBase<SaveManager>.Instance.SaveToPrefs(PlayerPrefsConsts.BANNER_STARTED, Convert.ToInt32(bannerStarted));
        }
    }

    public int SkipAdByCoinsCount { get => skipAdByCoinsCount; set => skipAdByCoinsCount = value; }
    /// <summary>
    /// Equals L·P·(1 + count)/2 with integer division, where L is the level number and P is the
    /// base price. For example, level 2, price 3500 and count 1 give (7000 + 7000) / 2 = 7000.
    /// </summary>
    public int SkipAdPrice
    {
        get
        {
            return ((ManagerBase<GameProgressManager>.Instance.GetMaxAllowedLevel().levelNumber * _skipAdPrice) +
                (SkipAdByCoinsCount * ManagerBase<GameProgressManager>.Instance.GetMaxAllowedLevel().levelNumber * _skipAdPrice)) /
                2;
        }
    }
    /// <summary>
    /// Half of level times the base reward, with integer division; level 3 gives 3 × 250 / 2 = 375.
    /// </summary>
    public int BannerAdReward
    {
        get
        {
            return (ManagerBase<GameProgressManager>.Instance.GetMaxAllowedLevel().levelNumber * bannerAdReward) / 2;
        }
    }
    public int ChargingTime => chargingTimeSec;


    protected override void OnInit()
    {
        LoadFromPrefs();
    }

    private void LoadFromPrefs()
    {
        // Only the left key is checked. PlayerPrefs.GetInt returns 0 for a missing key, so a
        // missing right half reads as 0.
        if (ManagerBase<SaveManager>.Instance.NeedToLoadPrefs() && PlayerPrefs.HasKey("rewardedAdShowedTimeLeft"))
            rewardedAdShowedTime = ConvertUtils.ToLong(PlayerPrefs.GetInt("rewardedAdShowedTimeLeft"), PlayerPrefs.GetInt("rewardedAdShowedTimeRight"));
        // All banner prefs values are loaded together or none are. The right half is not checked
        // before it is read.
        if (ManagerBase<SaveManager>.Instance.NeedToLoadPrefs() &&
            PlayerPrefs.HasKey(PlayerPrefsConsts.BANNER_COOLDOWN_SEC) &&
            PlayerPrefs.HasKey(PlayerPrefsConsts.BANNER_BLOCK_START_LEFT) &&
            PlayerPrefs.HasKey(PlayerPrefsConsts.BANNER_STARTED))
        {
            bannerCooldownSec = PlayerPrefs.GetFloat(PlayerPrefsConsts.BANNER_COOLDOWN_SEC);
            bannerStarted = Convert.ToBoolean(PlayerPrefs.GetInt(PlayerPrefsConsts.BANNER_STARTED));
            var blockStartLeft = PlayerPrefs.GetInt(PlayerPrefsConsts.BANNER_BLOCK_START_LEFT);
            var blockStartRight = PlayerPrefs.GetInt(PlayerPrefsConsts.BANNER_BLOCK_START_RIGHT);
            bannerBlockStart = ConvertUtils.ToLong(blockStartLeft, blockStartRight);
        }
    }

    /// <summary>
    /// Returns true when at least one client's PURCHASED_PREMIUM property equals Legendary.
    /// </summary>
    public bool HaveLegendaryPlayer()
    {
        bool haveLegendPlayer = false;
        if (ManagerBase<RoleManager>.Instance.Clients.Find(x => (PremiumType)x.CustomProperties["PURCHASED_PREMIUM"] == PremiumType.Legendary) != null)
            haveLegendPlayer = true;
        return haveLegendPlayer;
    }
}
