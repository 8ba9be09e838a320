/*
 * Shows a blocking waiting panel while a network connect operation, a level or menu load, or a
 * SaveManager save or load is in progress, and closes it once none is. Match state changes,
 * network operation start and end, scene loads, and save/load start and end all just rerun
 * UpdateWindow, which decides whether to open or close the panel. The window that was current when
 * the panel opened is kept in prevWindow and reopened afterwards. If no window was kept, one is
 * picked from the active scene and the match setup mode.
 */
using Telranex;
using Telranex.Network;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WaitingWindow : Window, IInitializableUI
{
    [SerializeField]
    Localize operationLoc;

    /// <summary>
    /// Flags are combined with bitwise OR; any bit shared with NetworkManager.Operation counts as
    /// connecting, and this mask also selects the connection text.
    /// </summary>
    Telranex.Network.NetworkOperation.ID connectingMask = Telranex.Network.NetworkOperation.ID.Connecting |
                                                        Telranex.Network.NetworkOperation.ID.ConnectingMaster |
                                                        Telranex.Network.NetworkOperation.ID.ConnectingGame |
                                                        Telranex.Network.NetworkOperation.ID.JoinGame |
                                                        Telranex.Network.NetworkOperation.ID.AutoJoinRandomGame |
                                                        Telranex.Network.NetworkOperation.ID.JoinOrCreateOperationMask;

    /// <summary>
    /// Disconnect operations keep an already open panel open, but no text branch matches them, so
    /// on their own they never open it.
    /// </summary>
    Telranex.Network.NetworkOperation.ID disconnectingMask = Telranex.Network.NetworkOperation.ID.Disconnect |
                                                           Telranex.Network.NetworkOperation.ID.DisconnectFromGame |
                                                           Telranex.Network.NetworkOperation.ID.DisconnectFromMaster |
                                                           Telranex.Network.NetworkOperation.ID.LeaveRoom;
    /// <summary>
    /// Window to restore on close; null means the fallback chosen from scene and mode.
    /// </summary>
    Window prevWindow;

    public static WaitingWindow Instance
    {
        get;
        private set;
    }

    protected override void OnInit()
    {
        // Guards against registering the handlers twice if OnInit runs again on the same instance.
        if (Instance == this)
            return;

        Instance = this;

        MatchManager.ChangeStateEvent += OnMatchManagerChangeState;
        NetworkManager.StartOperationEvent += OnStartOperation;
        NetworkManager.EndOperationEvent += OnEndOperation;
        SceneManager.sceneLoaded += OnSceneLoaded;
        WindowOpenedEvent += OnWindowOpened;

        SaveManager.SaveStartEvent += UpdateWindow;
        SaveManager.SaveEndEvent += UpdateWindow;
        SaveManager.LoadStartEvent += UpdateWindow;
        SaveManager.LoadEndEvent += UpdateWindow;

        // Applies the current match state at once, passing it as both the old and the new state,
        // then evaluates the panel.
        OnMatchManagerChangeState(ManagerBase<MatchManager>.Instance.MyState, ManagerBase<MatchManager>.Instance.MyState);
        UpdateWindow();
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        UpdateWindow();
    }

    /// <summary>
    /// The parameter shadows the field; once any other window becomes current, the remembered
    /// window is dropped, so closing the panel does not jump back past it.
    /// </summary>
    void OnWindowOpened(Window prevWindow)
    {
        if (Window.CurWindow != this)
        {
            if (this.prevWindow != null)
            {
                this.prevWindow = null;
            }
        }
    }

    void OnDestroy()
    {
        // Static events keep a reference to this object, so every handler is removed here.
        MatchManager.ChangeStateEvent -= OnMatchManagerChangeState;
        NetworkManager.StartOperationEvent -= OnStartOperation;
        NetworkManager.EndOperationEvent -= OnEndOperation;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        WindowOpenedEvent -= OnWindowOpened;

        SaveManager.SaveStartEvent -= UpdateWindow;
        SaveManager.SaveEndEvent -= UpdateWindow;
        SaveManager.LoadStartEvent -= UpdateWindow;
        SaveManager.LoadEndEvent -= UpdateWindow;
    }

    void OnChangeLoadingState()
    {
        prevWindow = null;

        UpdateWindow();
    }

    void OnMatchManagerChangeState(MatchManager.State prevState, MatchManager.State curState)
    {
        // Both arguments are ignored and the current state is read again; loading and Playing both
        // drop the remembered window, so the next close uses the scene-based fallback unless a new
        // one is recorded.
        if (ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.LoadingLevel || ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.LoadingMenu)
        {
            prevWindow = null;
        }
        else if (ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.Playing)
        {
            prevWindow = null;
        }

        UpdateWindow();
    }

    void OnStartOperation(NetworkOperation.ID operation)
    {
        UpdateWindow();
    }

    void OnEndOperation(NetworkOperation.ID operation, bool success)
    {
        UpdateWindow();
    }

    void UpdateWindow()
    {
        // Busy means any connecting or disconnecting flag, a level or menu load, or a save or load
        // in progress.
        if ((NetworkManager.Instance.Operation & connectingMask) != 0 || (NetworkManager.Instance.Operation & disconnectingMask) != 0 ||
            IsSceneLoading() ||
            ManagerBase<SaveManager>.Instance.IsLoading || ManagerBase<SaveManager>.Instance.IsSaving)
        {
            // Acts only on becoming busy; while the panel is already open, its text is not
            // changed.
            if (!IsOpened)
            {
                // During a scene load nothing is remembered, so the fallback decides the window
                // afterwards.
                if (!IsSceneLoading())
                    prevWindow = Window.CurWindow;

                // Text priority is save/load, then connecting, then scene loading; for example, a
                // connect during a save shows the sync text.
                if (ManagerBase<SaveManager>.Instance.IsLoading || ManagerBase<SaveManager>.Instance.IsSaving)
                {
                    Open("WaitingPanel/OperationSycnhText");
                }
                else if ((NetworkManager.Instance.Operation & connectingMask) != 0)
                {
                    Open("WaitingPanel/OperationConnectionText");
                }
                else if (ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.LoadingLevel || ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.LoadingMenu)
                {
                    Open("WaitingPanel/OperationLoadingText");
                }
            }
        }
        else
        {
            // Restores only when the panel is open, so events that arrive while idle and closed
            // change nothing.
            if (IsOpened)
            {
                if (prevWindow != null)
                {
                    prevWindow.Open();
                    // Cleared so a later wait does not restore this window again.
                    prevWindow = null;
                }
                else
                {
                    if (SceneManager.GetActiveScene().name == "Menu")
                    {
                        // Without a Photon connection, or in a friends mode while not in a room,
                        // the mode is reset to None, which leads to MenuWindow below.
                        if (PhotonNetwork.connectionState != ConnectionState.Connected ||
                           ((ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0 && !PhotonNetwork.inRoom))
                        {
                            ManagerBase<MatchSetupManager>.Instance.Mode = MatchSetupManager.GameMode.None;
                        }

                        // After the reset, None opens MenuWindow, either campaign mode opens
                        // CampaignWindow, and any other mode opens RoomWindow.
                        if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.None)
                        {
                            MenuWindow.Instance.Open();
                        }
                        else if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.OfflineCampaign || ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.OnlineCampaign)
                        {
                            CampaignWindow.Instance.Open();
                        }
                        else
                        {
                            RoomWindow.Instance.Open();
                        }
                    }
                    else
                    {
                        // Outside the Menu scene the fallback is always GameWindow.
                        GameWindow.Instance.Open();
                    }
                }
            }
        }
    }

    bool IsSceneLoading()
    {
        return ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.LoadingLevel || ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.LoadingMenu;
    }

    /// <summary>
    /// Sets and applies the localized term before opening, so the panel shows the right text as
    /// soon as it appears.
    /// </summary>
    void Open(string term)
    {
        operationLoc.SetTerm(term);
        operationLoc.OnLocalize(false);
        Open();
    }

    void OnDisabled()
    {

    }
}
