using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The UI root of the Menu scene: every window and panel, kept across scenes by UIInitializer.</summary>
        static void BuildUi()
        {
            GameObject root = Kit.Obj("UI");
            root.AddComponent<RectTransform>();
            root.AddComponent<Canvas>();
            Transform ui = root.transform;
            CoroutineHelper coroutines = Kit.Add<CoroutineHelper>(ui);
            root.AddComponent<DynamicLocalization>();
            root.AddComponent<InterfaceMirroringController>();

            Kit.Add<StartsPanel>(ui);
            Kit.Add<CoinsPanel>(ui);
            Kit.Add<AchievmentsCountPanel>(ui);
            Kit.Add<LevelBackground>(ui);
            Kit.Add<MainStatsPanels>(ui);
            Kit.Add<PlayerNicknamesPanel>(ui);
            Kit.Add<AchievmentNotification>(ui);
            NotificationsPanelController notifications = Kit.Add<NotificationsPanelController>(ui);
            Kit.Set(notifications, "coroutineHelper", coroutines);
            NotificationPrefabs(notifications);
            NotificationPrefabs(Kit.Add<NotifiactionPanelsController>(ui));

            MenuWindow menu = Kit.Add<MenuWindow>(ui, active: false);
            Transform m = menu.transform;
            Kit.Add<AuthorsButton>(m);
            Kit.Add<ExitButton>(m);
            Kit.Add<SettingsButton>(m);
            Kit.Add<UrlButton>(m);
            Kit.Add<LeaderboardButton>(m);
            Kit.Add<AchievementsButton>(m);
            Kit.Add<CloudSyncButton>(m);
            Kit.Add<SaveToCloudButton>(m);
            Kit.Add<ShowAdButton>(m);
            JoinLobbyButton joinLobby = Kit.Add<JoinLobbyButton>(m);
            GetPremiumButton getPremium = Kit.Add<GetPremiumButton>(m);
            Kit.Add<PremiumPanel>(m);
            Kit.Add<NicknamePanel>(m);
            Kit.Add<RegionDropdown>(m);
            Kit.Add<GameVersionPanel>(m);
            Kit.Add<RewardedAdPanel>(m);

            CampaignWindow campaign = Kit.Add<CampaignWindow>(ui, active: false);
            Transform c = campaign.transform;
            SelectedLevelPanel selected = Kit.Add<SelectedLevelPanel>(c);
            Kit.Set(campaign, "selectedLevelPanel", selected);
            Kit.Set(campaign, "backToMenuButton", Kit.Add<BackToMenuButton>(c));
            LevelsPanel levels = Kit.Add<LevelsPanel>(c);
            Kit.Set(levels, "buttonPrefab", Prefabs.LevelButton);
            Kit.Set(levels, "levelInfoContainer", Object.FindObjectOfType<SceneNamesContainer>());

            SettingsWindow settings = Kit.Add<SettingsWindow>(ui, active: false);
            Transform s = settings.transform;
            Kit.Add<SoundsSlider>(s);
            Kit.Add<MusicSlider>(s);
            Kit.Add<ParticlesSlider>(s).gameObject.AddComponent<Slider>();
            Kit.Add<AimSensitivitySlider>(s);
            Kit.Add<SensPowSlider>(s);
            Kit.Add<TimeScaleSlider>(s).gameObject.AddComponent<Slider>();
            Kit.Add<FieldOfViewPanel>(s);
            Kit.Add<InvertHorRotPanel>(s);
            Kit.Add<InvertVertRotPanel>(s);
            Kit.Add<VSyncToggle>(s).gameObject.AddComponent<Toggle>();
            Kit.Add<BlurPanel>(s);
            Kit.Add<FrameRateUnlock>(s);
            Kit.Add<DisplayFPSPanel>(s);
            Kit.Add<TrailVisibiliyPanel>(s);
            Kit.Add<TimerVisiblePanel>(s);
            Kit.Add<MirroringUIPanel>(s);
            Kit.Add<ControlSchemeButton>(s);
            Kit.Add<ClearSaveButton>(s);
            Kit.Add<SettingsBackButton>(s);

            PauseMenuWindow pause = Kit.Add<PauseMenuWindow>(ui, active: false);
            Transform p = pause.transform;
            Kit.Set(pause, "selectedLevelPanel", Kit.Add<SelectedLevelPanel>(p));
            Kit.Add<MainMenuButton>(p);
            Kit.Add<RestartButton>(p);
            Kit.Add<SettingsButton>(p);

            GameWindow game = Kit.Add<GameWindow>(ui, active: false);
            Transform g = game.transform;
            PlayersPanel players = Kit.Add<PlayersPanel>(g);
            Kit.Set(players, "playerRowPrefab", Prefabs.PlayerRow);
            ShootButton shoot = Kit.Add<ShootButton>(g);
            Kit.Set(shoot, "playersPanel", players);
            Kit.Set(game, "shootButton", shoot);
            Kit.Set(game, "playersPanel", players);
            Kit.Set(Kit.Add<PowerIncButton>(g), "shootButton", shoot);
            Kit.Add<ZoomButton>(g);
            Kit.Add<FreezeButton>(g);
            Kit.Add<ResetToPosButton>(g);
            Kit.Add<HitCounterPanel>(g);
            Kit.Add<LevelTimerPanel>(g);
            Kit.Set(Kit.Add<OpenPlayersPanelButton>(g), "playersPanel", players);
            Kit.Add<ObservePanel>(g);
            Kit.Add<MatchEndPanel>(g).gameObject.AddComponent<NextMatchButton>();
            Kit.Add<MainMenuButton>(g);
            TouchPanel touch = Kit.Add<TouchPanel>(g);
            Kit.Set(touch, "playersPanel", players);
            Kit.Set(touch, "shootButton", shoot);
            Kit.Add<RotatePanelSelector>(g);
            Kit.Add<PingWifiPanel>(g);
            TeleportsOpenButton teleports = Kit.Add<TeleportsOpenButton>(g);
            Kit.Set(Kit.Add<TeleportButton>(g), "tpOpenButton", teleports);
            Chat(Kit.Add<NewChat>(g), coroutines, true);

            RoomsListWindow rooms = Kit.Add<RoomsListWindow>(ui, active: false);
            Kit.Set(rooms, "roomRowPrefab", Prefabs.RoomRow);
            Kit.Add<BackToMenuButton>(rooms.transform);
            Kit.Add<LobbyUsersPanel>(rooms.transform);
            Kit.Set(joinLobby, "nextWindow", rooms);

            RoomWindow room = Kit.Add<RoomWindow>(ui, active: false);
            Kit.Set(room, "playerRowPrefab", Prefabs.PlayerRow);
            Kit.Set(room, "levelInfoContainer", Object.FindObjectOfType<SceneNamesContainer>());
            Chat(Kit.Add<NewChat>(room.transform), coroutines, false);

            Kit.Add<RoomPassWindow>(ui, active: false);
            Kit.Add<KickedFromRoomWindow>(ui, active: false);
            Kit.Add<ConnectionLostWindow>(ui, active: false);
            Kit.Add<WaitingWindow>(ui, active: false);
            Kit.Add<UpdateWindow>(ui, active: false);
            Kit.Add<ServersOverloadWindow>(ui, active: false);
            Kit.Add<AuthorsWindow>(ui, active: false);
            Kit.Add<ControlSchemeWindow>(ui, active: false);
            Kit.Set(Kit.Add<DropdownWindow>(ui, active: false), "optionRowPrefab", Prefabs.DropdownOption);
            Kit.Add<WorkshopWindow>(ui, active: false);
            Kit.Add<PremiumWindow>(ui, active: false);
            Kit.Set(Kit.Add<NeedPremiumWindow>(ui, active: false), "premiumButton", getPremium);
            Kit.Add<BannerWindow>(ui, active: false);

            root.AddComponent<UIInitializer>();
        }

        static void NotificationPrefabs(Component controller)
        {
            foreach (string field in new[] { "achievementNotificationPrefab", "betNotificationPrefab", "timeNotificationPrefab", "placeWithBetNotificationPrefab", "placeNotificationPrefab" })
            {
                if (controller.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
                {
                    Kit.Set(controller, field, Prefabs.DoubleNotification);
                }
            }
            Kit.Set(controller, "hitsNotificationPrefab", Prefabs.SimpleNotification);
            Kit.Set(controller, "startsNotificationPrefab", Prefabs.StarsNotification);
        }

        static void Chat(NewChat chat, CoroutineHelper coroutines, bool inGame)
        {
            Kit.Set(chat, "coroutineHelper", coroutines);
            Kit.Set(chat, "needHideMessage", inGame);
            Kit.Set(chat, "messagePrefab", Prefabs.ChatMessage);
            Kit.Set(chat, "stickerButtonPrefab", Prefabs.StickerButton);
        }
    }
}
