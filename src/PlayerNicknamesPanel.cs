/*
 * Keeps one PlayerNicknamePanel per player listed by RoleManager, each built from the prefab
 * matching that player's premium type. UpdatePlayerIcons reruns on scene load, on client list
 * updates, and when a player's premium or player-flag property changes. It first destroys panels
 * whose player left or whose premium type changed, then creates panels for players who lack one. A
 * changed premium type therefore rebuilds the panel from a different prefab.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerNicknamesPanel : MonoBehaviour, IInitializableUI
{
    [System.Serializable]
    public class PlayerPanelPrefab
    {
        public GameObject prefab;
        public PremiumType premiumType;
    }

    [SerializeField] private List<PlayerPanelPrefab> playerPanelPrefabs;
    /// <summary>
    /// When false, the local player gets no panel.
    /// </summary>
    [SerializeField] private bool activeOnLocalPlayer;
    private List<PlayerNicknamePanel> playerPanelList = new List<PlayerNicknamePanel>();

    public void OnInitializeUI()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Called once directly for the scene already loaded, since sceneLoaded reports only later
        // loads.
        OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
        RoleManager.updateClientsListEvent += OnUpdateClientsList;
        NetworkManager.playerPropsUpdateEvent += OnPlayerPropsUpdate;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        RoleManager.updateClientsListEvent -= OnUpdateClientsList;
        NetworkManager.playerPropsUpdateEvent -= OnPlayerPropsUpdate;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        UpdatePlayerIcons();
    }

    private void OnUpdateClientsList()
    {
        UpdatePlayerIcons();
    }

    private void OnPlayerPropsUpdate(PhotonPlayer player, ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged.ContainsKey("PURCHASED_PREMIUM") ||
            propertiesThatChanged.ContainsKey("IS_PLAYER"))
        {
            UpdatePlayerIcons();
        }
    }

    private void UpdatePlayerIcons()
    {
        // The index advances only when a panel is kept, because Remove shifts the later items
        // down.
        for (int i = 0; i < playerPanelList.Count;)
        {
            var panel = playerPanelList[i];
            PremiumType curPremiumType = PremiumType.None;
            // A missing property counts as PremiumType.None.
            if (panel.Player != null && panel.Player.CustomProperties.ContainsKey("PURCHASED_PREMIUM"))
            {
                curPremiumType = (PremiumType)panel.Player.CustomProperties["PURCHASED_PREMIUM"];
            }
            bool isChangedPremiumType = curPremiumType != panel.PremiumType;

            if (panel.Player == null || !ManagerBase<RoleManager>.Instance.Players.Contains(panel.Player) || isChangedPremiumType)
            {
                Destroy(panel.gameObject);
                playerPanelList.Remove(panel);
            }
            else
            {
                i++;
            }
        }

        foreach (var player in ManagerBase<RoleManager>.Instance.Players)
        {
            if (player != PhotonNetwork.player || activeOnLocalPlayer)
            {
                var panel = playerPanelList.Find(x => x.Player == player);
                if (panel == null)
                {
                    PremiumType curPremiumType = PremiumType.None;
                    if (player.CustomProperties.ContainsKey("PURCHASED_PREMIUM"))
                    {
                        curPremiumType = (PremiumType)player.CustomProperties["PURCHASED_PREMIUM"];
                    }

                    // Uses the first prefab entry whose premium type matches the player's.
                    panel = Instantiate(playerPanelPrefabs.Find(x => x.premiumType == curPremiumType).prefab, transform).GetComponent<PlayerNicknamePanel>();
                    panel.Setup(player, curPremiumType);
                    playerPanelList.Add(panel);
                }
            }
        }
    }
}
