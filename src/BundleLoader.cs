/*
 * Keeps itself alive across scene loads and pings a configured host on start, giving up after
 * about ten seconds of frame time. When the ping finishes in time, it reads a manifest hash saved
 * as text in the persistent data folder and keeps it together with a loaded flag. A separate
 * coroutine requests the platform manifest bundle over FTP from the same host, and a helper loads
 * a scene by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BundleLoader : MonoBehaviour
{
    [SerializeField] private string myIP = "192.168.0.100";

    private bool isManifestHashLoaded = false;
    private Hash128 manifestHash;

    // Start is called before the first frame update
    void Start()
    {
        DontDestroyOnLoad(gameObject);
        StartCoroutine(ConnectionTesting());
    }

    private IEnumerator ConnectionTesting()
    {
        Ping ping = new Ping(myIP);

        float pingCurTime = 0f;
        float pingLimitTime = 10f;

        // Polls once per frame: pingCurTime sums Time.deltaTime, so at 60 fps the ten-second limit
        // is passed after about 600 frames.
        while(true)
        {
            if (ping.isDone)
            {
                Debug.Log("Connection status: true");
                GotConnection();
                break;
            }
            else if(pingCurTime > pingLimitTime)
            {
                Debug.Log("Connection status: false (timeout)");
                break;
            }

            pingCurTime += Time.deltaTime;

            yield return null;
        }

        // Runs on both exits, releasing the ping whether it finished or timed out.
        ping.DestroyPing();
    }

    private void GotConnection()
    {
        LoadManifestHash();
    }

    private void LoadManifestHash()
    {
        if (File.Exists(Path.Combine(Application.persistentDataPath, "manifestHash")))
        {
            try
            {
                string hashText = File.ReadAllText(Path.Combine(Application.persistentDataPath, "manifestHash"));

                manifestHash = Hash128.Parse(hashText.Trim());
                isManifestHashLoaded = true;
            }
            catch (Exception e)
            {
                
            }
        }
    }

    private IEnumerator Loading()
    {
        string assetName = "Android";
        string pathAndUrl = "ftp://" + myIP + "/Android/" + assetName;

        UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(pathAndUrl, 1, 0);
        yield return request.SendWebRequest();

        var manifest = DownloadHandlerAssetBundle.GetContent(request).LoadAsset<AssetBundleManifest>("AssetBundleManifest");
    }

    private void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
