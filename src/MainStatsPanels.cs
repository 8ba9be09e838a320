/*
 * Chooses which stats panel, and which of its children, is visible for the current window. Window
 * opens and lobby joins or leaves all lead to UpdateStatsPanels, which uses the campaign panels
 * for the campaign window or else the first panel entry whose settings name the current window.
 * ChangeStatsPanel then hides every child of this object and shows only the chosen panel's
 * children that are not listed as disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MainStatsPanels : MonoBehaviour, IInitializableUI
{
    /// <summary>
    /// Pairs a window with the panel children hidden while that window is current.
    /// </summary>
    [Serializable]
    public class PanelSettings
    {
        public Window window;
        public List<GameObject> disabledGOs = new List<GameObject>();
    }

    /// <summary>
    /// A panel object with per-window settings; when several panels list the same window, the first
    /// in list order wins.
    /// </summary>
    [Serializable]
    public class MainStatsPanel
    {
        public GameObject panelGO;
        public List<PanelSettings> panelSettings;
    }

    [SerializeField]
    private List<MainStatsPanel> mainStatsPanels;
    [SerializeField]
    private MainStatsPanel offlineCampaignPanel;
    [SerializeField]
    private MainStatsPanel onlineCampaignPanel;

    public void OnInitializeUI()
    {
        // Activates itself so it can react to events, and sets up panels at once if a window is
        // already current.
        gameObject.SetActive(true);
        Window.WindowOpenedEvent += OnWindowOpened;
        NetworkManager.joinLobbyEvent += OnJoinLobby;
        NetworkManager.leftLobbyEvent += OnLeftLobby;
        if (Window.CurWindow != null)
            OnWindowOpened(null);
    }

    private void OnDestroy()
    {
        Window.WindowOpenedEvent -= OnWindowOpened;
        NetworkManager.joinLobbyEvent -= OnJoinLobby;
        NetworkManager.leftLobbyEvent -= OnLeftLobby;
    }

    private void OnJoinLobby()
    {
        UpdateStatsPanels();
    }

    private void OnLeftLobby()
    {
        UpdateStatsPanels();
    }

    private void OnWindowOpened(Window prevWindow)
    {
        UpdateStatsPanels();
    }

    private void UpdateStatsPanels()
    {
        // The campaign window, or the pause menu in offline mode, uses the offline panel unless
        // joined to a lobby online. Both cases always use settings entry 0.
        if (Window.CurWindow == CampaignWindow.Instance || (Window.CurWindow == PauseMenuWindow.Instance &&
            PhotonNetwork.offlineMode))
        {
            if (PhotonNetwork.offlineMode || PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby)
                ChangeStatsPanel(offlineCampaignPanel, offlineCampaignPanel.panelSettings[0]);
            else
                ChangeStatsPanel(onlineCampaignPanel, onlineCampaignPanel.panelSettings[0]);
        }
        else
        {
            // With no panel listing the current window, every panel is hidden.
            var mainStatsPanel = mainStatsPanels.Find(x => x.panelSettings.Any(
                y => y.window == Window.CurWindow));
            if (mainStatsPanel != null)
            {
                var panelSettings = mainStatsPanel.panelSettings.Find(x =>
                    x.window == Window.CurWindow);
                ChangeStatsPanel(mainStatsPanel, panelSettings);
            }
            else
                DisableAllPanels();
        } 
    }

    private void ChangeStatsPanel(MainStatsPanel mainStatsPanel, PanelSettings panelSettings)
    {
        // A null panel leaves the current visibility unchanged.
        if (mainStatsPanel != null)
        {
            DisableAllPanels();
            mainStatsPanel.panelGO.SetActive(true);
            for (int i = 0; i < mainStatsPanel.panelGO.transform.childCount; i++)
            {
                var childGO = mainStatsPanel.panelGO.transform.GetChild(i).gameObject;
                // For example, a panel with children A, B and C and disabledGOs containing B shows
                // A and C.
                if (panelSettings.disabledGOs.Contains(childGO))
                    childGO.SetActive(false);
                else
                    childGO.SetActive(true);
            }
        }
    }

    private void DisableAllPanels()
    {
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(false);
    }
}
