/*
 * Turns game, bet and achievement events into queued notification records. Every check interval it
 * sorts the queue by priority, instantiates one prefab per record under a vertical layout and
 * scrolls to the bottom. Once a batch is spawned, a chain of coroutines on a helper object waits
 * and then fades each visible notification to transparent. Pressing the scrollbar stops the chain
 * and restores full opacity, and releasing it restarts the fade after a delay. The
 * dontUseCoroutine flag freezes notifications opaque, and the panel shifts sideways between two X
 * positions whenever the scrollbar graphics are switched.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// OnInitializeUI must run before any event arrives, since it both subscribes the handlers and
/// computes the two panel X positions that EnableOrDisableScrollbar relies on.
/// </summary>
public class NotificationsPanelController : MonoBehaviour, IInitializableUI
{
    // Notification Prefabs.
    [SerializeField]
    private GameObject achievementNotificationPrefab;
    [SerializeField]
    private GameObject startsNotificationPrefab;
    [SerializeField]
    private GameObject betNotificationPrefab;
    [SerializeField]
    private GameObject hitsNotificationPrefab;
    [SerializeField]
    private GameObject timeNotificationPrefab;
    [SerializeField]
    private GameObject placeWithBetNotificationPrefab;
    [SerializeField]
    private GameObject placeNotificationPrefab;

    [SerializeField]
    private Color greenTextColor;
    [SerializeField]
    private Color redTextColor;

    /// <summary>
    /// Gap between the two panel X positions; it is subtracted for right-hand use and added
    /// otherwise, in OnInitializeUI and OnChangeUISide.
    /// </summary>
    [SerializeField]
    [Tooltip("Подвинуть панель Уведомлений на Х в сторону (движение происходит при включении/отключении графики Скроллбара)")]
    private float panelOffsetDistance = 31.35f;

    // Notifications UI content. It has VerticalLayout.
    [SerializeField]
    private VerticalLayoutGroup notificationsContent;

    // Helps coroutines, has NotificationsPanelController script.
    [SerializeField]
    private MonoBehaviour coroutineHelper;

    /// <summary>
    /// The scrollbar's interactable state also records whether the scrollbar is switched on;
    /// OnChangeUISide and both slider callbacks read it for that.
    /// </summary>
    [Header("Элументы для управления прокруткой Уведомлений (есть Тултип)")]
    [SerializeField]
    private Scrollbar notificationScrollbar;
    [SerializeField]
    [Tooltip("Указывается верхнеуровневый ScrollRect элемента ScrollView для автоматической прокрутки уведомлений")]
    private ScrollRect notificationScrollRect;
    [SerializeField]
    [Tooltip("Указывается верхнеуровневый RectTransform элемента ScrollView для смещения всей панели во время выключения Скроллбара")]
    private RectTransform rectTransformMainPanel;
    [Header("Объекты для управления графикой скроллбара (есть Тултип)")]
    [SerializeField]
    private Image scrollbarImage;
    [SerializeField]
    private Image scrollbarHandleImage;
    [SerializeField]
    private Image scrollbarTouchAreaImage;

    /// <summary>
    /// Queued records wait up to this long before Update spawns them, so events arriving within one
    /// interval appear as one sorted batch.
    /// </summary>
    [Header("Параметры завязанные на время (есть Тултип)")]
    [SerializeField]
    [Tooltip("Через каждые X секунд проверять уведомления")]
    private float timeToCheckNotify = 0.5f;
    /// <summary>
    /// A spawned batch stays opaque this long, counted in spawnNotifyCooldown by
    /// ShowNotificationWaiting, before the fade starts.
    /// </summary>
    [SerializeField]
    [Tooltip("Через Х секунд Уведомлению будет добавляться прозрачность")]
    private float timeDisplayNotify = 0.5f;
    /// <summary>
    /// Each frame alpha drops by deltaTime divided by this value, so with 3 s a fully opaque
    /// notification reaches zero after 3 seconds.
    /// </summary>
    [SerializeField]
    [Tooltip("За Х секунд Уведомление станет полностью прозрачным")]
    private float timeTransparencyNotify = 3f;
    /// <summary>
    /// After the scrollbar is released, SliderWaiting waits this long before fading resumes.
    /// </summary>
    [SerializeField]
    [Tooltip("Через Х секунд после использования Слайдера Уведомлениям начнёт добавляться прозрачность")]
    private float notUseSliderTime = 0.9f;

    /// <summary>
    /// A queued record; only the fields its id uses are read when it is spawned, for example Place
    /// reads only place while FinishBet reads place and coins.
    /// </summary>
    private class Notification
    {
        public NotificationId id;

        /// <summary>
        /// Lower values spawn first: achievement 1, bet 2, hole time 3, hits 4, reward 5, place and
        /// finished bet 7.
        /// </summary>
        public int priority;
        /// <summary>
        /// Set once the prefab is instantiated; SpawnNotifications then removes every shown record
        /// from the queue.
        /// </summary>
        public bool isShow;

        // Standard text content.
        public bool isPositiveColor;
        public int coins;
        public int stars;
        public int hits;
        public int time;
        public int place;

        // Any text term from Loc. For achievement notifications.
        public string term;
    }

    /// <summary>
    /// SpawnNotifications picks the prefab by comparing the id with ==, not by testing single bits.
    /// </summary>
    [System.Flags]
    private enum NotificationId
    {
        Achievement = 0,
        Stars = 1 << 0,
        MakeBet = 1 << 1,
        HitsFromHole = 1 << 2,
        BestHoleTime = 1 << 3,
        Place = 1 << 4,
        FinishBet = 1 << 5,
        HoleHitTime = 1 << 6,
        GameWindowNotificationsMask = HoleHitTime | HitsFromHole | FinishBet | MakeBet | BestHoleTime
    }

    // Current notifications.
    private List<Notification> notifications = new List<Notification>();

    // Current notifications on UI.
    private List<GameObject> notificationsGO = new List<GameObject>();

    // Cooldowns.
    private float notifyCooldown = 0f;
    /// <summary>
    /// Reset to zero by each spawn and counted up by ShowNotificationWaiting until it reaches
    /// timeDisplayNotify.
    /// </summary>
    private float spawnNotifyCooldown = 0f;
    /// <summary>
    /// Reset on each scrollbar release and counted up by SliderWaiting until it reaches
    /// notUseSliderTime.
    /// </summary>
    private float notUsedSliderWaitCooldown = 0f;

    // Status variables.
    private bool isLevelPassed = false;
    /// <summary>
    /// Set by SpawnNotifications and consumed by the next Update, which forces the scroll to the
    /// bottom once.
    /// </summary>
    private bool isNeedSlidePanel = false;
    /// <summary>
    /// While true, no fade coroutine is started and notifications stay opaque; a scene change or
    /// level restart clears it.
    /// </summary>
    private bool dontUseCoroutine = false;

    // Coroutine.
    private Coroutine notifyCoroutine;

    // Values for panel positions.
    private float enabledSliderPanelPositionX;
    /// <summary>
    /// The two X positions EnableOrDisableScrollbar moves the panel between; they always differ by
    /// panelOffsetDistance.
    /// </summary>
    private float disabledSliderPanelPositionX;

    /// <summary>
    /// Both positions are taken from the panel's current anchoredPosition, which is treated as the
    /// scrollbar-on place. Example: at x = 100 with right-hand use, enabled is 100 and disabled is
    /// 68.65.
    /// </summary>
    public void OnInitializeUI()
    {
        // Subscribing on game progress events.
        GameProgressManager.HoleHitTimeEvent += OnHoleHitTime;
        GameProgressManager.RewardEvent += OnReward;
        PlayerStatsManager.playingEndEvent += OnPlayingEnd;
        LevelRestarter.AddHoleHitsEvent += OnAddHoleHits;
        MoneyManager.MakeBetEvent += OnMakeBet;
        MoneyManager.FinishBetEvent += OnFinishBet;
        PlayerStatsManager.FinishSyncEvent += OnFinishSync;

        // Subscribing on achievments event.
        AchievmentManager.reportAchievmentEvent += OnReportAchievment;

        // Scene controlling.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnChangeScene;
        LevelRestarter.restartLevelEvent += OnRestartLevel;

        // Calculate points for panel to switch between them, it's related on UI side.
        InterfaceMirroringController.changeUISideEvent += OnChangeUISide;

        MatchManager.ChangeStateEvent += OnChangeState;

        // Calculate points for panel to switch between them. needs for all UI sides.
        if (ManagerBase<SettingsManager>.Instance.handUse == InterfaceMirroringController.HandUse.RightHand)
        {
            enabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x;
            disabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x - panelOffsetDistance;
        }
        else
        {
            enabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x;
            disabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x + panelOffsetDistance;
        }

        // If start scene isn't Menu, then Notifications Scrollbar Turns off.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Menu")
        {
            // Outside the Menu scene the scrollbar starts switched off, and the panel moves to the
            // disabled position.
            EnableOrDisableScrollbar(false);
        }
    }

    /// <summary>
    /// The events are static, so every handler added in OnInitializeUI is removed here; otherwise
    /// they would keep calling into a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        GameProgressManager.HoleHitTimeEvent -= OnHoleHitTime;
        GameProgressManager.RewardEvent -= OnReward;
        PlayerStatsManager.playingEndEvent -= OnPlayingEnd;
        LevelRestarter.AddHoleHitsEvent -= OnAddHoleHits;
        MoneyManager.MakeBetEvent -= OnMakeBet;
        MoneyManager.FinishBetEvent -= OnFinishBet;
        PlayerStatsManager.FinishSyncEvent -= OnFinishSync;
        AchievmentManager.reportAchievmentEvent -= OnReportAchievment;
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnChangeScene;
        LevelRestarter.restartLevelEvent -= OnRestartLevel;
        InterfaceMirroringController.changeUISideEvent -= OnChangeUISide;

        MatchManager.ChangeStateEvent -= OnChangeState;
    }

    /// <summary>
    /// Every timeToCheckNotify seconds (0.5 by default) the whole queue is spawned at once; the
    /// counter resets at that point even if the queue is empty.
    /// </summary>
    private void Update()
    {
        // lifetime for notifications. After this timer check new notifications.
        if (notifyCooldown >= timeToCheckNotify)
        {
            notifyCooldown = 0f;

            // Every X seconds check for changes.
            if (notifications.Count > 0)
            {
                OnHaveAnyNotifications();
            }
        }
        else
        {
            notifyCooldown += Time.deltaTime;
        }

        // Scroll to the newest notifications after spawning them.
        if (isNeedSlidePanel == true)
        {
            // Slide panel to bottom.
            notificationScrollRect.verticalNormalizedPosition = 0f;
            // Cleared so the scroll position is forced only once per batch, leaving the user free
            // to scroll afterwards.
            isNeedSlidePanel = false;
        }
    }

    // This method needs for hit frags of sync button or play button.
    // It removes notifications from lists is not neccessarily.
    private void OnChangeScene(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // Stops the fade chain, along with every other coroutine on the helper, before the objects
        // it animates are destroyed.
        coroutineHelper.StopAllCoroutines();
        foreach (GameObject notification in notificationsGO)
        {
            Destroy(notification);
        }
        // Both the queue and the spawned list are replaced, so records queued before the load
        // never appear in the new scene.
        notificationsGO = new List<GameObject>();
        notifications = new List<Notification>();

        // If player is back from game then Scrollbar is on.
        if (scene.name.Contains("Menu") == true)
        {
            // Wait for player end game, if he is finished this level before.
            if (isLevelPassed == false)
            {
                // The scrollbar is only switched on here if the level was not finished, because
                // OnPlayingEnd has already switched it on in that case.
                EnableOrDisableScrollbar(true);
            }

        }
        else
        {
            // Only a client with the player role loses the scrollbar in a level; for other roles
            // the scrollbar is left as it was.
            if (ManagerBase<RoleManager>.Instance.IsPlayer(PhotonNetwork.player) == true)
            {
                EnableOrDisableScrollbar(false);
            }
            // A new level begins, so the finished flag is reset for OnChangeScene's next return to
            // the menu.
            isLevelPassed = false;
        }

        // Fading is allowed again in the new scene, whatever the previous match set.
        dontUseCoroutine = false;
    }

    // Without delete leaderboards.
    private void OnRestartLevel()
    {
        // Unlike a scene change, this keeps the queued records and destroys only the spawned
        // objects, so pending notifications still appear after the restart.
        coroutineHelper.StopAllCoroutines();
        foreach (GameObject notification in notificationsGO)
        {
            Destroy(notification);
        }
        notificationsGO = new List<GameObject>();

        if (ManagerBase<RoleManager>.Instance.IsPlayer(PhotonNetwork.player) == true)
        {
            EnableOrDisableScrollbar(false);
        }
        isLevelPassed = false;
        dontUseCoroutine = false;
    }

    // Change position of Notification Panel after switch sides of buttons.
    private void OnChangeUISide()
    {
        // Recomputes both positions from where the panel is now. If the scrollbar is on, the
        // current X is the enabled position; otherwise the current X is the disabled one and the
        // enabled one lies panelOffsetDistance away. Example: right-hand use with the scrollbar
        // off at x = 68.65 gives enabled 100 and disabled 68.65.
        if (ManagerBase<SettingsManager>.Instance.handUse == InterfaceMirroringController.HandUse.RightHand)
        {
            if (notificationScrollbar.interactable == true)
            {
                enabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x;
                disabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x - panelOffsetDistance;
            }
            else
            {
                enabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x + panelOffsetDistance;
                disabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x;
            }
        }
        else
        {
            if (notificationScrollbar.interactable == true)
            {
                enabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x;
                disabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x + panelOffsetDistance;
            }
            else
            {
                enabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x - panelOffsetDistance;
                disabledSliderPanelPositionX = rectTransformMainPanel.anchoredPosition.x;
            }
        }
    }

    /// <summary>
    /// Acts only in the two friends modes and queues the local player's place; if the local player
    /// has no stats entry, nothing is queued.
    /// </summary>
    private void OnFinishSync(bool success)
    {
        if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsCampaign ||
            ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsArena)
        {
            PlayerStatsManager.PlayerStats playerStats = ManagerBase<PlayerStatsManager>.Instance.playersStats.Find(x => x.player.IsLocal);

            // If player is joined.
            if (playerStats != null)
            {
                Notification notification = new Notification();
                notification.id = NotificationId.Place;
                notification.place = playerStats.place;
                notification.priority = 7;
                notification.isShow = false;
                notifications.Add(notification);
            }
        }
    }

    /// <summary>
    /// Acts only in the bet arena mode; a payout of 0 coins queues the plain place notification
    /// instead of place with coins.
    /// </summary>
    private void OnFinishBet(int coins, int place)
    {
        if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsArenaBet)
        {
            Notification notification = new Notification();
            if (coins == 0)
            {
                notification.id = NotificationId.Place;
            }
            else
            {
                notification.id = NotificationId.FinishBet;
            }
            notification.place = place;
            notification.coins = coins;
            notification.priority = 7;
            notification.isShow = false;
            notifications.Add(notification);
        }
    }

    /// <summary>
    /// Queued in every mode; when spawned, the amount is shown in red text with no sign.
    /// </summary>
    private void OnMakeBet(int coins)
    {
        Notification notification = new Notification();
        notification.id = NotificationId.MakeBet;
        notification.coins = coins;
        notification.priority = 2;
        notification.isShow = false;
        notifications.Add(notification);
    }

    /// <summary>
    /// When spawned, this is shown as "+" followed by the hit count.
    /// </summary>
    private void OnAddHoleHits(int hits)
    {
        Notification notification = new Notification();
        notification.id = NotificationId.HitsFromHole;
        notification.hits = hits;
        notification.priority = 4;
        notification.isShow = false;
        notifications.Add(notification);
    }

    private void OnReward(int stars, int coins)
    {
        Notification notification = new Notification();
        notification.id = NotificationId.Stars;
        notification.stars = stars;
        notification.coins = coins;
        notification.priority = 5;
        notification.isShow = false;
        notifications.Add(notification);
    }

    private void OnHoleHitTime(float holeHitTime, bool isBetter)
    {
        Notification notification = new Notification();
        notification.id = NotificationId.HoleHitTime;
        // The cast drops the fraction, so 75.9 seconds is stored as 75.
        notification.time = (int)holeHitTime;
        // When spawned, this picks green text with a "+" symbol or red text with a "-" symbol.
        notification.isPositiveColor = isBetter;
        notification.priority = 3;
        notification.isShow = false;
        notifications.Add(notification);
    }

    /// <summary>
    /// The term is a localization key set directly on the left text; the reward is shown as "+"
    /// coins in green.
    /// </summary>
    private void OnReportAchievment(string achievmentTerm, int reward)
    {
        Notification notification = new Notification();
        notification.id = NotificationId.Achievement;
        notification.term = achievmentTerm;
        notification.coins = reward;
        notification.priority = 1;
        notification.isShow = false;
        notifications.Add(notification);
    }

    /// <summary>
    /// Runs when play ends: it switches the scrollbar on, jumps to the bottom and destroys the hit
    /// pop-ups.
    /// </summary>
    private void OnPlayingEnd()
    {
        // Gameplay can start new if you are finished.
        isLevelPassed = true;

        // If you are finished the level. Scrollbar is on.
        EnableOrDisableScrollbar(true);

        notificationScrollRect.verticalNormalizedPosition = 0f;

        // Delete temporarily notifications if game is finished.
        List<GameObject> toDestroy = new List<GameObject>();
        // Hit pop-ups are collected during RemoveAll and destroyed afterwards; a fade that is
        // already running drops them on a later frame, once they compare equal to null.
        notificationsGO.RemoveAll(notificationGO =>
        {
            SimpleNotificationPanel simpleNotification = notificationGO.GetComponent<SimpleNotificationPanel>();
            if(simpleNotification != null && simpleNotification.isHitNotification)
            {
                toDestroy.Add(notificationGO);
                return true;
            }

            return false;
        });

        foreach (GameObject notification in toDestroy)
        {
            Destroy(notification);
        }

        // If not multiplayer mode, then stop hiding and make all remaining notifications opaque.
        dontUseCoroutine = (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) == 0;
        // In a mode without a friends bit, notifications stay opaque from here on; friends modes
        // keep fading until OnChangeState sees NextMatchAttempt.
        if (dontUseCoroutine == true)
        {
            coroutineHelper.StopAllCoroutines();
            MakeAllNotifyOpaqueInstantly();
        }
    }

    /// <summary>
    /// Acts only in friends modes and re-evaluates the flag on every state change, so leaving
    /// NextMatchAttempt lets later spawns fade again.
    /// </summary>
    private void OnChangeState(MatchManager.State prevState, MatchManager.State curState)
    {
        if ((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0)
        {
            // In multiplayer mode stop hiding notifications and make them opaque.
            // Do it only in NextMatchAttempt state.
            dontUseCoroutine = (curState == MatchManager.State.NextMatchAttempt);
            if (dontUseCoroutine == true)
            {
                coroutineHelper.StopAllCoroutines();
                MakeAllNotifyOpaqueInstantly();
            }
        }
    }

    /// <summary>
    /// Sorts ascending by priority, so lower numbers are instantiated first and sit higher in the
    /// vertical layout; List.Sort is not stable, so records with equal priority may swap.
    /// </summary>
    private void OnHaveAnyNotifications()
    {
        if (notifications.Count > 0)
        {
            // Sorting notifications by priority.
            notifications.Sort(delegate (Notification notif1, Notification notif2)
            {
                return notif1.priority.CompareTo(notif2.priority);
            });

            SpawnNotifications();
        }
    }

    // Make all notifications in list and prefabs.
    private void SpawnNotifications()
    {
        // Resetting here gives the newest batch the full display time before the restarted chain
        // begins fading.
        spawnNotifyCooldown = 0f;
        foreach (Notification notif in notifications)
        {
            GameObject notificationPrefabGO = null;
            // Every Notification has type and is filling text differ.
            if (notif.id == NotificationId.MakeBet)
            {
                notificationPrefabGO = Instantiate(betNotificationPrefab, notificationsContent.transform);

                DoubleNotificationPanel doubleNotificationPanel = notificationPrefabGO.GetComponent<DoubleNotificationPanel>();
                doubleNotificationPanel.leftTextLoc.SetTerm("notifications/arenaBetNotification");
                doubleNotificationPanel.rightText.text = ManagerBase<MoneyManager>.Instance.GetCoinsAsString(5, notif.coins, 0);
                doubleNotificationPanel.rightText.color = redTextColor;
            }
            else if (notif.id == NotificationId.HitsFromHole)
            {
                notificationPrefabGO = Instantiate(hitsNotificationPrefab, notificationsContent.transform);

                SimpleNotificationPanel simpleNotificationPanel = notificationPrefabGO.GetComponent<SimpleNotificationPanel>();
                // The localizer is disabled so it cannot overwrite the "+hits" text set on the
                // next line.
                simpleNotificationPanel.notificationLoc.enabled = false;
                simpleNotificationPanel.notificationText.text = "+" + notif.hits;
            }
            else if (notif.id == NotificationId.Stars)
            {
                notificationPrefabGO = Instantiate(startsNotificationPrefab, notificationsContent.transform);

                StarsNotificationPanel starsNotificationPanel = notificationPrefabGO.GetComponent<StarsNotificationPanel>();
                starsNotificationPanel.SetStars(notif.stars);
                starsNotificationPanel.coinsText.text = ManagerBase<MoneyManager>.Instance.GetCoinsAsString(5, notif.coins, 0);
            }
            else if (notif.id == NotificationId.Place)
            {
                notificationPrefabGO = Instantiate(placeNotificationPrefab, notificationsContent.transform);

                SimpleNotificationPanel simpleNotificationPanel = notificationPrefabGO.GetComponent<SimpleNotificationPanel>();
                // The term is built from the place number; for example, place 2 gives
                // "notifications/place2".
                simpleNotificationPanel.notificationLoc.SetTerm("notifications/place" + notif.place);
            }
            else if (notif.id == NotificationId.FinishBet)
            {
                notificationPrefabGO = Instantiate(placeWithBetNotificationPrefab, notificationsContent.transform);

                DoubleNotificationPanel doubleNotificationPanel = notificationPrefabGO.GetComponent<DoubleNotificationPanel>();
                doubleNotificationPanel.leftTextLoc.SetTerm("notifications/place" + notif.place);
                doubleNotificationPanel.rightText.text = "+" + ManagerBase<MoneyManager>.Instance.GetCoinsAsString(5, notif.coins, 0);
                doubleNotificationPanel.rightText.color = greenTextColor;
                doubleNotificationPanel.rightPanel.SetActive(true);
            }
            else if (notif.id == NotificationId.HoleHitTime)
            {
                notificationPrefabGO = Instantiate(timeNotificationPrefab, notificationsContent.transform);

                SimpleNotificationPanel simpleNotificationPanel = notificationPrefabGO.GetComponent<SimpleNotificationPanel>();
                int holeTimeMinutes;
                int holeTimeSeconds;
                // The truncated seconds are split into minutes and seconds, which become the
                // holeTimeM and holeTimeS parameters.
                TimeUtils.SecondsToMS(notif.time, out holeTimeMinutes, out holeTimeSeconds);
                simpleNotificationPanel.notificationLoc.SetTerm("notifications/holeTimeShort");
                if (simpleNotificationPanel.notificationLocParams != null)
                {
                    simpleNotificationPanel.notificationLocParams.SetParameterValue("holeTimeM", holeTimeMinutes.ToString(), true);
                    simpleNotificationPanel.notificationLocParams.SetParameterValue("holeTimeS", holeTimeSeconds.ToString(), true);
                }

                if (notif.isPositiveColor == true)
                {
                    simpleNotificationPanel.notificationText.color = greenTextColor;
                    simpleNotificationPanel.notificationLocParams.SetParameterValue("symbol", "+", true);
                }
                else
                {
                    simpleNotificationPanel.notificationText.color = redTextColor;
                    simpleNotificationPanel.notificationLocParams.SetParameterValue("symbol", "-", true);
                }

                // Re-localizes after all parameters are set, so the text shows their values.
                simpleNotificationPanel.notificationLoc.OnLocalize(true);
            }
            else if (notif.id == NotificationId.Achievement)
            {
                notificationPrefabGO = Instantiate(achievementNotificationPrefab, notificationsContent.transform);

                DoubleNotificationPanel doubleNotificationPanel = notificationPrefabGO.GetComponent<DoubleNotificationPanel>();
                doubleNotificationPanel.leftTextLoc.SetTerm(notif.term);
                // The level's number, for the per-level achievements; none in the menu.
                doubleNotificationPanel.leftTextParamsManager.SetParameterValue("levelNumber", ManagerBase<GameProgressManager>.Instance.CurLevelData?.levelNumber.ToString(), true);
                doubleNotificationPanel.rightText.text = "+" + ManagerBase<MoneyManager>.Instance.GetCoinsAsString(5, notif.coins, 0);
                doubleNotificationPanel.rightText.color = greenTextColor;
                doubleNotificationPanel.rightPanel.SetActive(true);
            }

            // Each record spawns exactly one object, so after the loop the whole queue is marked
            // shown and then removed.
            notif.isShow = true;
            notificationsGO.Add(notificationPrefabGO);
        }

        isNeedSlidePanel = true;
        notifications.RemoveAll(not => not.isShow == true);

        // After show notifications for a moment start hiding it.
        if (dontUseCoroutine == false)
        {
            // One fade chain at a time: the previous one stops, so the slider stops the only one.
            if (notifyCoroutine != null)
            {
                coroutineHelper.StopCoroutine(notifyCoroutine);
            }
            // The stored handle lets the slider and the next spawn stop this chain; it is replaced
            // again when the wait hands over to the fade.
            notifyCoroutine = coroutineHelper.StartCoroutine(ShowNotificationWaiting());
        }
    }

    // Method needs for turn off not neccessarily notification for multiplayer mode.
    private void MakeAllNotifyOpaqueInstantly()
    {
        // Each spawned object is expected to carry a CanvasGroup, whose alpha is the value the
        // fade changes.
        foreach (GameObject notificationGO in notificationsGO)
        {
            notificationGO.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }

    /// <summary>
    /// Switches the graphics and the touch area's raycasts together with interactability, so a
    /// hidden scrollbar cannot be grabbed.
    /// </summary>
    private void EnableOrDisableScrollbar(bool enabled)
    {
        notificationScrollbar.interactable = enabled;
        scrollbarImage.enabled = enabled;
        scrollbarTouchAreaImage.raycastTarget = enabled;
        scrollbarHandleImage.enabled = enabled;

        // To prevent hovering under buttons, whereby we move panel to left and right sides.
        if (enabled == true)
        {
            rectTransformMainPanel.anchoredPosition = new Vector2(enabledSliderPanelPositionX, rectTransformMainPanel.anchoredPosition.y);
        }
        else
        {
            rectTransformMainPanel.anchoredPosition = new Vector2(disabledSliderPanelPositionX, rectTransformMainPanel.anchoredPosition.y);
        }
    }

    #region Callback's
    public void OnSliderPointerDown()
    {
        // Does nothing while the scrollbar is switched off.
        if (notificationScrollbar.interactable == true)
        {
            // Spawns and the slider keep a single fade chain, so stopping it stops the fading.
            if (notifyCoroutine != null)
            {
                coroutineHelper.StopCoroutine(notifyCoroutine);
            }

            // Restores every notification to full opacity, including ones that had already faded
            // to zero.
            MakeAllNotifyOpaqueInstantly();
        }
    }

    public void OnSliderPointerUp()
    {
        if (notificationScrollbar.interactable == true)
        {
            // The wait restarts from zero on each release, so fading resumes notUseSliderTime
            // seconds after the last release.
            notUsedSliderWaitCooldown = 0f;
            if (dontUseCoroutine == false)
            {
                // The handle now points at this wait, so a later press or spawn stops it.
                notifyCoroutine = coroutineHelper.StartCoroutine(SliderWaiting());
            }
        }
    }
    #endregion

    #region Coroutine methods
    // This coroutine works synchronously both coroutines AddingTransparencyNotify.
    private IEnumerator ShowNotificationWaiting()
    {
        // Counts frame time into the shared spawnNotifyCooldown, then checks the flag again, since
        // it may have been set during the wait.
        while (spawnNotifyCooldown < timeDisplayNotify)
        {
            spawnNotifyCooldown += Time.deltaTime;
            yield return null;
        }

        if (dontUseCoroutine == false)
        {
            notifyCoroutine = coroutineHelper.StartCoroutine(AddingTransparencyNotify());
        }
    }

    // This coroutine is checking each notification on transparency.
    private IEnumerator AddingTransparencyNotify()
    {
        // Takes a snapshot of the notifications not yet fully transparent; objects spawned after
        // this point are not faded by this run.
        List<GameObject> opaqueNotify = notificationsGO.FindAll(x => x.GetComponent<CanvasGroup>().alpha != 0f);
        // Example: a frame of 0.016 s with the default 3 s gives a drop of about 0.0053 alpha per
        // frame.
        float addingTranspSpeed = (1f / timeTransparencyNotify);

        while (opaqueNotify.Count > 0)
        {
            // Hit pop-ups destroyed at the end of play meanwhile are dropped.
            opaqueNotify.RemoveAll(x => x == null);
            float timeDelta = Time.deltaTime * addingTranspSpeed;

            // The index advances only when nothing was removed, so no entry is skipped after
            // RemoveAt.
            for (int i = 0; i < opaqueNotify.Count;)
            {
                opaqueNotify[i].GetComponent<CanvasGroup>().alpha = Mathf.Clamp(opaqueNotify[i].GetComponent<CanvasGroup>().alpha - timeDelta, 0f, 1f);
                // Clamping makes alpha land exactly on 0, so this equality test removes each
                // finished entry and the loop ends once the list is empty.
                if (opaqueNotify[i].GetComponent<CanvasGroup>().alpha == 0f)
                {
                    opaqueNotify.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Works the same way as ShowNotificationWaiting, but is timed from the last scrollbar release.
    /// </summary>
    private IEnumerator SliderWaiting()
    {
        while (notUsedSliderWaitCooldown < notUseSliderTime)
        {
            notUsedSliderWaitCooldown += Time.deltaTime;
            yield return null;
        }

        if (dontUseCoroutine == false)
        {
            notifyCoroutine = coroutineHelper.StartCoroutine(AddingTransparencyNotify());
        }
    }
    #endregion
}
