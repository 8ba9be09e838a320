/*
 * Builds the Menu scene's UI in code under one Canvas root. The root gets its helper components
 * first, then the panels that are always shown, then an inactive menu window with its buttons and
 * panels, and then the other windows, most of them inactive. The section builders return the
 * windows that later steps link together, so each link is made only after its target exists.
 * UIInitializer is added last, once the whole tree is in place.
 */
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
            // The one CoroutineHelper on the root goes to the notification, game and rooms
            // builders, so they all share it.
            CoroutineHelper coroutines = Kit.Add<CoroutineHelper>(ui);
            root.AddComponent<DynamicLocalization>();
            root.AddComponent<InterfaceMirroringController>();

            Kit.Add<LevelBackground>(ui);
            MainStatsPanels stats = Kit.Add<MainStatsPanels>(ui);
            Nicknames(Kit.Add<PlayerNicknamesPanel>(ui));
            Kit.Add<AchievmentNotification>(ui);
            Kit.Text(Kit.Add<SyncCount>(ui).transform, "text");
            BuildNotifications(ui, coroutines);
            // Created inactive; everything added to m up to BuildBundles is its child and shows
            // only with the menu.
            MenuWindow menu = Kit.Add<MenuWindow>(ui, active: false);
            Transform m = menu.transform;
            Kit.Add<AuthorsButton>(m);
            Kit.Add<ExitButton>(m);
            Kit.Add<SettingsButton>(m);
            // The inner Kit.Set's result becomes the target of the outer one, so both store URLs
            // land on the same UrlButton.
            Kit.Set(Kit.Set(Kit.Add<UrlButton>(m), "androidUrl", "https://example.com/golf/android"), "iosUrl", "https://example.com/golf/ios");
            Kit.Add<LeaderboardButton>(m);
            Kit.Add<AchievementsButton>(m);
            Kit.Add<CloudSyncButton>(m);
            Kit.Add<SaveToCloudButton>(m);
            Kit.Add<ShowAdButton>(m);
            JoinLobbyButton joinLobby = Kit.Add<JoinLobbyButton>(m);
            GetPremiumButton getPremium = Kit.Add<GetPremiumButton>(m);
            Kit.Add<PremiumPanel>(m);
            NicknamePanel nickname = Kit.Add<NicknamePanel>(m);
            // includeInactive true is needed because the menu is inactive; the listener ignores
            // the edited text and calls OnInputEnd each time editing ends.
            nickname.GetComponentInChildren<InputField>(true).onEndEdit.AddListener(_ => nickname.OnInputEnd());
            Kit.Add<RegionDropdown>(m);
            // The LocalizationParamsManager here re-localizes only the Localize components on its
            // own GameObject, so the Localize with the version term goes on that object.
            Kit.Add<GameVersionPanel>(m).GetComponentInChildren<LocalizationParamsManager>(true).gameObject.AddComponent<Localize>().Term = "GameVersionPanel/gameVersionNumber";
            Kit.Add<RewardedAdPanel>(m);
            BuildBundles(root, m);

            CampaignWindow campaign = BuildCampaign(ui);
            SettingsWindow settings = BuildSettings(ui);
            PauseMenuWindow pause = BuildPause(ui);
            BuildGame(ui, coroutines);
            (RoomsListWindow rooms, RoomWindow room) = BuildRooms(ui, coroutines);
            // Only possible here, after BuildRooms has made the rooms window.
            Kit.Set(joinLobby, "nextWindow", rooms);
            RoomPass(Kit.Add<RoomPassWindow>(ui, active: false));
            Kit.Add<KickedFromRoomWindow>(ui, active: false);
            Kit.Add<ConnectionLostWindow>(ui, active: false);
            Kit.Add<WaitingWindow>(ui, active: false);
            Kit.Add<UpdateWindow>(ui, active: false);
            Kit.Add<BackToMenuButton>(Kit.Add<ServersOverloadWindow>(ui, active: false).transform);
            Kit.Add<BackToMenuButton>(Kit.Add<AuthorsWindow>(ui, active: false).transform);
            Kit.Add<ControlSchemeWindow>(ui, active: false);
            Kit.Set(Kit.Add<DropdownWindow>(ui, active: false), "optionRowPrefab", Prefabs.DropdownOption);
            BuildShop(ui, getPremium);

            // StatsPanels picks windows by position: [0] menu, [1] campaign, [2] pause, [3] rooms,
            // [4] room; the settings window is not passed.
            StatsPanels(stats, menu, campaign, pause, rooms, room);
            root.AddComponent<UIInitializer>();
        }

        /// <summary>The top bar's stats panels: stars, coins and achievements, shown per window.</summary>
        static void StatsPanels(MainStatsPanels stats, params Window[] windows)
        {
            // Each call makes a new child of stats holding star, coin and achievement-count
            // panels, with one PanelSettings naming each window the panel is shown for.
            MainStatsPanels.MainStatsPanel Panel(string name, params Window[] shownFor)
            {
                GameObject go = Kit.Ui(name, stats.transform);
                Kit.Add<StartsPanel>(go.transform);
                Kit.Add<CoinsPanel>(go.transform);
                Kit.Add<AchievmentsCountPanel>(go.transform);
                var panel = new MainStatsPanels.MainStatsPanel { panelGO = go, panelSettings = new System.Collections.Generic.List<MainStatsPanels.PanelSettings>() };
                foreach (Window window in shownFor)
                {
                    panel.panelSettings.Add(new MainStatsPanels.PanelSettings { window = window });
                }
                return panel;
            }

            // With the call in BuildUi, MenuStats is listed for the menu, rooms and room windows,
            // OfflineCampaignStats for campaign and pause, and OnlineCampaignStats for campaign
            // only.
            var all = new System.Collections.Generic.List<MainStatsPanels.MainStatsPanel> { Panel("MenuStats", windows[0], windows[3], windows[4]) };
            Kit.Set(stats, "mainStatsPanels", all);
            Kit.Set(stats, "offlineCampaignPanel", Panel("OfflineCampaignStats", windows[1], windows[2]));
            Kit.Set(stats, "onlineCampaignPanel", Panel("OnlineCampaignStats", windows[1]));
        }

        /// <summary>
        /// Fills a NewChat's fields by name: the shared coroutine helper, the inGame flag as
        /// needHideMessage, and the message and sticker prefabs.
        /// </summary>
        static void Chat(NewChat chat, CoroutineHelper coroutines, bool inGame)
        {
            Kit.Set(chat, "coroutineHelper", coroutines);
            Kit.Set(chat, "needHideMessage", inGame);
            Kit.Set(chat, "messagePrefab", Prefabs.ChatMessage);
            Kit.Set(chat, "stickerButtonPrefab", Prefabs.StickerButton);
        }
    }
}
