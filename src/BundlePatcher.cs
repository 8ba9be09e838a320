/*
 * Patches asset bundles on start: it downloads the platform manifest bundle from a configured FTP
 * host and, if that works, fetches every bundle listed there by its manifest hash so the cache
 * holds exactly the server versions. Listeners follow progress through the start, success, fail
 * and pass events, and IsPatchingEnd tells UI when the game may go on. A persisted
 * "isPatchCompleted" flag is cleared before the bundle downloads and set again only after all of
 * them finish, so an interrupted patch is detected on the next launch when the server cannot be
 * reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

public class BundlePatcher : MonoBehaviour
{
    [SerializeField] private string bundleServerIP = "192.168.0.101";

    private AssetBundle manifestAB;
    private AssetBundleManifest manifest;

    public string BundleServerIP => bundleServerIP;


    public event Action PatchStartEvent;
    public event Action PatchSuccessEvent;
    public event Action PatchFailEvent;
    public event Action PatchPassEvent;

    public bool IsPatchingEnd { get; private set; }

    /// <summary>
    /// Reads 1 as completed and any other stored value as not; a missing key counts as completed,
    /// so a first launch with no reachable server passes instead of failing.
    /// </summary>
    private bool IsPatchCompleted
    {
        get
        {
            if (PlayerPrefs.HasKey("isPatchCompleted"))
            {
                if (PlayerPrefs.GetInt("isPatchCompleted") == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        set
        {
            PlayerPrefs.SetInt("isPatchCompleted", value == true ? 1 : 0);
        }
    }

    private IEnumerator Start()
    {
        Caching.ClearCache();

        yield return StartCoroutine(ManifestLoading());

        if (manifest != null)
        {
            PatchStartEvent?.Invoke();
            Debug.Log("Patch start");

            yield return StartCoroutine(UpdateBundles());

            IsPatchingEnd = true;
            PatchSuccessEvent?.Invoke();
            Debug.Log("Patch succes");
        }
        else
        {
            // Without a manifest the saved flag decides: a patch left unfinished earlier quits the
            // app, otherwise the existing cache is accepted.
            if (!IsPatchCompleted)
            {
                PatchFailEvent?.Invoke();
                Debug.Log("Patch fail");
                Application.Quit();
            }
            else
            {
                IsPatchingEnd = true;
                PatchPassEvent?.Invoke();
                Debug.Log("Patch pass");
            }
        }
    }

    private IEnumerator ManifestLoading()
    {
        string assetName = "Android";
        string pathAndUrl = "ftp://" + bundleServerIP + "/Android/" + assetName;

        using UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(pathAndUrl, 0, 0);
        yield return request.SendWebRequest();

        if (request.error == null)
        {
            manifestAB = DownloadHandlerAssetBundle.GetContent(request);

            if (manifestAB != null)
            {
                manifest = manifestAB.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            }
        }
    }

    private IEnumerator UpdateBundles()
    {
        // Cleared first so that quitting or failing mid-loop leaves the flag at 0 for the next
        // launch.
        IsPatchCompleted = false;

        var bundleNames = manifest.GetAllAssetBundles();

        string path = "ftp://" + bundleServerIP + "/Android/";

        foreach (var bundleName in bundleNames)
        {
            Hash128 serverBundleHash = manifest.GetAssetBundleHash(bundleName);

            // Drops cached copies of this bundle whose hash differs, so only the server's version
            // stays.
            Caching.ClearOtherCachedVersions(bundleName, serverBundleHash);

            using UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(path + bundleName, serverBundleHash, 0);
            request.SendWebRequest();

            while (!request.isDone)
            {
                yield return null;
            }

            // A failed download cuts the patch off: "isPatchCompleted" stays 0.
            if (request.error != null)
                yield break;

            // Null when a loader holds this bundle already; the download is cached all the same.
            AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(request);
            // Unloading frees the loaded bundle while the downloaded file stays cached.
            if (bundle != null)
                bundle.Unload(true);
        }

        manifestAB.Unload(true);

        Caching.ClearAllCachedVersions("Android");

        IsPatchCompleted = true;
    }
}
