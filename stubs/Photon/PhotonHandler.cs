// Stand-in for PUN classic's PhotonHandler: hidden object whose Update runs the cloud's clock, delivers pending results and events and serializes the views; the best region in PlayerPrefs.
using System;
using UnityEngine;

[DefaultExecutionOrder(-1000)]
public class PhotonHandler : MonoBehaviour
{
    const string BestRegionKey = "PUNCloudBestRegion";
    static PhotonHandler instance;
    public static event Action bestRegionChangedEvent;

    public static CloudRegionCode BestRegionCodeInPreferences
    {
        get => Enum.TryParse(PlayerPrefs.GetString(BestRegionKey, ""), out CloudRegionCode code) ? code : CloudRegionCode.none;
        set
        {
            if (value == BestRegionCodeInPreferences)
            {
                return;
            }
            if (value == CloudRegionCode.none)
            {
                PlayerPrefs.DeleteKey(BestRegionKey);
            }
            else
            {
                PlayerPrefs.SetString(BestRegionKey, value.ToString());
            }
            bestRegionChangedEvent?.Invoke();
        }
    }

    internal static void Ensure()
    {
        if (instance == null)
        {
            var go = new GameObject("PhotonMono") { hideFlags = HideFlags.HideInHierarchy };
            instance = go.AddComponent<PhotonHandler>();
            DontDestroyOnLoad(go);
        }
    }

    void Update()
    {
        PhotonCloud.Tick();
        PhotonNetwork.Dispatch();
        PhotonNetwork.SerializeViews();
    }
}
