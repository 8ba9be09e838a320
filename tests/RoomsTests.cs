/*
 * Friends gathers the steps the room tests share: reaching the friends rooms list, creating rooms
 * as the player or as other clients through PhotonCloud, and reading rows, texts and chat back
 * from the scene. RoomsTests covers the rooms list (filters, versions, passwords, VIP, rejoining),
 * and RoomScreenTests covers the room screen and the chat. Rooms made by other clients reach the
 * player's list only with a lobby update, so tests wait with FramesUntil and a frame limit.
 * PhotonCloud.Member values act as those clients and record what they received, which Got and
 * SentTerms read.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mode = MatchSetupManager.GameMode;

namespace Tests
{
    /// <summary>The friends lobby's steps, with the other clients played through the Photon stand-in's PhotonCloud.</summary>
    public static class Friends
    {
        /// <summary>
        /// Keys of a Room's properties sent to the lobby; everything else, such as
        /// LEVEL_DROPDOWN_OPTION, is seen only inside the room.
        /// </summary>
        static readonly string[] listed = { "GAME_MODE", "ROOM_NAME", "ROOM_ID", "GAME_STARTED", "ROOM_PASS", "GUEST_FILTER", "C0", "C1", "VIP_ROOM" };

        /// <summary>
        /// A room's C1 holds this version; the tests make older and newer rooms from it.
        /// </summary>
        public static int Version => GameConfigManager.Instance.GameConnectVersion;

        /// <summary>What a client publishes in a room (coins, levels, premium, role, stars).</summary>
        public static Hashtable Client(int coins = 500, int level = 3) => new Hashtable
        {
            { "COINS", coins }, { "MAX_ALLOWED_LEVEL", level }, { "MAX_ALLOWED_LEVEL_ARENA", level },
            { "PURCHASED_PREMIUM", PremiumType.None }, { "IS_PLAYER", true }, { "STARS", 4 }
        };

        /// <summary>The player's progress: those levels passed.</summary>
        public static void Passed(params int[] levels)
        {
            // Each level gets a pass state whose first star entry is set to 1, which the tests
            // treat as passed.
            foreach (int level in levels)
            {
                var passed = new GameProgressManager.LevelPassState("Level" + level, level);
                passed.levelPassedByStars[0] = 1;
                ManagerBase<GameProgressManager>.Instance.levelsPassState.Add(passed);
            }
        }

        /// <summary>From the menu, with a nickname typed, to the friends rooms list in the lobby.</summary>
        public static void OpenList(string nick = "Alice", bool start = true)
        {
            // With start false a test can change progress or add rooms after Game.Start and before
            // the list opens.
            if (start)
            {
                Game.Start();
            }
            Game.Set("NicknamePanel.inputField", nick);
            // OnInputEnd is called explicitly after the field is set, before the friends button is
            // pressed.
            Game.Call("NicknamePanel.OnInputEnd");
            Game.Call("MenuWindow.PressPlayingWithFriends");
            Steps.FramesUntil(() => PhotonNetwork.insideLobby && RoomsListWindow.Instance.IsOpened);
        }

        /// <summary>Bob's friends room, as his RoomsListWindow.CreateRoom makes it, with other properties and options ("max",
        /// "ttl"); the name is also its Photon name.</summary>
        public static PhotonCloud.Member Room(string name, params (string key, object value)[] extra)
        {
            // ROOM_ID is 1000 plus the name's length, so a test can recompute it: "Locked" gives
            // 1006, which the locked-room test hashes its password with.
            var props = new Hashtable
            {
                { "GAME_MODE", Mode.FriendsCampaign }, { "ROOM_NAME", name }, { "ROOM_ID", 1000 + name.Length }, { "LEVEL_DROPDOWN_OPTION", "Level1" },
                { "NUMBER_OF_MATCHES", 5 }, { "CUR_MATCH_NUMBER", 0 }, { "GUEST_FILTER", 1 }, { "C1", Version }, { "NEED_LEVEL_SYNC", true }
            };
            // Extra entries override the defaults, including "max" and "ttl", which are options
            // rather than room properties.
            foreach ((string key, object value) in extra)
            {
                props[key] = value;
            }
            // max defaults to 8 and is unboxed as int before the byte cast; ttl defaults to 0.
            // CustomRoomProperties refers to the same table, so the removals below also keep max
            // and ttl out of the room.
            var options = new RoomOptions { MaxPlayers = (byte)(int)(props["max"] ?? 8), PlayerTtl = (int)(props["ttl"] ?? 0), CustomRoomProperties = props, CustomRoomPropertiesForLobby = listed };
            props.Remove("max");
            props.Remove("ttl");
            PhotonCloud.Member bob = PhotonCloud.CreateRoom(name, options, new TypedLobby("Friends", LobbyType.SqlLobby), "Bob");
            // Bob's client properties (coins, levels, premium) let the player's checks treat him
            // as a normal player.
            bob.SetCustomProperties(Client());
            return bob;
        }

        /// <summary>The player creates a room from the list, until its screen is open.</summary>
        public static void CreateRoom(string name = "Golf", string pass = "")
        {
            Game.Set("RoomsListWindow.roomNameInputField", name);
            Game.Set("RoomsListWindow.roomPassInputField", pass);
            Game.Call("RoomsListWindow.CreateRoom");
            // The room window and the Photon room are both awaited; two more frames let the rows
            // fill in.
            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened && PhotonNetwork.inRoom);
            EngineLoop.Frames(2);
        }

        /// <summary>The player creates a room and Bob joins it, until both rows are shown.</summary>
        public static PhotonCloud.Member RoomWithBob(bool start = true)
        {
            OpenList(start: start);
            CreateRoom();
            // Bob joins by the room's Photon name, which can differ from the shown name "Golf (ID
            // nnnn)".
            PhotonCloud.Member bob = PhotonCloud.JoinRoom(PhotonNetwork.room.Name, "Bob", Client());
            // One PlayerRow for each of the two clients.
            Steps.FramesUntil(() => Rows<PlayerRow>().Count == 2);
            return bob;
        }

        /// <summary>The text shown at the end of that path (see Game.Show).</summary>
        public static string Shown(string path) => Game.Show().First(l => l.Contains(path + ": ")).Split(path + ": ")[1];

        public static List<T> Rows<T>() where T : Component => Object.FindObjectsOfType<T>().ToList();

        /// <summary>The text a row or panel shows in its child of that name.</summary>
        public static string TextOf(Component c, string child) => c.GetComponentsInChildren<Text>().First(t => t.name == child).text;

        public static List<string> RoomNames() => Rows<RoomRow>().Select(r => TextOf(r, "roomNameText")).OrderBy(n => n).ToList();

        public static RoomRow Row(string name) => Rows<RoomRow>().First(r => TextOf(r, "roomNameText") == name);

        /// <summary>The host's name of the room chat or the in-game chat, for Game.Set and Game.Call.</summary>
        public static string ChatSpec(bool inGame) =>
            "NewChat:" + (Object.FindObjectsOfType<NewChat>().ToList().FindIndex(c => c.IsInGameChat == inGame) + 1);

        /// <summary>The messages the chat shows (its room or in-game panel).</summary>
        public static List<string> Chat(bool inGame) => Object.FindObjectsOfType<NewChat>().First(c => c.IsInGameChat == inGame)
            .GetComponentsInChildren<NewChatMessageBlock>().Select(b => b.sticker.gameObject.activeSelf ? "sticker " + b.sticker.sprite.name : b.message.text).ToList();

        /// <summary>A message without its rich-text tags.</summary>
        public static string Plain(string text) => System.Text.RegularExpressions.Regex.Replace(text, "<.*?>", "");

        /// <summary>What the other client got from the player: the RPCs of that method, with their arguments.</summary>
        public static List<object[]> Got(PhotonCloud.Member other, string method) =>
            other.Received.Where(m => m.Kind == "Rpc" && m.Name == method).Select(m => m.Data).ToList();

        /// <summary>The chat notices' terms the other client got.</summary>
        public static List<string> SentTerms(PhotonCloud.Member other) =>
            Got(other, "ReceiveChatSystemMessage").Select(d => ((Dictionary<string, string>)d[0])["t"]).ToList();
    }

    /// <summary>Issue "Multiplayer rooms, chat and matches with friends": the rooms list, creating and entering rooms.</summary>
    public class RoomsTests
    {
        [Fact]
        public void Rooms_list_shows_the_rooms_of_other_clients_through_its_filters() => Sandbox.Run(() =>
        {
            // Seven rooms are made; Old (an older C1) and Pros (GUEST_FILTER 5) never show, which
            // leaves five.
            Friends.OpenList();
            Friends.Room("Open");
            Friends.Room("Full", ("max", 1));
            Friends.Room("Locked", ("ROOM_PASS", "pw"));
            Friends.Room("Vip", ("VIP_ROOM", true));
            Friends.Room("Arena", ("GAME_MODE", Mode.FriendsArena));
            Friends.Room("Old", ("C1", Friends.Version - 1));
            Friends.Room("Pros", ("GUEST_FILTER", 5));
            Steps.FramesUntil(() => Friends.RoomNames().Count == 5, 300);

            Assert.Equal(new[] { "Arena", "Full", "Locked", "Open", "Vip" }, Friends.RoomNames());
            // Full allows one player and Bob is in it.
            Assert.Equal("1/1", Friends.TextOf(Friends.Row("Full"), "playersCountText"));
            Assert.True(Friends.Row("Locked").transform.Find("keyImg").gameObject.activeSelf);
            // The three toggles take away Full, Locked and Vip.
            Game.Call("RoomsListWindow.PressHideFilledRoomsToggle");
            Game.Call("RoomsListWindow.PressHidePassedRoomsToggle");
            Game.Call("RoomsListWindow.SwitchVIPRoomFilter");
            Assert.Equal(new[] { "Arena", "Open" }, Friends.RoomNames());
            Game.Call("RoomsListWindow.ChangeGameModeFilter");
            // Option 2 of the mode filter keeps only the arena room; 130 frames let the list
            // refresh.
            Game.Call("DropdownWindow.SelectOption", "2");
            EngineLoop.Frames(130);
            Assert.Equal(new[] { "Arena" }, Friends.RoomNames());
            Game.Call("RoomsListWindow.ChangeGameModeFilter");
            // Option 0 puts the mode filter back; the search "ope" matches "Open" despite the
            // capital letter.
            Game.Call("DropdownWindow.SelectOption", "0");
            Game.Set("RoomsListWindow.roomSearchInputField", "ope");
            Game.Call("RoomsListWindow.SwitchSearching", "true");
            Assert.Equal(new[] { "Open" }, Friends.RoomNames());
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_room_of_a_newer_version_offers_the_update() => Sandbox.Run(() =>
        {
            Game.Start();
            // The room is added before the list opens, so the first lobby update already brings a
            // newer C1.
            Friends.Room("New", ("C1", Friends.Version + 1));
            Friends.OpenList(start: false);
            Steps.FramesUntil(() => UpdateWindow.Instance.IsOpened, 300);

            // Going back from the update window returns to the list, which still does not show the
            // newer room.
            Game.Call("UpdateWindow.OpenPrevWindow");
            EngineLoop.Frames(130);
            Assert.True(RoomsListWindow.Instance.IsOpened);
            Assert.Empty(Friends.RoomNames());
        });

        [Fact]
        public void A_new_room_is_listed_as_the_lobby_update_arrives() => Sandbox.Run(() =>
        {
            Friends.OpenList();
            Friends.Room("First");
            Steps.FramesUntil(() => Friends.RoomNames().Count == 1, 300);
            Friends.Room("Second");

            // The first room may take up to 300 frames, but once the list is running the second
            // must show within 10 frames.
            Steps.FramesUntil(() => Friends.RoomNames().Count == 2, 10);
        });

        [Fact]
        public void Started_rooms_are_hidden_only_above_the_level_the_player_may_play_in_their_mode() => Sandbox.Run(() =>
        {
            Game.Start();
            // Levels 1 and 2 passed: campaign rooms up to level 3, arena rooms up to level 2.
            Friends.Passed(1, 2);
            // Campaign4 and Arena3 are above the limits and must be hidden; Campaign3 and Arena2
            // stay even though they have started.
            Friends.Room("Campaign3", ("GAME_STARTED", true), ("C0", "Level3"));
            Friends.Room("Campaign4", ("GAME_STARTED", true), ("C0", "Level4"));
            Friends.Room("Arena2", ("GAME_STARTED", true), ("C0", "Level2"), ("GAME_MODE", Mode.FriendsArena));
            Friends.Room("Arena3", ("GAME_STARTED", true), ("C0", "Level3"), ("GAME_MODE", Mode.FriendsArena));
            Game.Call("MenuWindow.PressPlayingWithFriends");
            EngineLoop.Frames(300);

            Assert.Equal(new[] { "Arena2", "Campaign3" }, Friends.RoomNames());
        });

        [Fact]
        public void Creating_a_room_opens_it_with_its_name_password_and_max_players() => Sandbox.Run(() =>
        {
            Friends.OpenList();

            Friends.CreateRoom("Golf", "pw");

            PhotonCloud.CloudRoom room = PhotonCloud.FindRoom(PhotonNetwork.room.Name);
            string name = (string)room.CustomProperties["ROOM_NAME"];
            // The shown name gets " (ID nnnn)" with a four-digit ID.
            Assert.Matches(@"^Golf \(ID \d{4}\)$", name);
            // The lobby lists only the password's hash; the text stays inside the room.
            Assert.Equal(NetworkManager.Instance.HashRoomPass((int)room.CustomProperties["ROOM_ID"], "pw"), room.CustomProperties["ROOM_PASS"]);
            // No value listed in the lobby equals the password text.
            Assert.DoesNotContain("pw", room.PropertiesListedInLobby.Select(key => room.CustomProperties[key]));
            Assert.Equal("pw", room.CustomProperties["ROOM_PASS_TEXT"]);
            // A room created without a max-players entry allows 8.
            Assert.Equal((byte)8, room.MaxPlayers);
            Assert.Equal("Friends", room.Lobby.Name);
            Assert.Equal(true, room.CustomProperties["NEED_LEVEL_SYNC"]);
            Assert.Equal(name, Friends.Shown("RoomWindow/roomNameInputField/Text"));
            Assert.Equal("Alice", Friends.Shown("RoomWindow/roomOwnerText"));
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_locked_room_asks_for_its_password_and_a_retry_after_a_failed_join_works() => Sandbox.Run(() =>
        {
            Friends.OpenList();
            // The hash uses the ID 1006 that Room gives "Locked"; max 2 leaves one seat after Bob.
            PhotonCloud.Member bob = Friends.Room("Locked", ("max", 2), ("ROOM_PASS", NetworkManager.Instance.HashRoomPass(1000 + "Locked".Length, "pw")));
            Steps.FramesUntil(() => Friends.RoomNames().Count == 1, 300);

            // The row's enter button opens the password prompt, and a wrong password keeps it
            // open.
            Game.Call("RoomRow.EnterRoom");
            Assert.True(RoomPassWindow.Instance.IsOpened);
            Game.Set("RoomPassWindow.passInputField", "nope");
            Game.Call("RoomPassWindow.TryEnterRoom");
            Assert.True(RoomPassWindow.Instance.IsOpened);
            // The last seat goes to someone else before the player gets in: the join fails and the prompt is back.
            PhotonCloud.JoinRoom("Locked", "Carol");
            Game.Set("RoomPassWindow.passInputField", "pw");
            Game.Call("RoomPassWindow.TryEnterRoom");
            // Waits until the failed join has ended and the prompt is open again.
            Steps.FramesUntil(() => RoomPassWindow.Instance.IsOpened && NetworkManager.Instance.Operation == 0);
            Assert.False(PhotonNetwork.inRoom);
            // Carol, the last member to join, leaves and frees the seat.
            bob.Room.Members.Last().Leave();
            EngineLoop.Frames(3);
            Game.Set("RoomPassWindow.passInputField", "pw");
            Game.Call("RoomPassWindow.TryEnterRoom");

            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened);
            Assert.Equal("Locked", PhotonNetwork.room.Name);
        });

        [Fact]
        public void A_vip_room_needs_premium() => Sandbox.Run(() =>
        {
            Friends.OpenList();
            Friends.Room("Vip", ("VIP_ROOM", true));
            Steps.FramesUntil(() => Friends.RoomNames().Count == 1, 300);

            Game.Call("RoomRow.EnterRoom");
            Assert.True(NeedPremiumWindow.Instance.IsOpened);
            Game.Call("NeedPremiumWindow.Back");
            ManagerBase<IAPManager>.Instance.PurchasedPremium = PremiumType.Standart;
            Steps.FramesUntil(() => RoomsListWindow.Instance.IsOpened && Friends.RoomNames().Count == 1, 300);
            Game.Call("RoomRow.EnterRoom");

            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened && PhotonNetwork.inRoom);
        });

        [Fact]
        public void Entering_a_room_that_keeps_the_player_rejoins_it() => Sandbox.Run(() =>
        {
            Friends.OpenList();
            // ttl 60000 is the PlayerTtl in milliseconds, which keeps an inactive player in the
            // room.
            PhotonCloud.Member bob = Friends.Room("Kept", ("ttl", 60000));
            Steps.FramesUntil(() => Friends.RoomNames().Count == 1, 300);
            Game.Call("RoomRow.EnterRoom");
            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened && PhotonNetwork.inRoom);
            int actor = PhotonNetwork.player.ID;
            // The room keeps a dropped player for a minute; the device goes offline, the player comes back through the list.
            NetworkManager.Instance.Disconnect(null);
            Steps.FramesUntil(() => !PhotonNetwork.connected);
            // The dropped player stays in the room as an inactive member.
            Assert.True(bob.Room.Members.Single(m => m.IsThisClient).IsInactive);

            Game.Call("RoomWindow.BackToRoomsList");
            Steps.FramesUntil(() => Friends.RoomNames().Count == 1, 300);
            Game.Call("RoomRow.EnterRoom");

            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened && PhotonNetwork.inRoom);
            // The same actor ID means the player came back as the kept member; Bob and the player
            // make two members.
            Assert.Equal(actor, PhotonNetwork.player.ID);
            Assert.Equal(2, bob.Room.Members.Count);
        });
    }
}

namespace Tests
{
    /// <summary>Issue "Multiplayer rooms, chat and matches with friends": the room screen and the chat.</summary>
    public class RoomScreenTests
    {
        /// <summary>
        /// Opens a dropdown with the opener call and picks the option by its index.
        /// </summary>
        static void Choose(string opener, int option)
        {
            Game.Call(opener);
            Game.Call("DropdownWindow.SelectOption", option.ToString());
        }

        /// <summary>
        /// Types text into a RoomWindow field and then calls the handler that applies it.
        /// </summary>
        static void Enter(string field, string text, string handler)
        {
            Game.Set("RoomWindow." + field, text);
            Game.Call("RoomWindow." + handler);
        }

        [Fact]
        public void The_master_changes_the_room_and_the_other_client_gets_every_change() => Sandbox.Run(() =>
        {
            Game.Start();
            // Levels 1 and 2 passed allow Level3; 1000 coins cover the bet of 200 made later.
            Friends.Passed(1, 2);
            Kit.Set(ManagerBase<MoneyManager>.Instance, "curCoins", 1000);
            PhotonCloud.Member bob = Friends.RoomWithBob(start: false);
            PhotonCloud.CloudRoom room = bob.Room;

            // Option 3 of the level dropdown is Level3.
            Choose("RoomWindow.ChangeLevel", 3);
            Enter("roomMaxPlayersInputField", "4", "ChangeMaxPlayers");
            // OnSelectRoomName runs before the new name is typed and applied.
            Game.Call("RoomWindow.OnSelectRoomName");
            Enter("roomNameInputField", "Putt", "ChangeRoomName");
            Enter("roomPassInputField", "pw", "ChangeRoomPass");
            Enter("numberOfMatchesInputField", "3", "ChangeMatchesCount");
            Choose("RoomWindow.ChangeGuestFilter", 1);
            Assert.Equal("Level3", room.CustomProperties["LEVEL_DROPDOWN_OPTION"]);
            Assert.Equal((byte)4, room.MaxPlayers);
            Assert.Matches(@"^Putt \(ID \d{4}\)$", (string)room.CustomProperties["ROOM_NAME"]);
            Assert.Equal(NetworkManager.Instance.HashRoomPass((int)room.CustomProperties["ROOM_ID"], "pw"), room.CustomProperties["ROOM_PASS"]);
            Assert.Equal("pw", Friends.Shown("RoomWindow/roomPassInputField/Text"));
            Assert.Equal(3, room.CustomProperties["NUMBER_OF_MATCHES"]);
            // Option 1 of the guest filter is stored as 2.
            Assert.Equal(2, room.CustomProperties["GUEST_FILTER"]);

            // VIP mode first needs premium; both the purchase and the player's PURCHASED_PREMIUM
            // property are set before the second switch.
            Game.Call("RoomWindow.SwitchVIPRoomMode");
            Assert.True(NeedPremiumWindow.Instance.IsOpened);
            ManagerBase<IAPManager>.Instance.PurchasedPremium = PremiumType.Standart;
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "PURCHASED_PREMIUM", PremiumType.Standart);
            Game.Call("NeedPremiumWindow.Back");
            Game.Call("RoomWindow.SwitchVIPRoomMode");
            Assert.Equal(true, room.CustomProperties["VIP_ROOM"]);
            // Turning VIP on clears both the password hash and its text.
            Assert.Null(room.CustomProperties["ROOM_PASS"]);
            Assert.Null(room.CustomProperties["ROOM_PASS_TEXT"]);

            Choose("RoomWindow.ChangeGameMode", 1);
            Assert.Equal(Mode.FriendsArena, room.CustomProperties["GAME_MODE"]);
            EngineLoop.Frames(70);
            // Option 1 is the arena; the bet of 200 turns the mode into the betting arena and the
            // level into RandomLevel, and 70 frames let these sync.
            Enter("betInputField", "200", "EnterBet");
            EngineLoop.Frames(70);
            Assert.Equal(200, room.CustomProperties["Bet"]);
            Assert.Equal(Mode.FriendsArenaBet, room.CustomProperties["GAME_MODE"]);
            Assert.Equal("RandomLevel", room.CustomProperties["LEVEL_DROPDOWN_OPTION"]);
            Assert.Equal("200", Friends.Shown("RoomWindow/betInputField/Text"));
            // Distinct is taken because notices may repeat; the terms must come first in this
            // order.
            Assert.Equal(new[] { "ChatSystemMessage/LevelChange", "ChatSystemMessage/GameModeChange", "ChatSystemMessage/MakeIncreasedBet" }, Friends.SentTerms(bob).Distinct());
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_bet_is_cancelled_when_a_client_without_coins_joins() => Sandbox.Run(() =>
        {
            Game.Start();
            Kit.Set(ManagerBase<MoneyManager>.Instance, "curCoins", 1000);
            PhotonCloud.Member bob = Friends.RoomWithBob(start: false);
            Choose("RoomWindow.ChangeGameMode", 1);
            Enter("betInputField", "200", "EnterBet");
            Assert.Equal(200, bob.Room.CustomProperties["Bet"]);

            // Carol's properties have no COINS entry, so she cannot cover the bet.
            Hashtable carol = Friends.Client();
            carol.Remove("COINS");
            PhotonCloud.JoinRoom(PhotonNetwork.room.Name, "Carol", carol);
            EngineLoop.Frames(70);

            // Her join removes the bet from the room.
            Assert.Null(bob.Room.CustomProperties["Bet"]);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_guest_does_not_overwrite_the_masters_level_when_someone_joins() => Sandbox.Run(() =>
        {
            Game.Start();
            // Levels 1 to 9 passed; Bob's client allows up to level 10.
            Friends.Passed(1, 2, 3, 4, 5, 6, 7, 8, 9);
            Friends.OpenList(start: false);
            PhotonCloud.Member bob = Friends.Room("Golf", ("LEVEL_DROPDOWN_OPTION", "Level8"));
            bob.SetCustomProperties(Friends.Client(level: 10));
            Steps.FramesUntil(() => Friends.RoomNames().Count == 1, 300);
            Game.Call("RoomRow.EnterRoom");
            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened && PhotonNetwork.inRoom);

            // Bob, the master, sets Level5; Carol's join must not make the player's client write
            // the level back.
            bob.SetRoomProperties(new Hashtable { { "LEVEL_DROPDOWN_OPTION", "Level5" } });
            PhotonCloud.JoinRoom("Golf", "Carol", Friends.Client(level: 6));
            EngineLoop.Frames(70);

            Assert.Equal("Level5", bob.Room.CustomProperties["LEVEL_DROPDOWN_OPTION"]);
        });

        [Fact]
        public void Ready_then_back_to_the_list_leaves_the_room() => Sandbox.Run(() =>
        {
            PhotonCloud.Member bob = Friends.RoomWithBob();

            Game.Call("RoomWindow.SwitchReady");
            EngineLoop.Frames(70);
            // READY_TO_START is set on the player's member in the room, and a row shows "Ready".
            Assert.Equal(true, bob.Room.Members.Single(m => m.IsThisClient).CustomProperties["READY_TO_START"]);
            Assert.Contains("Ready", Friends.Rows<PlayerRow>().Select(r => Friends.TextOf(r, "state")));

            Game.Call("RoomWindow.BackToRoomsList");
            Steps.FramesUntil(() => PhotonNetwork.insideLobby && Friends.RoomNames().Count == 1, 300);
            Assert.True(RoomsListWindow.Instance.IsOpened);
            // Leaving the room leaves only Bob, and the ready flag is removed from the player.
            Assert.Single(bob.Room.Members);
            Assert.False(PhotonNetwork.player.CustomProperties.ContainsKey("READY_TO_START"));
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void The_master_kicks_a_player_and_a_kicked_player_gets_the_notice() => Sandbox.Run(() =>
        {
            PhotonCloud.Member bob = Friends.RoomWithBob();
            PlayerRow bobRow = Friends.Rows<PlayerRow>().First(r => r.player.NickName == "Bob");

            // Kick is called on Bob's row directly; the row disappears once Bob is out.
            bobRow.Kick();
            Steps.FramesUntil(() => Friends.Rows<PlayerRow>().Count == 1);
            Assert.DoesNotContain(bob, bob.Room.Members.Where(m => !m.IsInactive));
            // Bob got exactly one ReceiveKick whose argument is his own actor ID.
            Assert.Equal(bob.ActorId, Friends.Got(bob, "ReceiveKick").Single()[0]);

            // Now Bob is master of his own room and kicks the player.
            PhotonCloud.Member dan = Friends.Room("Dan's");
            Game.Call("RoomWindow.BackToRoomsList");
            Steps.FramesUntil(() => Friends.RoomNames().Count == 1, 300);
            Game.Call("RoomRow.EnterRoom");
            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened && PhotonNetwork.inRoom);
            // Dan sends ReceiveKick with the player's actor ID to everyone in his room.
            dan.SendRpc(1, "ReceiveKick", PhotonTargets.All, PhotonNetwork.player.ID);
            Steps.FramesUntil(() => KickedFromRoomWindow.Instance.IsOpened);
            // The kicked player leaves, so only Dan remains.
            Steps.FramesUntil(() => dan.Room.Members.Count == 1);
            Game.Call("KickedFromRoomWindow.BackToRoomListWindow");
            Assert.True(RoomsListWindow.Instance.IsOpened);
        });

        [Fact]
        public void Chat_texts_stickers_and_notices_reach_both_clients() => Sandbox.Run(() =>
        {
            PhotonCloud.Member bob = Friends.RoomWithBob();
            // The notice holds its term and a player name wrapped in color tags, which Plain
            // strips for the comparison.
            bob.SendRpc(1, "ReceiveChatSystemMessage", PhotonTargets.All, new Dictionary<string, string> { { "t", "ChatSystemMessage/ConnectPlayer" }, { "playerName", "<color=#FFFFFF>Bob</color>" } });
            EngineLoop.Frames(2);

            Game.Set(Friends.ChatSpec(false) + ".messageInputField", "good game all");
            Game.Call(Friends.ChatSpec(false) + ".SendInputFieldText");
            bob.SendRpc(1, "ReceiveChatTextMessage", PhotonTargets.All, "hi");
            EngineLoop.Frames(5);
            Assert.Equal(new[] { "Bob joined the room", "[Alice] good game all", "[Bob] hi" }, Friends.Chat(false).Select(Friends.Plain));
            // The player's own text reaches Bob as the first argument of one
            // ReceiveChatTextMessage.
            Assert.Equal("good game all", Friends.Got(bob, "ReceiveChatTextMessage").Single()[0]);
            // A message longer than a line is cut to one line's 72 characters.
            Game.Set(Friends.ChatSpec(false) + ".messageInputField", new string('a', 80));
            Game.Call(Friends.ChatSpec(false) + ".SendInputFieldText");
            Assert.Equal(new string('a', 72), Friends.Got(bob, "ReceiveChatTextMessage").Last()[0]);
            EngineLoop.Frames(5);

            // sticker1 is sent as index 1 and Bob's index 2 shows as sticker2.
            Friends.Rows<StickerButton>().First(b => b.sticker.name == "sticker1").SendSticker();
            bob.SendRpc(1, "ReceiveChatStickerMessage", PhotonTargets.All, 2);
            bob.Leave();
            EngineLoop.Frames(5);
            Assert.Equal(new[] { "sticker sticker1", "sticker sticker2", "Bob left the room" }, Friends.Chat(false).Select(Friends.Plain));
            // After the two texts only one sticker RPC reached Bob, with index 1.
            Assert.Equal(1, Friends.Got(bob, "ReceiveChatStickerMessage").Single()[0]);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void The_own_join_notice_is_hidden_but_not_one_whose_nick_contains_the_own_nick() => Sandbox.Run(() =>
        {
            Friends.OpenList("Anna");
            Friends.CreateRoom();
            PhotonCloud.Member annabel = PhotonCloud.JoinRoom(PhotonNetwork.room.Name, "Annabel", Friends.Client());
            annabel.SendRpc(1, "ReceiveChatSystemMessage", PhotonTargets.All, new Dictionary<string, string> { { "t", "ChatSystemMessage/ConnectPlayer" }, { "playerName", "<color=#FFFFFF>Annabel</color>" } });
            EngineLoop.Frames(5);

            // Only Annabel's notice shows: the player's own notice (nick Anna) is hidden, and the
            // shared start of the two names does not hide hers.
            Assert.Equal(new[] { "Annabel joined the room" }, Friends.Chat(false).Select(Friends.Plain));
        });
    }
}
