// Stand-in for UnityEngine.SceneManagement: Scene, SceneManager and LoadSceneMode over the engine loop's scene builders.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data) => this.data = data;

        public string name => data?.name;

        public bool isLoaded => data != null && data.isLoaded;

        public int handle => data?.handle ?? 0;

        public GameObject[] GetRootGameObjects() => data?.roots.Where(r => r.IsAlive).ToArray() ?? new GameObject[0];

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;

        public static bool operator !=(Scene a, Scene b) => a.data != b.data;

        public override bool Equals(object obj) => obj is Scene s && s.data == data;

        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(EngineLoop.ActiveScene);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// The mode is not passed on, here or in LoadSceneAsync, unlike Unity, where Additive keeps
        /// the open scenes loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineLoop.RequestLoad(SceneName(sceneName), null);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            EngineLoop.RequestLoad(SceneName(sceneName), op);
            return op;
        }

        // A scene is named by its name or by its path in the project ("Assets/Scenes/test.unity").
        static string SceneName(string nameOrPath) => nameOrPath.Contains('/') ? Path.GetFileNameWithoutExtension(nameOrPath) : nameOrPath;

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            try
            {
                sceneLoaded?.Invoke(scene, mode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
