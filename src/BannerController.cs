using System;
using UnityEngine;

/// <summary>
/// The drone's charge, which gates starting or entering a match. Playing uses it up in
/// AdsManager.BannerFrequencyMin minutes (BannerCooldownSec counts the seconds used). Once it is
/// used up, the banner blocks play for BannerBlockMin minutes from BannerBlockStart, unless the
/// player watches the ad or pays SkipAdPrice coins; either way, or when the block runs out, the
/// charge is full again. A room with a Legendary player is never blocked.
/// </summary>
public class BannerController : ManagerBase<BannerController>
{
    /// <summary>
    /// Raised when the banner is shown; the charge is being restored.
    /// </summary>
    public static event Action ActivateEvent;
    /// <summary>
    /// Raised when the block is lifted.
    /// </summary>
    public static event Action RemoveEvent;

    private Action<bool> bannerCallback;
    private bool isActive;
    private float unsavedChargeSec;

    private bool IsDischarged => AdsManager.Instance.BannerCooldownSec >= AdsManager.Instance.BannerFrequencyMin * 60;

    private bool IsBlockOver => TimeUtils.GetDeviceTime() >= AdsManager.Instance.BannerBlockStart + AdsManager.Instance.BannerBlockMin * 60;

    private bool IsBlockDue => IsDischarged && !(PhotonNetwork.inRoom && AdsManager.Instance.HaveLegendaryPlayer());

    protected override void OnInit()
    {
    }

    private void Update()
    {
        if (MatchManager.Instance.MyState == MatchManager.State.Playing && !IsDischarged)
        {
            unsavedChargeSec += Time.deltaTime;
            // Stored a second at a time, since every store writes the prefs.
            if (unsavedChargeSec >= 1f)
            {
                AdsManager.Instance.BannerCooldownSec += unsavedChargeSec;
                unsavedChargeSec = 0f;
            }
        }

        if (AdsManager.Instance.BannerStarted && IsBlockOver)
        {
            RemoveBanner();
        }

        UpdateDischargedProperty();

        // Back in a friends room between matches, a discharged player has to charge before the
        // next match; the other players see the charging time in the players list.
        if (!isActive && PhotonNetwork.inRoom &&
            (MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0 &&
            MatchManager.Instance.MyState == MatchManager.State.InMenu && IsBlockDue)
        {
            ActivateBanner();
        }
    }

    /// <summary>
    /// EndCallback gets true at once when no block is due. Otherwise the banner is shown and it
    /// gets true when the block is lifted, or false when the banner is closed.
    /// </summary>
    public void TryActivateBanner(Action<bool> EndCallback)
    {
        if (!IsBlockDue)
        {
            EndCallback?.Invoke(true);
            return;
        }

        bannerCallback = EndCallback;
        ActivateBanner();
    }

    /// <summary>
    /// Only an ad watched to the end lifts the block; it pays BannerAdReward coins and makes the
    /// next charge last longer.
    /// </summary>
    public void ShowBannerAd()
    {
        AdCreator.Instance.ShowAd(success =>
        {
            if (success)
            {
                AdsManager.Instance.numberOfAdViews++;
                MoneyManager.Instance.ChangeCoins(AdsManager.Instance.BannerAdReward);
                RemoveBanner();
            }
        });
    }

    /// <summary>
    /// Each skip raises the price of the next one.
    /// </summary>
    public void RemoveBannerByCoins()
    {
        int price = AdsManager.Instance.SkipAdPrice;
        if (MoneyManager.Instance.CurCoins < price)
            return;

        MoneyManager.Instance.ChangeCoins(-price);
        AdsManager.Instance.SkipAdByCoinsCount++;
        RemoveBanner();
    }

    /// <summary>
    /// Gives up charging: the block stays in force and the waiting caller gets false.
    /// </summary>
    public void CloseBanner()
    {
        isActive = false;
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, PlayerCustomProperty.CHARGE_START_TIME, null);

        var callback = bannerCallback;
        bannerCallback = null;
        callback?.Invoke(false);
    }

    private void ActivateBanner()
    {
        // A block already started keeps its start, so reopening the game does not shorten it.
        if (!AdsManager.Instance.BannerStarted)
        {
            AdsManager.Instance.BannerBlockStart = TimeUtils.GetDeviceTime();
            AdsManager.Instance.BannerStarted = true;
        }
        isActive = true;
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, PlayerCustomProperty.CHARGE_START_TIME, NetworkTimer.Instance.GetTime());
        ActivateEvent?.Invoke();
    }

    private void RemoveBanner()
    {
        AdsManager.Instance.BannerStarted = false;
        AdsManager.Instance.BannerCooldownSec = 0f;
        unsavedChargeSec = 0f;
        isActive = false;
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, PlayerCustomProperty.CHARGE_START_TIME, null);
        UpdateDischargedProperty();
        ManagerBase<SaveManager>.Instance.SaveLocal();

        var callback = bannerCallback;
        bannerCallback = null;
        RemoveEvent?.Invoke();
        callback?.Invoke(true);
    }

    private void UpdateDischargedProperty()
    {
        if (IsDischarged != PhotonNetwork.player.CustomProperties.ContainsKey(PlayerCustomProperty.IS_DISCHARGED))
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, PlayerCustomProperty.IS_DISCHARGED, IsDischarged ? (object)true : null);
        }
    }
}
