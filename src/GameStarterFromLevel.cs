/*
 * Lets a level scene start a match by itself. When it loads outside the menu, in offline campaign
 * mode and outside a Photon room, it joins an online or offline campaign room according to the
 * serialized mode. Once the room is entered, it starts the match for the active scene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStarterFromLevel : MonoBehaviour
{
    [SerializeField]
    private NetworkManager.MultiplayerMode multiplayerMode = NetworkManager.MultiplayerMode.Offline;

    public static event Action<GameStarterFromLevel> startFromLevelEvent;

    public bool IsStartFromLevel { get; private set; }

    public NetworkManager.MultiplayerMode MultiplayerMode 
    {
        get
        {
            return multiplayerMode; 
        } 
        set { multiplayerMode = value; }
    }

    private void Start()
    {
        var sceneName = SceneManager.GetActiveScene().name;
        // All three conditions must hold. Otherwise IsStartFromLevel stays false and nothing is
        // joined.
        if (sceneName != "Menu" && ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.OfflineCampaign && !PhotonNetwork.inRoom)
        {
            IsStartFromLevel = true;
            if(multiplayerMode == NetworkManager.MultiplayerMode.Online)
                ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom(sceneName, false, null, OnEnterRoom);
            else
                ManagerBase<MatchSetupManager>.Instance.JoinOfflineCampaignRoom(OnEnterRoom);

            // Raised right after the join request and before OnEnterRoom, so listeners cannot rely
            // on the room existing yet.
            startFromLevelEvent?.Invoke(this);
        }
    }

    /// <summary>
    /// On success, the scene name is read again at callback time and passed to StartMatch. A
    /// failure is only logged.
    /// </summary>
    private void OnEnterRoom(bool success)
    {
        if (success)
        {
            var sceneName = SceneManager.GetActiveScene().name;
            ManagerBase<MatchManager>.Instance.StartMatch(sceneName);
        }
        else
        {
            Debug.LogError("start from level failed");
        }
    }
}
