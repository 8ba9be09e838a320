/*
 * Checks that the host's `set` and `call` commands cannot raise premium, unlock products or
 * levels, or change coins or drones, and that each refusal comes back as an exception the test
 * catches rather than a crash. Each test runs in its own sandbox and starts the game first. It
 * then drives windows and buttons through `Game.Call` or `Game.Execute` and steps frames so any
 * deferred effect can show. Finally it compares manager state and the save file with their values
 * before the commands ran.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>Issues "The host: nothing past premium or a locked level; an error line instead of a crash; the bundle
    /// server a setting" and "The host's `call`: no way to coins, skins or locked levels through the game's services and
    /// inner steps": the rules of the host's commands.</summary>
    public class HostTests
    {
        /// <summary>
        /// An absent save file reads as an empty string, so the before/after comparison also works
        /// when nothing has been saved yet.
        /// </summary>
        static string Save => File.Exists(SavePath) ? File.ReadAllText(SavePath) : "";

        static string SavePath => Path.Combine(Application.persistentDataPath, "save.json");

        [Fact]
        public void Set_changes_only_a_widget_and_call_takes_no_accessor_nor_a_manager() => Sandbox.Run(() =>
        {
            Game.Start();
            // Snapshot taken before any refused command, so the final equality proves none of them
            // wrote to disk.
            string save = Save;

            // Manager methods reached through `call` are refused as an operation
            // (InvalidOperationException), not as a bad argument.
            Assert.Throws<InvalidOperationException>(() => Game.Execute("call MoneyManager.ChangeCoins 77777"));
            Assert.Throws<InvalidOperationException>(() => Game.Execute("call WorkshopManager.ChangeDrone 2 0"));

            // Setting premium, unlock flags or debug parameters, and calling a property setter,
            // are refused as arguments (ArgumentException).
            Assert.Throws<ArgumentException>(() => Game.Execute("set IAPManager.purchasedPremium Legendary"));
            Assert.Throws<ArgumentException>(() => Game.Execute("set IAPManager.HaveUnlockProduct true"));
            Assert.Throws<ArgumentException>(() => Game.Execute("set DebugManager.curParams.unlockAllLevels true"));
            Assert.Throws<ArgumentException>(() => Game.Execute("call IAPManager.set_PurchasedPremium Legendary"));
            // Two frames give any change that was queued rather than applied at once the chance to
            // appear before the checks.
            EngineLoop.Frames(2);

            Assert.Equal(PremiumType.None, ManagerBase<IAPManager>.Instance.PurchasedPremium);
            Assert.False(ManagerBase<IAPManager>.Instance.HaveUnlockProduct);
            Assert.False(ManagerBase<DebugManager>.Instance.CurParams.unlockAllLevels);
            Assert.Equal(0, ManagerBase<MoneyManager>.Instance.CurCoins);
            Assert.Equal(save, Save);
        });

        [Fact]
        public void A_locked_level_button_refuses_the_call_and_a_level_opened_by_play_starts() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("CampaignWindow.Open");
            EngineLoop.Frames(5);

            // Buttons of locked levels and opening Level9 by window or panel must throw. The
            // panel's selection must stay on Level1.
            Assert.Throws<InvalidOperationException>(() => Game.Call("LevelButton:5.SelectLevel"));
            Assert.Throws<InvalidOperationException>(() => Game.Call("LevelButton:2.SelectLevel"));
            Assert.Throws<InvalidOperationException>(() => Game.Call("CampaignWindow.OnSelectLevel", "Level9"));
            Assert.Throws<InvalidOperationException>(() => Game.Call("SelectedLevelPanel.OpenPanel", "Level9"));
            Assert.Equal("Level1", SelectedLevelPanel.SelectedLevel);
            Game.Call("BackToMenuButton.Back");

            // Only after level 1 has been played and the game is back at the menu can level 2 be
            // started, and its scene becomes the active one.
            Play.Level(1);
            Play.ToMenu();
            Steps.PlayLevel(2);
            Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        });

        [Fact]
        public void Call_selects_no_product_the_player_does_not_own() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("WorkshopWindow.Open");
            // Two forward steps reach a product the player does not own. Selecting it must throw
            // and leave both the drone index and the save at their old values.
            Game.Call("WorkshopWindow.BrowseOtherProduct", "true");
            Game.Call("WorkshopWindow.BrowseOtherProduct", "true");

            Assert.Throws<InvalidOperationException>(() => Game.Call("WorkshopWindow.SelectProduct"));
            Assert.Equal(0, ManagerBase<WorkshopManager>.Instance.curDroneIndex);
            Assert.DoesNotContain("\"curDroneIndex\":2", Save);

            // Stepping back twice returns to the owned product, which must select without an
            // exception.
            Game.Call("WorkshopWindow.BrowseOtherProduct", "false");
            Game.Call("WorkshopWindow.BrowseOtherProduct", "false");
            Game.Call("WorkshopWindow.SelectProduct");
        });

        [Fact]
        public void A_wrong_argument_is_an_error_and_the_power_button_raises_the_power_while_held() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel(1);
            // Arguments that do not fit the method (an extra one, or a non-number for the power)
            // are ArgumentExceptions.
            Assert.Throws<ArgumentException>(() => Game.Execute("call PowerIncButton.OnPointerDown x"));
            Assert.Throws<ArgumentException>(() => Game.Execute("call ShootButton.SetPower much"));
            BallMovement ball = BallSpawner.Ball.GetComponent<BallMovement>();
            float power = ball.Power;

            // Holding the button for 60 frames must raise the power. Releasing it must freeze the
            // value, so 60 more frames leave it equal.
            Game.Execute("call PowerIncButton.OnPointerDown");
            EngineLoop.Frames(60);
            Game.Execute("call PowerIncButton.OnPointerUp");
            float held = ball.Power;
            EngineLoop.Frames(60);

            Assert.True(held > power);
            Assert.Equal(held, ball.Power);
        });
    }
}
