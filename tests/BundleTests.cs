/*
 * Checks asset-bundle patching at start: the patching panel covers the menu and the enter button
 * stays unusable until the downloads end, and a flag in PlayerPrefs records whether the patch
 * completed. Further tests cover a server lacking a bundle, the P key that loads the test scene
 * with its dependency, the bundle loader's manifest hash, and the small System and test scenes.
 * Before Game.Start, tests point BundleServer.Folder at the host's bundle folder, or at a copy
 * made by ServerWithout that lacks some bundles. Private fields and methods of game components are
 * reached through reflection.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Asset-bundle patching, test scripts, and the whole of src in the build".</summary>
    public class BundleTests
    {
        /// <summary>
        /// Single throws unless exactly one GameEnterButton exists among all roots, inactive
        /// children included.
        /// </summary>
        static bool EnterUsable => Object.FindObjectsOfType<Transform>().Select(t => t.root).Distinct()
            .SelectMany(r => r.GetComponentsInChildren<GameEnterButton>(true)).Single().GetComponentInChildren<Button>(true).interactable;

        /// <summary>
        /// Throws if no BundlePatcher is present, because FindObjectOfType then returns null.
        /// </summary>
        static bool Patched => Object.FindObjectOfType<BundlePatcher>().IsPatchingEnd;

        static bool PatchingShown => Object.FindObjectOfType<PatchingPanel>() != null;

        /// <summary>
        /// Reads a private instance field by name. If the name is wrong, GetField returns null and
        /// the GetValue call throws.
        /// </summary>
        static object Field(Component c, string name) => c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);

        /// <summary>A copy of the host's bundle server folder without the named bundles.</summary>
        static string ServerWithout(params string[] bundles)
        {
            // Each call takes a fresh data path, so several copies in one test never share a
            // folder.
            string folder = Path.Combine(Sandbox.NewDataPath(), "server");
            Directory.CreateDirectory(Path.Combine(folder, "Android"));
            // Bundles are matched by bare file name inside the Android folder, so passing "shared"
            // leaves out Android/shared only.
            foreach (string file in Directory.GetFiles(Path.Combine(Scenes.BundleServerFolder, "Android")).Where(f => !bundles.Contains(Path.GetFileName(f))))
            {
                File.Copy(file, Path.Combine(folder, "Android", Path.GetFileName(file)));
            }
            return folder;
        }

        /// <summary>Starts with the host's bundle server, lets the patch end and loads the test scene with the P key; the scene loader's bundles.</summary>
        static System.Collections.IList TestSceneLoaded()
        {
            BundleServer.Folder = Scenes.BundleServerFolder;
            Game.Start();
            // The patch against the local server must end within 10 frames before the P key is
            // sent.
            Steps.FramesUntil(() => Patched, 10);
            Game.Execute("key P");
            Steps.FramesUntil(() => SceneManager.GetActiveScene().name == "test", 10);
            // Returns the loader's own list object, not a copy, so a later clearing of it is seen
            // by the caller.
            return (System.Collections.IList)Field(Object.FindObjectOfType<SceneLoader>(), "loadedBundles");
        }

        [Fact]
        public void Patching_at_start_downloads_the_bundles_behind_the_panel_then_the_enter_button_works() => Sandbox.Run(() =>
        {
            BundleServer.Folder = Scenes.BundleServerFolder;
            Game.Start();
            // One frame after start the menu is shown, but the enter button is locked behind the
            // panel reading "Loading...".
            EngineLoop.Frame();
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);
            Assert.False(EnterUsable);
            Assert.True(PatchingShown);
            Assert.Contains(Game.Show(), s => s.EndsWith("PatchingPanel/text: Loading..."));
            Steps.FramesUntil(() => EnterUsable, 10);

            Assert.False(PatchingShown);
            // Completing every download stores 1 under isPatchCompleted.
            Assert.Equal(1, PlayerPrefs.GetInt("isPatchCompleted"));
            // The patcher's server address must parse as a loopback address, which is where the
            // host serves the bundles.
            Assert.True(System.Net.IPAddress.IsLoopback(System.Net.IPAddress.Parse(Object.FindObjectOfType<BundlePatcher>().BundleServerIP)));
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_failed_bundle_cuts_the_patch_off_and_a_later_start_without_the_server_quits()
        {
            string data = Sandbox.NewDataPath();
            string server = ServerWithout("shared");
            Sandbox.Run(() =>
            {
                // This first run sets no server folder and still reaches a usable enter button
                // without asking to quit.
                Game.Start();
                EngineLoop.Frames(5);
                Assert.True(EnterUsable);
                Assert.False(EngineLoop.QuitRequested);
            }, data);
            Sandbox.Run(() =>
            {
                // The second run patches against a server lacking "shared". The patch ends and
                // enter works, but the flag stays 0.
                BundleServer.Folder = server;
                Game.Start();
                Steps.FramesUntil(() => Patched, 10);
                EngineLoop.Frame();
                Assert.True(EnterUsable);
                Assert.False(PatchingShown);
                Assert.Equal(0, PlayerPrefs.GetInt("isPatchCompleted"));
                Assert.Empty(EngineLoop.Errors);
            }, data);
            Sandbox.Run(() =>
            {
                Game.Start();
                EngineLoop.Frames(5);
                // After that failed patch, a start with no server requests a quit.
                Assert.True(EngineLoop.QuitRequested);
            }, data);
        }

        [Fact]
        public void The_P_key_loads_the_test_scene_from_its_bundle_and_dependency() => Sandbox.Run(() =>
        {
            var loaded = TestSceneLoaded();
            // The scene's own bundle comes first and its dependency "shared" second.
            Assert.Equal(new[] { "test", "shared" }, loaded.Cast<AssetBundle>().Select(b => b.name));
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Without_a_dependency_the_scene_is_not_loaded() => Sandbox.Run(() =>
        {
            BundleServer.Folder = ServerWithout("shared");
            Game.Start();
            Steps.FramesUntil(() => Patched, 10);

            Game.Execute("key P");
            EngineLoop.Frames(10);

            var loaded = (System.Collections.IList)Field(Object.FindObjectOfType<SceneLoader>(), "loadedBundles");
            // Without "shared" only the scene bundle is held and the active scene stays Menu, so
            // the scene is never switched to.
            Assert.Equal(new[] { "test" }, loaded.Cast<AssetBundle>().Select(b => b.name));
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        });

        [Fact]
        public void The_P_key_during_the_patch_lets_the_patch_finish() => Sandbox.Run(() =>
        {
            BundleServer.Folder = Scenes.BundleServerFolder;
            Game.Start();
            Game.Execute("key P");
            // Pressing P before the patch ends must not stop it from finishing and storing 1.
            Steps.FramesUntil(() => Patched, 10);

            Assert.True(EnterUsable);
            Assert.Equal(1, PlayerPrefs.GetInt("isPatchCompleted"));
        });

        [Fact]
        public void A_failed_scene_download_keeps_the_shown_scene_and_its_assets_and_downloads_no_dependency() => Sandbox.Run(() =>
        {
            var loaded = TestSceneLoaded();
            // The readme asset is kept from the first load to check that it outlives the failed
            // second download.
            TextAsset readme = loaded.Cast<AssetBundle>().Single(b => b.name == "shared").LoadAsset<TextAsset>("readme");
            Scene shown = SceneManager.GetActiveScene();

            BundleServer.Folder = ServerWithout("test");
            Game.Execute("key P");
            EngineLoop.Frames(10);

            Assert.Equal(shown, SceneManager.GetActiveScene());
            // Compared with != null because Unity's overloaded equality reports destroyed objects
            // as null.
            Assert.True(readme != null);
            // The loader's list is emptied, and the error names the path of the scene bundle that
            // could not be downloaded.
            Assert.Empty(loaded);
            Assert.Contains(EngineLoop.Errors, e => e.Contains("/Android/test"));
        });

        [Fact]
        public void Bundle_loader_reads_the_manifest_hash_in_the_data_folder_and_loads_its_scene() => Sandbox.Run(() =>
        {
            // The hash is written with a trailing newline before start. Equality with the bare
            // parsed value shows the loader ignores that newline.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "manifestHash"), "5f1d0c3a9b7e44d2a6c18e0f3b9d2a71\n");
            BundleServer.Folder = Scenes.BundleServerFolder;
            Game.Start();
            EngineLoop.Frames(3);

            BundleLoader loader = Object.FindObjectOfType<BundleLoader>();
            Assert.True((bool)Field(loader, "isManifestHashLoaded"));
            Assert.Equal(Hash128.Parse("5f1d0c3a9b7e44d2a6c18e0f3b9d2a71"), Field(loader, "manifestHash"));

            // Nothing in src calls its LoadScene: called here as a caller would.
            Scene menu = SceneManager.GetActiveScene();
            // LoadScene is private, so it is called through reflection with the scene name.
            loader.GetType().GetMethod("LoadScene", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, new object[] { "Menu" });
            EngineLoop.Frame();
            // A new scene instance replaces the old one, even though both are named Menu.
            Assert.NotEqual(menu, SceneManager.GetActiveScene());
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        });

        [Fact]
        public void Scene_jumper_goes_on_from_the_system_scene_to_the_menu() => Sandbox.Run(() =>
        {
            Game.Start(firstScene: "System");
            EngineLoop.Frames(2);

            // Two frames after starting in System the menu scene is active, and the SceneJumper no
            // longer exists.
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);
            Assert.Null(Object.FindObjectOfType<SceneJumper>());
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void The_small_test_scripts_run_in_their_scene() => Sandbox.Run(() =>
        {
            Game.Start(firstScene: "test");
            EngineLoop.Frames(70);

            // Exactly one analytics event is sent, and its three data fields carry these values.
            Assert.Equal(("TestEvent2", 1, 15.5f, "ss0"), Analytics.SentEvents.Select(e => (e.name, (int)e.data["Integer"], (float)e.data["Float"], (string)e.data["String"])).Single());
            Assert.Equal(123, PhotonNetwork.player.CustomProperties["TEST"]);
            // After 70 frames no MeshMerger is left in the test scene, while TestCon still exists.
            Assert.Null(Object.FindObjectOfType<Telranex.MeshMerger>());
            Assert.NotNull(Object.FindObjectOfType<TestCon>());

            SceneManager.LoadScene("System");
            EngineLoop.Frames(2);
            // In the System scene NewBehaviourScript1 is present and NewBehaviourScript is not.
            Assert.NotNull(Object.FindObjectOfType<NewBehaviourScript1>());
            Assert.Null(Object.FindObjectOfType<NewBehaviourScript>());
            Assert.Empty(EngineLoop.Errors);
        });
    }
}
