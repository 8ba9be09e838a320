/*
 * Each test wraps its body in Sandbox.Run, starts the game with Game.Start, and then drives the
 * engine by hand through EngineLoop frames, scene loads and simulated input. The tests check the
 * window state (Window.CurWindow and which panels are active), how many Managers and UIInitializer
 * objects exist, and the ManagerBase singletons. Assertions come after the frames they depend on.
 */
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Build, start, and the engine stand-in": the start and the menu navigation.</summary>
    public class StartTests
    {
        [Fact]
        public void Start_opens_the_main_menu_with_every_panel_initialised() => Sandbox.Run(() =>
        {
            Game.Start();

            Assert.Equal(MenuWindow.Instance, Window.CurWindow);
            Assert.True(MenuWindow.Instance.gameObject.activeSelf);
            Assert.Single(Object.FindObjectsOfType<UIInitializer>());
            Assert.NotNull(SettingsWindow.Instance);
            Assert.False(SettingsWindow.Instance.gameObject.activeSelf);
            // A start that records any error in EngineLoop.Errors fails here, even if the windows
            // look right.
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Managers_and_ui_survive_a_scene_load_and_the_copies_are_destroyed() => Sandbox.Run(() =>
        {
            Game.Start();
            GameObject managers = GameObject.Find("Managers");
            GameObject ui = GameObject.Find("UI");

            SceneManager.LoadScene("Menu");
            // Unity defers Object.Destroy to the end of a frame, so frames are run before the
            // copies are counted.
            EngineLoop.Frames(2);

            // Unity's overloaded == makes a destroyed object equal null, so this shows the load
            // left the originals alive.
            Assert.True(managers != null && ui != null);
            Assert.Single(Object.FindObjectsOfType<Managers>());
            Assert.Single(Object.FindObjectsOfType<UIInitializer>());
            // The surviving singleton must be the original object's MoneyManager, not one from the
            // new copy.
            Assert.Equal(managers.GetComponent<MoneyManager>(), ManagerBase<MoneyManager>.Instance);
        });

        [Fact]
        public void Managers_under_a_parent_are_detached_and_kept() => Sandbox.Run(() =>
        {
            Game.Start();
            var parent = new GameObject("Parent");
            var managers = new GameObject("NestedManagers");
            managers.transform.SetParent(parent.transform);
            // The started Managers object is destroyed and a frame run first, so the nested one is
            // the only Managers when its component is added.
            Object.Destroy(GameObject.Find("Managers"));
            EngineLoop.Frame();
            managers.AddComponent<Managers>();
            EngineLoop.Frame();

            SceneManager.LoadScene("Menu");
            EngineLoop.Frame();

            Assert.True(managers != null);
            // A null parent shows the nested object was moved to the scene root; DontDestroyOnLoad
            // only keeps root objects.
            Assert.Null(managers.transform.parent);
        });

        class CountingManager : ManagerBase<CountingManager>
        {
            public int inits;

            /// <summary>
            /// Counts OnInit calls so a second initialisation would show as 2.
            /// </summary>
            protected override void OnInit() => inits++;
        }

        [Fact]
        public void A_repeated_manager_init_does_not_run_OnInit_again() => Sandbox.Run(() =>
        {
            Game.Start();
            CountingManager manager = new GameObject("Counting").AddComponent<CountingManager>();
            // The lazy lookup finds the object again once the static reference is lost.
            typeof(ManagerBase<CountingManager>).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

            // Reading Instance with the field cleared forces the lookup; inits staying 1 shows
            // rediscovery skips OnInit.
            _ = CountingManager.Instance;

            Assert.Equal(1, manager.inits);
        });

        [Fact]
        public void Authors_window_opens_and_escape_returns_to_the_menu() => Sandbox.Run(() =>
        {
            Game.Start();

            Game.Call("AuthorsButton.OpenAuthorsWindow");
            Assert.Equal(AuthorsWindow.Instance, Window.CurWindow);
            Assert.False(MenuWindow.Instance.gameObject.activeSelf);

            UnityEngine.Input.Tap(KeyCode.Escape);
            // The escape tap is checked only after a frame runs.
            EngineLoop.Frame();
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);
        });

        [Fact]
        public void Exit_ends_the_run() => Sandbox.Run(() =>
        {
            Game.Start();

            Game.Call("ExitButton.Exit");

            // Exit is observed through the flag EngineLoop keeps, so the test can assert on it.
            Assert.True(EngineLoop.QuitRequested);
        });
    }
}
