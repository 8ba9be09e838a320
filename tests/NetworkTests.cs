/*
 * Tests the network core by running the game in a Sandbox, driving it through Game.Call and
 * Game.Set, and advancing EngineLoop frames, while PhotonCloud plays the server and the other
 * clients (rooms, dropped connections, ping, a full cloud). GoOnline is the shared way in: it
 * presses the menu's online button and waits until the lobby has settled. Assertions read
 * PhotonNetwork state, the open Window and UI texts, and most tests end by requiring
 * EngineLoop.Errors to be empty. Tests given a data path run twice on it, so the second run checks
 * what a restart reads back from the saved settings.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using Telranex.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Network core": going online, nickname, region, ping, clock, waiting and connection windows.</summary>
    public class NetworkTests
    {
        /// <summary>
        /// Same name and SQL lobby type as the lobby the join button enters, so rooms created here
        /// are counted in the player's lobby panel.
        /// </summary>
        static readonly TypedLobby friends = new TypedLobby("Friends", LobbyType.SqlLobby);

        /// <summary>The menu's online button, until the rooms list is open and nothing runs.</summary>
        static void GoOnline()
        {
            Game.Call("JoinLobbyButton.JoinLobby");
            // Both conditions must hold: the list can already be open while a network operation
            // still runs, and later steps would then race that operation.
            Steps.FramesUntil(() => RoomsListWindow.Instance.IsOpened && NetworkManager.Instance.Operation == NetworkOperation.ID.None);
        }

        /// <summary>
        /// The true argument includes inactive children, so hidden objects such as wrongNickFrame
        /// are found; First throws when no child has that name.
        /// </summary>
        static T Child<T>(string owner, string name) where T : Component =>
            Game.Find(owner).GetComponentsInChildren<T>(true).First(c => c.name == name);

        [Fact]
        public void Join_lobby_button_goes_online_into_the_friends_lobby_and_counts_the_players_in_rooms() => Sandbox.Run(() =>
        {
            Game.Start();

            GoOnline();
            // Bob creates a room for four and Ann joins it, so two players are inside rooms of the
            // friends lobby; two frames let the count reach the panel.
            PhotonCloud.CreateRoom("Bob's room", new RoomOptions { MaxPlayers = 4 }, friends, "Bob");
            PhotonCloud.JoinRoom("Bob's room", "Ann");
            EngineLoop.Frames(2);

            Assert.True(PhotonNetwork.insideLobby && PhotonNetwork.lobby.Name == "Friends");
            // The panel counts the players in rooms, here Bob and Ann.
            Assert.Equal("2", Child<Text>("LobbyUsersPanel", "usersText").text);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Join_lobby_button_opens_no_rooms_list_when_the_join_fails() => Sandbox.Run(() =>
        {
            Game.Start();
            GoOnline();
            // The player goes back to the menu so the button can be pressed again; the connection
            // is dropped only after that.
            Game.Call("BackToMenuButton.Back");
            EngineLoop.Frames(2);

            // The connection drops as the player presses the button: the lobby join never ends well.
            PhotonCloud.DropConnection();
            Game.Call("JoinLobbyButton.JoinLobby");
            EngineLoop.Frames(3);

            // The failed join leaves the connection lost window open instead of the rooms list,
            // and the button stays interactable for another try.
            Assert.Equal(ConnectionLostWindow.Instance, Window.CurWindow);
            Assert.True(Game.Find("JoinLobbyButton").GetComponent<Button>().interactable);
        });

        [Fact]
        public void Nickname_is_padded_becomes_the_player_name_and_is_saved_and_an_empty_one_shows_the_error_frame()
        {
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                // Taken before any input, so its active state can be read after each change.
                GameObject wrongNick = Child<Transform>("NicknamePanel", "wrongNickFrame").gameObject;

                // Setting the field applies the nickname at once, with no end-of-input call: "Al"
                // becomes the player name padded to "Al??".
                Game.Set("NicknamePanel.inputField", "Al");
                Assert.Equal("Al??", PhotonNetwork.playerName);
                Assert.False(wrongNick.activeSelf);

                // An empty nickname only shows the error frame; the last valid name stays the
                // player name.
                Game.Set("NicknamePanel.inputField", "");
                Assert.True(wrongNick.activeSelf);
                Assert.Equal("Al??", PhotonNetwork.playerName);
                Assert.Empty(EngineLoop.Errors);
            }, data);
            // Restart on the same data: the padded name comes back from SettingsManager and is
            // applied to PhotonNetwork again.
            Sandbox.Run(() =>
            {
                Game.Start();
                Assert.Equal("Al??", ManagerBase<SettingsManager>.Instance.nickName);
                Assert.Equal("Al??", PhotonNetwork.playerName);
            }, data);
        }

        [Fact]
        public void Choosing_a_region_saves_it_reconnects_there_and_rejoins_the_friends_lobby()
        {
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                GoOnline();
                // This room is in the current region, eu; after the switch it is not counted,
                // which the "0" below shows.
                PhotonCloud.CreateRoom("eu room", null, friends, "Bob");

                Game.Call("RegionDropdown.ChooseRegion");
                // Game.Show lines holding "/Label: " are the dropdown's option labels; splitting
                // at ": " keeps the label text.
                string[] labels = Game.Show().Where(l => l.Contains("/Label: ")).Select(l => l.Split(": ")[1]).ToArray();
                Assert.Equal(13, labels.Length);
                Assert.Contains("Best region (eu)", labels);

                // The option is chosen by its index in the label list, passed as a string.
                Game.Call("DropdownWindow.SelectOption", "" + System.Array.IndexOf(labels, "USA East"));
                // Changing region reconnects; waiting for the lobby with no operation running
                // covers the whole disconnect, connect and join cycle.
                Steps.FramesUntil(() => PhotonNetwork.insideLobby && NetworkManager.Instance.Operation == NetworkOperation.ID.None);

                Assert.Equal(CloudRegionCode.us, PhotonCloud.Region);
                Assert.Equal("Friends", PhotonNetwork.lobby.Name);
                Assert.Equal(RoomsListWindow.Instance, Window.CurWindow);
                Assert.Equal("0", Child<Text>("LobbyUsersPanel", "usersText").text);
                Assert.Empty(EngineLoop.Errors);
            }, data);
            // Restart on the same data: the chosen region is read back from the saved settings.
            Sandbox.Run(() =>
            {
                Game.Start();
                Assert.Equal(CloudRegionCode.us, ManagerBase<SettingsManager>.Instance.CurCloudRegion);
            }, data);
        }

        [Fact]
        public void Ping_icon_follows_the_ping_and_the_timer_gives_the_room_time_in_an_online_game() => Sandbox.Run(() =>
        {
            Game.Start();
            // Online play of a campaign level, as SelectedLevelPanel starts it in the online campaign.
            ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom("Level1", false, null, ok => ManagerBase<MatchManager>.Instance.StartMatch("Level1"));
            Steps.FramesUntil(() => ControlSchemeWindow.Instance.IsOpened);
            // Closes the control scheme window that opens as the match begins, so PingWifiPanel is
            // on screen.
            Game.Call("ControlSchemeWindow.OpenPrevWindow");
            // Without the true argument only active children are searched, so exactly one wifi
            // icon must be visible or Single throws.
            string Icon() => Game.Find("PingWifiPanel").GetComponentsInChildren<Transform>().Single(t => t.name.StartsWith("wifi")).name;

            // The icon follows the ping over time, so each change is given 200 frames: the
            // starting ping gives high, 100 ms gives medium, 200 ms gives low.
            EngineLoop.Frames(40);
            Assert.Equal("wifiHighIcon", Icon());
            PhotonCloud.Ping = 100;
            EngineLoop.Frames(200);
            Assert.Equal("wifiMedIcon", Icon());
            PhotonCloud.Ping = 200;
            EngineLoop.Frames(200);
            Assert.Equal("wifiLowIcon", Icon());
            Assert.Contains(Game.Show(), line => line.EndsWith("PingWifiPanel/ping: Ping: 200 ms"));

            Assert.True(PhotonNetwork.inRoom && PhotonNetwork.time > 0);
            // Inside a room the timer returns PhotonNetwork.time exactly.
            Assert.Equal(PhotonNetwork.time, NetworkTimer.Instance.GetTime());
        });

        [Fact]
        public void Network_timer_counts_on_from_the_last_sync_outside_a_room() => Sandbox.Run(() =>
        {
            Game.Start();
            GoOnline();
            // Creating a room and going back puts the player in the lobby, outside any room, after
            // the timer has been inside one.
            Game.Call("RoomsListWindow.CreateRoom");
            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened);
            Game.Call("RoomWindow.BackToRoomsList");
            Steps.FramesUntil(() => PhotonNetwork.insideLobby);

            EngineLoop.Frames(60);

            // After 60 frames outside a room, the timer's own count from its last sync still
            // matches PhotonNetwork.time to two decimal places.
            Assert.Equal(PhotonNetwork.time, NetworkTimer.Instance.GetTime(), 2);
        });

        [Fact]
        public void Waiting_window_covers_an_operation_a_save_and_a_scene_load_then_gives_back_the_window() => Sandbox.Run(() =>
        {
            Game.Start();
            var opened = new List<string>();
            // Records the type of the current window each time any window opens, in order.
            Window.WindowOpenedEvent += _ => opened.Add(Window.CurWindow.GetType().Name);

            GoOnline();
            // Going online shows the waiting window during the operation, then the menu, then the
            // rooms list.
            Assert.Equal(new[] { "WaitingWindow", "MenuWindow", "RoomsListWindow" }, opened);

            Game.Call("BackToMenuButton.Back");
            EngineLoop.Frames(2);
            // The local user is authenticated so the cloud sync that follows has a signed-in user.
            Social.localUser.Authenticate(_ => { });
            opened.Clear();
            Game.Call("CloudSyncButton.CloudSync");
            // No frames run between the call and this check: the waiting window opens and gives
            // the menu back within the call.
            Assert.Equal(new[] { "WaitingWindow", "MenuWindow" }, opened);

            opened.Clear();
            Steps.PlayLevel();
            // The level loads under the waiting window, which then gives way to the game window.
            Assert.Equal("WaitingWindow", opened[opened.LastIndexOf("CampaignWindow") + 1]);
            Assert.Equal(GameWindow.Instance, Window.CurWindow);
        });

        [Fact]
        public void Connection_lost_window_opens_on_an_unexpected_disconnect_and_back_goes_where_the_player_was() => Sandbox.Run(() =>
        {
            Game.Start();
            GoOnline();

            PhotonCloud.DropConnection();
            EngineLoop.Frames(2);
            Assert.Equal(ConnectionLostWindow.Instance, Window.CurWindow);
            // After a real drop, back leads to the menu.
            Game.Call("ConnectionLostWindow.BackToMenu");
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);

            // Back opens the connection lost window over the current screen while still connected,
            // presses its back button and returns the window that follows, so each call shows
            // where the player is sent back from that place.
            Window Back()
            {
                ConnectionLostWindow.Instance.Open();
                Game.Call("ConnectionLostWindow.BackToMenu");
                return Window.CurWindow;
            }
            GoOnline();
            Assert.Equal(RoomsListWindow.Instance, Back());
            Game.Call("RoomsListWindow.CreateRoom");
            Steps.FramesUntil(() => PhotonNetwork.inRoom);
            Assert.Equal(RoomWindow.Instance, Back());
            // The online campaign's lobby, as the campaign window joins it.
            ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom(null, true, null, null);
            // Waits until the lobby named OnlineCampaign has been entered.
            Steps.FramesUntil(() => PhotonNetwork.insideLobby && PhotonNetwork.lobby.Name == "OnlineCampaign");
            Assert.Equal(CampaignWindow.Instance, Back());
            Game.Call("CampaignWindow.BackToMenu");
            Steps.FramesUntil(() => MenuWindow.Instance.IsOpened);
            // The campaign window comes back in the last campaign mode chosen: online; switching gives the offline room.
            Game.Call("CampaignWindow.Open");
            Steps.FramesUntil(() => PhotonNetwork.insideLobby);
            Game.Call("CampaignWindow.SwitchCampaignMode");
            // Switching mode leaves the online lobby; both flags are awaited because offline mode
            // alone does not yet put the player in the room.
            Steps.FramesUntil(() => PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
            Assert.Equal(CampaignWindow.Instance, Back());
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Servers_overload_window_opens_when_the_cloud_is_full() => Sandbox.Run(() =>
        {
            Game.Start();
            // Every connect attempt now fails because the cloud is full.
            PhotonCloud.MaxCcuReached = true;

            Game.Call("JoinLobbyButton.JoinLobby");
            EngineLoop.Frames(5);

            // The overload window opens, the client stays disconnected and the button can be
            // pressed again.
            Assert.Equal(ServersOverloadWindow.Instance, Window.CurWindow);
            Assert.False(PhotonNetwork.connected);
            Assert.True(Game.Find("JoinLobbyButton").GetComponent<Button>().interactable);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Idle_menu_disconnects_after_the_limit_but_the_rooms_list_stays_online() => Sandbox.Run(() =>
        {
            Game.Start();
            // The scene's limit is 5 minutes (18000 frames); a tenth of a minute keeps the test short.
            Kit.Set(Object.FindObjectOfType<NetworkConnectionHelper>(), "disconnectWhenOutPPUTimeMin", 0.1f);
            GoOnline();
            // At 60 frames a second the 0.1-minute limit is 360 frames; 400 frames in the rooms
            // list still leave the player connected.
            EngineLoop.Frames(400);
            Assert.True(PhotonNetwork.connected);

            Game.Call("BackToMenuButton.Back");
            // The idle count starts in the menu: 340 frames are under 360, and 30 more make 370,
            // past the limit, so the connection closes and the menu stays open.
            EngineLoop.Frames(340);
            Assert.True(PhotonNetwork.connected);
            EngineLoop.Frames(30);

            Assert.False(PhotonNetwork.connected);
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);
            Assert.Empty(EngineLoop.Errors);
        });
    }
}
