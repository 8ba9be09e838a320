/*
 * Full-screen banner window driven by BannerController events. It opens on activation, remembering
 * the window it covered, and returns to that window on removal. While open it shows the coin
 * balance, the skip price, the reward and a countdown to the end of the banner block. Skipping by
 * coins is enabled only when the balance covers the AdsManager skip price, and is dimmed
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class BannerWindow : Window
{
    public static BannerWindow Instance { get; private set; }

    [SerializeField]
    private Button skipByCoinsButton;
    [SerializeField]
    private Text coinsText;
    [SerializeField]
    private Text chargePriceText;
    [SerializeField]
    private Text rewardCoinsText;
    [SerializeField]
    private Text timerText;
    [SerializeField]
    private CanvasGroup skipByCoinsCanvasGroup;

    private float showTimer;
    private bool used;
    private Window prevWindow;

    protected override void OnInit()
    {
        // Returns early on a repeated OnInit so the static events are not subscribed twice.
        if (Instance == this)
            return;
        Instance = this;
        MoneyManager.coinsChangedEvent += UpdateCoinsUI;
        BannerController.ActivateEvent += OnActivateBanner;
        BannerController.RemoveEvent += OnRemoveBanner;
        UpdateCoinsUI();
    }

    private void OnDestroy()
    {
        MoneyManager.coinsChangedEvent -= UpdateCoinsUI;
        BannerController.RemoveEvent -= OnRemoveBanner;
        BannerController.ActivateEvent -= OnActivateBanner;
    }

    private void UpdateCoinsUI()
    {
        coinsText.text = MoneyManager.Instance.CurCoins.ToString();
        // Re-evaluated on every coins change, so the skip button follows the balance and drops to
        // 0.7 alpha when unaffordable.
        skipByCoinsButton.interactable = MoneyManager.Instance.CurCoins >=
            AdsManager.Instance.SkipAdPrice;
        if (skipByCoinsButton.interactable)
            skipByCoinsCanvasGroup.alpha = 1;
        else
            skipByCoinsCanvasGroup.alpha = 0.7f;
    }

    private void OnEnable()
    {
        chargePriceText.text = "-" + AdsManager.Instance.SkipAdPrice;
        rewardCoinsText.text = AdsManager.Instance.BannerAdReward.ToString();
        // When no banner is running, control goes to OnRemoveBanner, which restores the covered
        // window only if this one is open.
        if (!AdsManager.Instance.BannerStarted)
            OnRemoveBanner();
    }

    private void Update()
    {
        // Remaining time is the block start plus BannerBlockMin minutes, minus the device time.
        // Minutes are taken before seconds are reduced modulo 60. With whole seconds, a start of
        // 1000, a 5 minute block and a device time of 1150 give 150, shown as 2:30.
        var seconds = (AdsManager.Instance.BannerBlockStart + AdsManager.Instance.BannerBlockMin * 60) - TimeUtils.GetDeviceTime();
        var minutes = seconds / 60;

        // In a friends-mode room, if the ad was neither shown nor skipped within 30 seconds of
        // opening, the match is left with a disconnect and the banner is reactivated afterwards,
        // which resets the timer.
        if (showTimer >= 30f && (PhotonNetwork.inRoom && (MatchSetupManager.Instance.Mode &
            MatchSetupManager.GameMode.FriendsMask) != 0) && !used)
            MatchManager.Instance.LeaveMatch(MatchManager.LeaveMatchType.WithDisconnect,
                () => OnActivateBanner()
            );
        showTimer += Time.deltaTime;

        seconds %= 60;
        // A leading zero is added below ten, so 5 seconds shows as m:05.
        if (seconds < 10)
            timerText.text = minutes + ":0" + seconds;
        else
            timerText.text = minutes + ":" + seconds;
    }

    public void ShowAd()
    {
        BannerController.Instance.ShowBannerAd();
        // Setting used stops the 30 second auto-leave in Update.
        used = true;
    }

    private void OnActivateBanner()
    {
        // Remembers the covered window so that OnRemoveBanner can return to it.
        prevWindow = CurWindow;
        showTimer = 0;
        used = false;
        Open();
    }

    private void OnRemoveBanner()
    {
        // prevWindow is assigned only in OnActivateBanner, so this relies on an activation having
        // happened first.
        if (IsOpened)
            prevWindow.Open();
    }

    public void SkipAdByCoins()
    {
        BannerController.Instance.RemoveBannerByCoins();
        used = true;
    }

    public void PressMainMenu()
    {
        // Closes the banner and clears the game mode, then leaves the match, or opens the menu
        // directly when already in the menu state.
        BannerController.Instance.CloseBanner();
        MatchSetupManager.Instance.Mode = MatchSetupManager.GameMode.None;
        if (MatchManager.Instance.MyState != MatchManager.State.InMenu)
            MatchManager.Instance.LeaveMatch(MatchManager.LeaveMatchType.WithLeftRoom, null);
        else
            MenuWindow.Instance.Open();
    }
}
