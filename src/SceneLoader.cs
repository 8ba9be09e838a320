/*
 * Loads a scene out of downloaded AssetBundles. LoadScene looks up the configured entry for a name
 * and unloads every bundle from the last load. A coroutine then downloads the scene bundle and its
 * dependencies from the patcher's server and opens the matching scene. loadedBundles ties the two
 * together: everything the coroutine downloads goes into it, and the next LoadScene unloads all of
 * it. The object outlives scene changes, so that list and the running coroutine survive the scene
 * it loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    [System.Serializable]
    private class SceneBundleInfo
    {
        public string sceneName;
        public string sceneBundleName;
        public List<string> sceneBundleDependencies;
    }
    [SerializeField] private BundlePatcher bundlePatcher;
    /// <summary>
    /// Entries are matched by exact sceneName, and the first match wins.
    /// </summary>
    [SerializeField] private List<SceneBundleInfo> scenesInfo;
    private SceneBundleInfo curSceneInfo;
    private AssetBundle curSceneBundle;
    private List<AssetBundle> loadedBundles = new List<AssetBundle>();

    private void Start() 
    {
        DontDestroyOnLoad(gameObject);

    }

    private void Update() 
    {
        if (Input.GetKeyDown(KeyCode.P))
            LoadScene("test");
    }
    public void LoadScene(string sceneName)
    {
        // An unknown name leaves curSceneInfo null and does nothing else, so the current bundles
        // stay loaded.
        curSceneInfo = scenesInfo.Find(x => x.sceneName == sceneName);

        if (curSceneInfo != null)
        {
            UnloadPrevSceneBundles();

            StartCoroutine(SceneLoading(sceneName));
        }    
    }

    private System.Collections.IEnumerator SceneLoading(string sceneName)
    {
        // Every bundle URL is this FTP folder followed by the bundle's name.
        var path = "ftp://" + bundlePatcher.BundleServerIP + "/Android/";

        var request = UnityWebRequestAssetBundle.GetAssetBundle(path + curSceneInfo.sceneBundleName);

        yield return request.SendWebRequest();

        if(request.error == null)
        {
            curSceneBundle = DownloadHandlerAssetBundle.GetContent(request);
            loadedBundles.Add(curSceneBundle);
        }
        else
        {
            // A failed download loads no scene: the shown one stays.
            Debug.LogError(request.url + ": " + request.error);
            yield break;
        }

        // Dependencies download one at a time in list order. A failed one stops the load, and the
        // bundles already fetched stay in loadedBundles until the next LoadScene.
        foreach (var item in curSceneInfo.sceneBundleDependencies)
        {
            request = UnityWebRequestAssetBundle.GetAssetBundle(path + item);
            yield return request.SendWebRequest();
            if (request.error == null)
            {
                var bundle = DownloadHandlerAssetBundle.GetContent(request);
                loadedBundles.Add(bundle);
            }
            else
            {
                Debug.LogError(request.url + ": " + request.error);
                yield break;
            }
        }

        // Requires the scene bundle plus every dependency: with two dependencies, loadedBundles
        // must hold 3 bundles.
        if(curSceneBundle != null && curSceneInfo.sceneBundleDependencies.Count+1 == loadedBundles.Count)
        {
            var scenePaths = new List<string>(curSceneBundle.GetAllScenePaths());
            // The substring match picks the first scene path in the bundle that contains the name.
            var scenePath = scenePaths.Find(x => x.Contains(curSceneInfo.sceneName));

            if (scenePath != null)
            {
                // The scene switch is started but not awaited, and the coroutine ends here.
                SceneManager.LoadSceneAsync(scenePath);
            }
        }
    }

    private void UnloadPrevSceneBundles()
    {
        foreach (var bundle in loadedBundles)
        {
            // The shown scene keeps its assets until the next scene replaces it.
            bundle.Unload(false);
        }
        curSceneBundle = null;
        loadedBundles.Clear();
    }
}
