/*
 * Turns mouse and keyboard input during a match into ball rotation, shooting, shot power, zoom,
 * the chat field, the players panel and the pause menu, all polled in Update. Five flags decide
 * which inputs act: aiming input runs only while power charging, chat, players panel, match end
 * and observing mode are all off. Match-state, player-role and sticker events set matchEnd,
 * observingMode or close the chat, and OnDisable clears the other three flags. ShowCursor locks
 * and hides the cursor while aiming and frees it for chat, the panel, match end or observing.
 */
using Telranex;
using UnityEngine;
using UnityEngine.UI;
using Input = UnityEngine.Input;


public class GameWindow : Window {
    
    [SerializeField] ShootButton shootButton;
    [SerializeField] InputField textMessageInputField;
    [SerializeField] Button stickerButton;
    

    [SerializeField] PlayersPanel playersPanel;
    [SerializeField] GameObject controlsPanel;

    /// <summary>
    /// Set by a right-button press and cleared only on its release; while true, vertical mouse
    /// motion feeds shot power instead of rotating or shooting.
    /// </summary>
    bool powerButtonPresed;
    bool chatIsActive;
    bool playersPanelActive;
    bool matchEnd;
    bool observingMode;

    /// <summary>
    /// Reference DPI that the device DPI is scaled against, so mouse rotation feels similar across
    /// screens.
    /// </summary>
    private const float defaultDPI = 96f;
    private float curDeviceDPI;
    private float dpiMulty;
    
    float rotateSensitivity = 1f;

    public static GameWindow Instance { get; private set; }
    
    protected override void OnInit() {
        // A repeated OnInit on the same instance returns here, so the static events are not
        // subscribed twice.
        if ( Instance == this ) {
            return;
        }
        Instance = this;
        // Averaging with 96 softens the correction: Screen.dpi 192 gives 144 and dpiMulty 96/144 ≈
        // 0.67, while Screen.dpi 0 (unknown) gives 48 and dpiMulty 2.
        curDeviceDPI = ( Screen.dpi + defaultDPI ) / 2;
        dpiMulty = defaultDPI / curDeviceDPI;

        MatchManager.ChangeStateEvent += OnChangeMatchState;
        StickerButton.sendStickerEvent += OnSendSticker;
        RoleManager.ChangePlayerRoleEvent += OnChangePlayerRole;
    }

    private void Update() {
        if ( !playersPanelActive && !matchEnd && !powerButtonPresed && !chatIsActive && !observingMode ) {
            OnMouseMove();
        }
        // Holding the left button calls Shoot on every frame it stays down.
        if ( Input.GetMouseButton( 0 ) && !playersPanelActive && !matchEnd && !powerButtonPresed && !chatIsActive && !observingMode ) {
            chatIsActive = false;
            shootButton.Shoot();
        }
        // Because powerButtonPresed is part of the test, this block keeps running every frame
        // after the press until the release below.
        if ( Input.GetMouseButtonDown( 1 ) || powerButtonPresed ) {
            if ( !playersPanelActive && !matchEnd && !chatIsActive && !observingMode ) {
                chatIsActive = false;
                if ( !powerButtonPresed ) {
                    powerButtonPresed = true;
                }
                // Power change per frame is the Mouse Y axis times the sensitivity, e.g. axis 0.5
                // with sensitivity 2 adds 1.
                shootButton.IncPower( Input.GetAxis( "Mouse Y" ) * SettingsManager.Instance.powerIncreasingSensitivity );
            }
        }
        if ( Input.GetMouseButtonUp( 1 ) && powerButtonPresed ) {
            powerButtonPresed = false;
        }
        
        // Return toggles chat outside the offline campaign: when chat is open it closes the field
        // and sends the text, otherwise it opens the field.
        if ( Input.GetKeyDown( KeyCode.Return ) && MatchSetupManager.Instance.Mode != MatchSetupManager.GameMode.OfflineCampaign ) {
            if ( chatIsActive ) {
                chatIsActive = false;
                textMessageInputField.DeactivateInputField();
                textMessageInputField.gameObject.SetActive( false );
                stickerButton.gameObject.SetActive( false );
                if ( Cursor.visible && !matchEnd && !observingMode ) {
                    ShowCursor( false );
                }
                NewChat newChat = NewChat.Instances.Find( x => x.IsInGameChat );
                if ( newChat.StickerPanelIsActive ) {
                    // The sticker panel is closed before sending so it does not stay open over the
                    // game view.
                    newChat.OpenOrCloseStickerPanel();
                }
                newChat.SendInputFieldText();
            } else {
                chatIsActive = true;
                textMessageInputField.gameObject.SetActive( true );
                stickerButton.gameObject.SetActive( true );
                textMessageInputField.ActivateInputField();
                NewChat.Instances.Find( x => x.IsInGameChat ).MakeAllOpaqueInstantly();
                if ( !Cursor.visible && !matchEnd && !observingMode ) {
                    ShowCursor( true );
                }
            }
        }
        
        // Including playersPanelActive keeps this running every frame while Tab is held, so the
        // panel is reopened if something else deactivated it.
        if ( Input.GetKeyDown( KeyCode.Tab ) || playersPanelActive ) {
            if ( MatchSetupManager.Instance.Mode != MatchSetupManager.GameMode.OfflineCampaign ) {
                if ( !playersPanelActive ) {
                    playersPanelActive = true;
                }
                if ( !playersPanel.gameObject.activeSelf ) {
                    playersPanel.ChangeActiveState();
                }
                if ( !Cursor.visible && !matchEnd && !observingMode ) {
                    ShowCursor( true );
                }
            }
        }
        
        // Releasing Tab hides the panel and relocks the cursor unless the match has ended or the
        // player is observing.
        if ( Input.GetKeyUp( KeyCode.Tab ) && MatchSetupManager.Instance.Mode != MatchSetupManager.GameMode.OfflineCampaign ) {
            if ( playersPanelActive ) {
                playersPanelActive = false;
            }
            if ( playersPanel.gameObject.activeSelf ) {
                playersPanel.ChangeActiveState();
            }
            if ( Cursor.visible && !matchEnd && !observingMode ) {
                ShowCursor( false );
            }
        }
        
        // Scrolling up sends a negative zoom delta and scrolling down a positive one, scaled by
        // frame time: sensitivity 10 at 60 fps gives about ∓0.17 per frame.
        if ( Input.mouseScrollDelta.y > 0 ) {
            Telranex.Input.FireSendZoomDelta( SettingsManager.Instance.zoomIncreasingSensitivity * Time.deltaTime * -1 );
        }

        if ( Input.mouseScrollDelta.y < 0 ) {
            Telranex.Input.FireSendZoomDelta( SettingsManager.Instance.zoomIncreasingSensitivity * Time.deltaTime );
        }
        
        // This check runs before the next one and does not change chatIsActive, so Escape with
        // chat open only closes the chat and does not open the pause menu.
        if ( Input.GetKeyDown( KeyCode.Escape ) && MatchManager.Instance.MyState != MatchManager.State.NextMatchAttempt && !chatIsActive ) {
            PauseMenuWindow.Instance.Open();
        }

        if ( Input.GetKeyDown( KeyCode.Escape ) && MatchManager.Instance.MyState != MatchManager.State.NextMatchAttempt && chatIsActive ) {
            chatIsActive = false;
            textMessageInputField.DeactivateInputField();
            // Escape discards the typed text, unlike Return, which sends it.
            textMessageInputField.text = "";
            textMessageInputField.gameObject.SetActive( false );
            stickerButton.gameObject.SetActive( false );
            ShowCursor( false );
            NewChat newChat = NewChat.Instances.Find( x => x.IsInGameChat );
            if ( newChat.StickerPanelIsActive ) {
                newChat.OpenOrCloseStickerPanel();
            }
            newChat.StartShowChatMessageWaitingCoroutine();
        }
    }

    public void OnMouseMove() {
        
        // Displacement is axis × sensitivity × curPPIMulty × dpiMulty, e.g. Mouse X 0.2,
        // HorSensitivity 5 and multy 0.5 give 0.5, which becomes −0.5 by default.
        float multy = SettingsManager.Instance.curPPIMulty * dpiMulty;
        Vector2 cameraRelDisplacement = new Vector2( Input.GetAxis( "Mouse X" ) * SettingsManager.Instance.HorSensitivity, Input.GetAxis( "Mouse Y" ) * SettingsManager.Instance.VertSensitivity ) * multy;
        // x is negated unless invertRotation is on; y is kept unless invertVertRotation is on.
        int invertValue = SettingsManager.Instance.invertRotation ? 1 : -1;
        cameraRelDisplacement = new Vector2( invertValue * cameraRelDisplacement.x, (SettingsManager.Instance.invertVertRotation ? -1 : 1) * cameraRelDisplacement.y );

        // Any mouse movement closes a players panel that is still showing.
        if ( playersPanel.gameObject.activeSelf && cameraRelDisplacement != Vector2.zero ) {
            playersPanel.ChangeActiveState();
        }
        
        Telranex.Input.FireTouchRotateBall( cameraRelDisplacement );
    }

    /// <summary>
    /// A sticker sent while playing closes the chat field the same way Escape does.
    /// </summary>
    private void OnSendSticker() {
        if ( MatchManager.Instance.MyState == MatchManager.State.Playing ) {
            chatIsActive = false;
            textMessageInputField.DeactivateInputField();
            textMessageInputField.text = "";
            textMessageInputField.gameObject.SetActive( false );
            stickerButton.gameObject.SetActive( false );
            ShowCursor( false );
        }
    }

    private void OnEnable() {
        if ( !matchEnd && !observingMode ) {
            ShowCursor( false );
        }
        
        // The controls hint appears only on level 1 while that level is not yet passed.
        if ( GameProgressManager.Instance.CurLevelData.levelNumber == 1 && !GameProgressManager.Instance.CurLevelPassState.IsLevelPassed ) {
            controlsPanel.gameObject.SetActive( true );
        }
    }

    /// <summary>
    /// matchEnd and observingMode are kept because they follow match and role events; the other
    /// flags are cleared so the next enable starts with no charging, chat or panel.
    /// </summary>
    private void OnDisable() {
        ShowCursor( true );
        powerButtonPresed = false;
        chatIsActive = false;
        playersPanelActive = false;
    }
    
    private void OnDestroy() {
        MatchManager.ChangeStateEvent -= OnChangeMatchState;
        StickerButton.sendStickerEvent -= OnSendSticker;
        RoleManager.ChangePlayerRoleEvent -= OnChangePlayerRole;
    }

    private void OnChangeMatchState( MatchManager.State prevState, MatchManager.State curState ) {
        // The current state is read from MatchManager rather than from the curState argument;
        // states other than these two leave matchEnd and the cursor unchanged.
        if ( MatchManager.Instance.MyState == MatchManager.State.Playing ) {
            matchEnd = false;
            ShowCursor( false );
        } else if ( MatchManager.Instance.MyState == MatchManager.State.NextMatchAttempt ) {
            matchEnd = true;
            ShowCursor( true );
        }
    }

    private void OnChangePlayerRole( RoleManager.PlayerRole playerRole ) {
        // Roles other than these two leave observingMode and the cursor unchanged.
        if ( playerRole == RoleManager.PlayerRole.Playing ) {
            observingMode = false;
            ShowCursor( false );
        } else if ( playerRole == RoleManager.PlayerRole.Observing ) {
            observingMode = true;
            ShowCursor( true );
        }
    }

    private void ShowCursor(bool visible) {
        // The cursor is locked whenever it is hidden and unlocked whenever it is shown, so the two
        // never disagree.
        Cursor.lockState = visible ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = visible;
    }

    /// <summary>
    /// Only clears the flag; the panel object and the cursor are left as they are.
    /// </summary>
    public void DisablePlayersPanel() {
        playersPanelActive = false;
    }
}
