/*
 * Plays matches between the local player and a second room member, Bob, who is driven through
 * PhotonCloud by setting his player and room custom properties. The helpers follow the match
 * handshake in order: both players mark ready and the master starts the synced load, Bob stamps
 * his load time so that play begins, and Bob's hole times are published under HOLE_SAVE_TIME plus
 * the hole id. The local ball finishes through a faked trigger contact. The tests check places,
 * skill, chat, arena bet coins, room properties across matches, the load cutoff, and two clean-ups
 * of the UI.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Mode = MatchSetupManager.GameMode;
using State = MatchManager.State;

namespace Tests
{
    /// <summary>Issue "Multiplayer rooms, chat and matches with friends": matches with friends, Bob played through PhotonCloud.</summary>
    public class FriendsMatchTests
    {
        /// <summary>
        /// Network time is used, so the times given for Bob compare directly with the ones the game
        /// itself publishes.
        /// </summary>
        static double Now => NetworkTimer.Instance.GetTime();

        static State MyState => ManagerBase<MatchManager>.Instance.MyState;

        /// <summary>Both ready in the room: the master starts the synced load; the test returns once the level is loaded here.</summary>
        static void BothReady(PhotonCloud.Member bob)
        {
            // The local player marks ready first, then Bob. The wait ends once the match reaches
            // PrePlayWaiting, which is after the level has loaded here.
            Game.Call("RoomWindow.SwitchReady");
            bob.SetCustomProperties(new Hashtable { { "READY_TO_START", true } });
            Steps.FramesUntil(() => MyState == State.PrePlayWaiting);
        }

        /// <summary>Bob's level is loaded too: play starts after the countdown.</summary>
        static void BobLoaded(PhotonCloud.Member bob)
        {
            // Stamps Bob's level load time as now. Play then begins after the countdown, and the
            // wait also needs the local ball to have spawned.
            bob.SetCustomProperties(new Hashtable { { "LEVEL_LOAD_TIME", Now } });
            Steps.FramesUntil(() => MyState == State.Playing && BallSpawner.Ball != null);
            // A control scheme window can open over the first game. It is closed so that later
            // calls and input reach the game.
            if (ControlSchemeWindow.Instance.IsOpened)
            {
                Game.Call("ControlSchemeWindow.OpenPrevWindow");
            }
        }

        /// <summary>The player's ball drops into the finish hole.</summary>
        static void Finish()
        {
            // The finish hole is found by its object name, and only the Enter phase of the contact
            // is reported.
            Physics.ReportContact(BallSpawner.Ball.GetComponent<Collider>(), GameObject.Find("FinishHole").GetComponent<Collider>(), ContactPhase.Enter);
        }

        /// <summary>
        /// Hole times are published under one key per hole id.
        /// </summary>
        static string Key(GolfHole hole) => "HOLE_SAVE_TIME" + hole.HoleId;

        /// <summary>Bob's ball passed every checkpoint of the level at that time.</summary>
        static void BobAtCheckpoints(PhotonCloud.Member bob, double time)
        {
            var keys = new Hashtable();
            // Every hole that is neither the start nor the finish gets the same time, as if Bob
            // passed them all at once. They are then sent in a single property update.
            foreach (GolfHole hole in GolfHole.Instances.Where(h => !h.IsStartHole && !h.IsFinishHole))
            {
                keys[Key(hole)] = time;
            }
            bob.SetCustomProperties(keys);
        }

        static string RowState(PlayerRow row) => Friends.TextOf(row, "state");

        [Fact]
        public void A_friends_match_loads_together_finishes_in_sync_and_goes_on_to_the_next_match_until_stopped()
        {
            // A player who has passed level 1 (no control scheme over the game).
            string data = Sandbox.NewDataPath();
            // The first run only saves a player who has passed level 1. The second run plays the
            // matches on that saved data.
            Sandbox.Run(() =>
            {
                Game.Start();
                Friends.Passed(1);
                ManagerBase<SaveManager>.Instance.SaveLocal();
            }, data);
            Sandbox.Run(() => PlayTwoMatches(), data);
        }

        static void PlayTwoMatches()
        {
            PhotonCloud.Member bob = Friends.RoomWithBob();

            BothReady(bob);
            Assert.Equal("Level1", SceneManager.GetActiveScene().name);
            // The master has put the level into the room's C0 and marked the game as started.
            Assert.Equal("Level1", bob.Room.CustomProperties["C0"]);
            Assert.Equal(true, bob.Room.CustomProperties["GAME_STARTED"]);
            Assert.True(ManagerBase<LevelLoadManager>.Instance.IsMasterStartSyncedLoad());
            // Before Bob reports his load, the players panel lists both players and counts the
            // seconds of waiting.
            EngineLoop.Frames(35);
            Assert.Equal(new[] { "Alice", "Bob" }, Friends.Rows<PlayerRow>().Select(r => r.player.NickName).OrderBy(n => n));
            Assert.Matches(@"^Waiting for players: \d+ s$", Friends.Shown("PlayersPanel/info"));
            // Once Bob's load time arrives, the info switches to a one-digit "Get ready"
            // countdown.
            bob.SetCustomProperties(new Hashtable { { "LEVEL_LOAD_TIME", Now } });
            Steps.FramesUntil(() => MyState == State.PrePlayWaiting);
            EngineLoop.Frames(35);
            Assert.Matches(@"^Get ready: \d$", Friends.Shown("PlayersPanel/info"));
            BobLoaded(bob);
            // Only Bob gets a nickname label. Its first child stays hidden until Bob's ball object
            // is instantiated.
            PlayerNicknamePanel label = Friends.Rows<PlayerNicknamePanel>().Single();
            Assert.Equal("Bob", label.GetComponentInChildren<UnityEngine.UI.Text>(true).text);
            Assert.False(label.transform.GetChild(0).gameObject.activeSelf);
            bob.Instantiate("SkinClassic", new Vector3(0f, 0f, 5f), Quaternion.identity);
            EngineLoop.Frames(3);
            Assert.True(label.transform.GetChild(0).gameObject.activeSelf);

            // Bob passes the checkpoints now, then the local ball finishes. This client publishes
            // FINISH_SYNC keyed by its own id and waits until Bob acknowledges it.
            BobAtCheckpoints(bob, Now);
            Finish();
            Steps.FramesUntil(() => PhotonNetwork.player.CustomProperties.ContainsKey("FINISH_SYNC" + PhotonNetwork.player.ID));
            bob.SetCustomProperties(new Hashtable { { "FINISH_SYNC" + PhotonNetwork.player.ID, true } });
            EngineLoop.Frames(60);
            // Bob finishes 2 s later, so the places come out Alice 1 and Bob 2.
            bob.SetCustomProperties(new Hashtable { { Key(GolfHole.FinishHole), Now + 2.0 } });
            Steps.FramesUntil(() => MyState == State.NextMatchAttempt);
            EngineLoop.Frames(35);
            var places = ManagerBase<PlayerStatsManager>.Instance.playersStats.ToDictionary(p => p.player.NickName, p => p.place);
            Assert.Equal(1, places["Alice"]);
            Assert.Equal(2, places["Bob"]);
            PlayerRow[] rows = Friends.Rows<PlayerRow>().ToArray();
            Assert.Equal(new[] { "Alice", "Bob" }, rows.Select(r => r.player.NickName));
            // After the match both rows go back to "Not ready". The winner's skill is 999-1000,
            // and Bob's is at least 1 and below it.
            Assert.Equal(new[] { "Not ready", "Not ready" }, rows.Select(RowState));
            Assert.InRange(rows[0].CurrentSkill, 999, 1000);
            Assert.InRange(rows[1].CurrentSkill, 1, rows[0].CurrentSkill - 1);
            Assert.Contains("ChatSystemMessage/CampaignFinish", Friends.SentTerms(bob));
            Assert.Contains("Alice finished the level", Friends.Chat(true).Select(Friends.Plain));
            // The winner's room skill is also published as a player property.
            Assert.Equal(rows[0].CurrentSkill, PhotonNetwork.player.CustomProperties["CURRENT_ROOM_SKILL"]);

            // For the next match, the own row shows Ready at once. Bob's ready starts match number
            // 2.
            Game.Call("NextMatchButton.OnPressNextMatch");
            EngineLoop.Frames(35);
            Assert.Equal("Ready", RowState(rows[0]));
            bob.SetCustomProperties(new Hashtable { { "READY_TO_START", true } });
            Steps.FramesUntil(() => MyState == State.PrePlayWaiting);
            Assert.Equal(2, bob.Room.CustomProperties["CUR_MATCH_NUMBER"]);
            BobLoaded(bob);
            // Stopping the match returns to the menu with the room window open, and GAME_STARTED
            // is cleared from the room.
            Game.Call("PlayersPanel.StopMatch");
            Steps.FramesUntil(() => MyState == State.InMenu && RoomWindow.Instance.IsOpened);
            Assert.Null(bob.Room.CustomProperties["GAME_STARTED"]);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void A_guest_follows_the_masters_synced_load_and_his_stop() => Sandbox.Run(() =>
        {
            Friends.OpenList();
            PhotonCloud.Member bob = Friends.Room("Golf");
            Steps.FramesUntil(() => Friends.RoomNames().Count == 1, 300);
            Game.Call("RoomRow.EnterRoom");
            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened && PhotonNetwork.inRoom);
            Game.Call("RoomWindow.SwitchReady");

            // Bob, as master, sets the level, the load start time, the started flag and the match
            // number. The guest must load Level2 and stamp its own LEVEL_LOAD_TIME.
            bob.SetRoomProperties(new Hashtable { { "C0", "Level2" }, { "START_LEVEL_LOAD_TIME", Now }, { "GAME_STARTED", true }, { "CUR_MATCH_NUMBER", 1 } });
            Steps.FramesUntil(() => MyState == State.PrePlayWaiting);
            Assert.Equal("Level2", SceneManager.GetActiveScene().name);
            Assert.True(bob.Room.Members.Single(m => m.IsThisClient).CustomProperties.ContainsKey("LEVEL_LOAD_TIME"));
            BobLoaded(bob);

            // Bob's stop sets C0 to Menu and clears the start keys; the guest must follow him back
            // to the Menu scene and the room window.
            bob.SetRoomProperties(new Hashtable { { "C0", "Menu" }, { "START_LEVEL_LOAD_TIME", null }, { "GAME_STARTED", null } });
            Steps.FramesUntil(() => MyState == State.InMenu && RoomWindow.Instance.IsOpened);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_player_who_loads_after_the_cutoff_fails_the_synced_load() => Sandbox.Run(() =>
        {
            PhotonCloud.Member bob = Friends.RoomWithBob();
            BothReady(bob);

            // Bob finishes 8 s after the start: before the 10 s limit, but after its 3 s buffer.
            bob.SetCustomProperties(new Hashtable { { "LEVEL_LOAD_TIME", (double)bob.Room.CustomProperties["START_LEVEL_LOAD_TIME"] + 8 } });
            // The wait ends as soon as the match leaves PrePlayWaiting, and the late load must not
            // let it reach Playing.
            Steps.FramesUntil(() => MyState != State.PrePlayWaiting);

            Assert.NotEqual(State.Playing, MyState);
        });

        [Fact]
        public void An_arena_bet_is_staked_at_the_start_and_paid_to_the_winner_whose_arena_skill_is_kept() => Sandbox.Run(() =>
        {
            Game.Start();
            // Gives the player 1000 coins by setting the manager's curCoins field directly.
            Kit.Set(ManagerBase<MoneyManager>.Instance, "curCoins", 1000);
            PhotonCloud.Member bob = Friends.RoomWithBob(start: false);
            // Option 1 of the game mode dropdown with a bet of 100 sets the room's mode to
            // FriendsArenaBet.
            Game.Call("RoomWindow.ChangeGameMode");
            Game.Call("DropdownWindow.SelectOption", "1");
            Game.Set("RoomWindow.betInputField", "100");
            Game.Call("RoomWindow.EnterBet");
            Assert.Equal(Mode.FriendsArenaBet, bob.Room.CustomProperties["GAME_MODE"]);

            BothReady(bob);
            BobLoaded(bob);
            // The stake is taken when play starts: 1000 - 100 = 900.
            Assert.Equal(900, ManagerBase<MoneyManager>.Instance.CurCoins);
            Finish();
            Steps.FramesUntil(() => PhotonNetwork.player.CustomProperties.ContainsKey("FINISH_SYNC" + PhotonNetwork.player.ID));
            int coins = ManagerBase<MoneyManager>.Instance.CurCoins;
            bob.SetCustomProperties(new Hashtable { { "FINISH_SYNC" + PhotonNetwork.player.ID, true } });
            EngineLoop.Frames(30);
            // Bob is reported as not finished, so the local player wins.
            bob.SetCustomProperties(new Hashtable { { Key(GolfHole.FinishHole), PlayerStatsManager.NOT_FINISHED_TIME } });
            Steps.FramesUntil(() => MyState == State.NextMatchAttempt);

            // The winner is paid 200 after finishing, the stakes of both players.
            Assert.Equal(coins + 200, ManagerBase<MoneyManager>.Instance.CurCoins);
            Assert.Contains("ChatSystemMessage/ArenaBetFinish", Friends.SentTerms(bob));
            // The winner, first at the finish, gets the whole skill: each skipped hole's share counted in full.
            Assert.InRange(ManagerBase<PlayerStatsManager>.Instance.ArenaSkill, 999.9f, 1000.1f);
            // The arena skill is also published as an integer player property, 999-1000.
            Assert.InRange((int)PhotonNetwork.player.CustomProperties["ARENA_SKILL"], 999, 1000);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void The_players_panel_opened_in_a_match_closes_when_the_mouse_moves() => Sandbox.Run(() =>
        {
            PhotonCloud.Member bob = Friends.RoomWithBob();
            BothReady(bob);
            BobLoaded(bob);

            // A mouse move during the match must close the players panel opened from the game.
            Game.Call("OpenPlayersPanelButton.OpenPlayersPanel");
            EngineLoop.Frames(3);
            Assert.NotNull(Object.FindObjectOfType<PlayersPanel>());
            UnityEngine.Input.SetAxis("Mouse X", 1f);
            EngineLoop.Frame();
            Assert.Null(Object.FindObjectOfType<PlayersPanel>());
        });

        [Fact]
        public void A_nickname_label_that_lost_its_player_is_dropped_on_the_next_update() => Sandbox.Run(() =>
        {
            PhotonCloud.Member bob = Friends.RoomWithBob();
            PlayerNicknamesPanel panel = Object.FindObjectOfType<PlayerNicknamesPanel>();
            // A copy of Bob's label: set up with no player.
            var lost = Object.Instantiate(Object.FindObjectOfType<PlayerNicknamePanel>().gameObject, panel.transform).GetComponent<PlayerNicknamePanel>();
            // Adds the copied label to the panel's private list through reflection, so the panel
            // tracks a label that has no player.
            var labels = (System.Collections.Generic.List<PlayerNicknamePanel>)typeof(PlayerNicknamesPanel)
                .GetField("playerPanelList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(panel);
            labels.Add(lost);

            // Bob leaving triggers the panel update, which must destroy the orphaned label.
            // Unity's equality then reports the destroyed object as null.
            bob.Leave();
            EngineLoop.Frames(3);

            Assert.True(lost == null);
            Assert.Empty(EngineLoop.Errors);
        });
    }
}
