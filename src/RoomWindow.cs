/*
 * Runs the lobby screen of a Photon multiplayer room. It mirrors room and player custom properties
 * into input fields, labels and a list of player rows, and lets only the master client edit them.
 * OnInit registers the singleton, builds the dropdown options and subscribes to match state
 * changes. OnEnable reads the room's mode, VIP flag and selected level, then subscribes to
 * client-list updates; OnDisable destroys the rows and unsubscribes. The periodic Update refresh
 * and most editing handlers end in UpdateRoomUI, which reads every setting back from the room. The
 * selected level number and the lowest level every client may play are shared between handlers,
 * and together they force the room's level option down when some client cannot reach it.
 */
using I2.Loc;
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RoomWindow : Window
{
    /// <summary>
    /// Set in OnInit. OnEnable returns early for any other instance, so only the registered window
    /// reacts to enabling.
    /// </summary>
    public static RoomWindow Instance { get; private set; }

    [SerializeField]
    private float updateFrequency = 1f;
    [SerializeField]
    private GameObject playerRowPrefab;
    [SerializeField]
    private GameObject playersTable;

    [SerializeField]
    private InputField roomNameInputField;
    [SerializeField]
    private InputField roomPassInputField;
    [SerializeField]
    private InputField betInputField;
    [SerializeField]
    private InputField numberOfMatchesInputField;
    [SerializeField]
    private InputField roomMaxPlayersInputField;

    [SerializeField]
    private Text roomOwnerText;

    [SerializeField]
    private Button changeGameModeButton;
    [SerializeField]
    private Localize gameModeLoc;
    [SerializeField]
    private Button changeLevelButton;
    [SerializeField]
    private Button VIPRoomButton;
    [SerializeField]
    private Localize levelLoc;
    [SerializeField]
    private Button changeGuestFilterButton;

    [SerializeField]
    private GameObject readyButtonGO;
    [SerializeField]
    private GameObject notReadyButtonGO;

    [SerializeField]
    private LocalizationParamsManager guestFilterLocParams;

    [SerializeField]
    private Sprite switchOnSprite;
    [SerializeField]
    private Sprite switchOffSprite;

    [SerializeField]
    private SceneNamesContainer levelInfoContainer;

    /// <summary>
    /// Holds one row per client in Managers.Role.Clients. OnUpdateClientsList keeps it in sync, and
    /// OnDisable destroys every row.
    /// </summary>
    private List<PlayerRow> playerRowList = new List<PlayerRow>();
    /// <summary>
    /// Time accumulated since the last periodic refresh; reset to 0 each time it reaches
    /// updateFrequency.
    /// </summary>
    private float updateCooldown;

    private List<DropdownWindow.DropdownOption> gameModeOptions = new List<DropdownWindow.DropdownOption>();
    private List<DropdownWindow.DropdownOption> guestFilterOptions = new List<DropdownWindow.DropdownOption>();

    /// <summary>
    /// The minimum, over all clients, of MAX_ALLOWED_LEVEL or MAX_ALLOWED_LEVEL_ARENA depending on
    /// the room mode. It caps the level dropdown and the selected level.
    /// </summary>
    private int maxAllowedLevelNumber = 1;

    /// <summary>
    /// These terms serve both as localization keys and as game mode option values. UpdateGameMode
    /// compares gameModeLoc.Term against Arena to choose the mode, so the dropdown option values
    /// must equal these strings.
    /// </summary>
    private class GameModeTerms
    {
        public const string Arena = "GameModes/ArenaMode";
        public const string Campaign = "GameModes/CampaignMode";
    }

    /// <summary>
    /// These labels and icons are recoloured by InpuFieldsSettings to show whether the local player
    /// may edit each setting.
    /// </summary>
    [SerializeField]
    [Header("Настройка интерактивности полей ввода с учетом владельца комнаты")]
    private Text roomPassText;
    [SerializeField]
    private Text roomNameText;
    [SerializeField]
    private Text roomMaxPlayersText;
    [SerializeField]
    private Text betText;
    [SerializeField]
    private Text numberOfMatchesText;

    [SerializeField]
    private Image guestFilterEditIcon;
    [SerializeField]
    private Image gameModeEditIcon;
    [SerializeField]
    private Image gameLevelEditIcon;
    [SerializeField]
    private Image vipRoomSwitchIcon;

    /// <summary>
    /// Applied to editable controls for the master client; disabledColor marks controls the local
    /// player cannot change.
    /// </summary>
    [SerializeField]
    private Color enabledColor;
    [SerializeField]
    private Color disabledColor;

    /// <summary>
    /// Local copy of whether the VIP_ROOM room property exists. It is refreshed in OnEnable and
    /// UpdateRoomUI and flipped immediately by the switch handlers, so a second toggle before the
    /// next refresh sees the new state.
    /// </summary>
    private bool vipRoom;
    /// <summary>
    /// Numeric part of the room's level option. It is 0 for a random level or when the option is
    /// not found among the dropdown's level options.
    /// </summary>
    private int selectedLevelNumber;

    /// <summary>
    /// The Instance check means setup runs once per window instance, so the option lists and the
    /// event subscription are not duplicated if OnInit is called again.
    /// </summary>
    protected override void OnInit()
    {
        if (Instance != this)
        {
            Instance = this;
            // Campaign is added before Arena. Each option uses the GameModeTerms string as both
            // its value and its label term.
            gameModeOptions.Add(new DropdownWindow.DropdownOption("GameModes/CampaignMode", "GameModes/CampaignMode"));
            gameModeOptions.Add(new DropdownWindow.DropdownOption("GameModes/ArenaMode", "GameModes/ArenaMode"));

            // Builds one guest filter option per entry in Database.LevelsData. The option value is
            // the level number as an int (ChangeGuestFilter casts it back to int), the label is
            // the short term for "LevelN", and levelNumber is passed as a localization parameter.
            // For level 3, the value is 3 and the term comes from "Level3".
            Database.LevelsData.ForEach(levelData =>
            {
                var levelNum = new LocalizationParamsManager.ParamValue { Name = "levelNumber", Value = levelData.levelNumber.ToString() };
                guestFilterOptions.Add(
                    new DropdownWindow.DropdownOption(levelData.levelNumber, LevelNameConsts
                    .GetShortLevelTerm(string.Format("Level{0}", levelData.levelNumber)), levelNum));
            });

            // This subscription is removed only in OnDestroy, so the handler keeps running while
            // the window is hidden.
            MatchManager.ChangeStateEvent += OnLevelManagerChangeState;
        }
    }

    /// <summary>
    /// The client-list handler is also removed in OnDisable. Removing a C# event handler that is
    /// not attached does nothing, so the repeat is harmless.
    /// </summary>
    private void OnDestroy()
    {
        RoleManager.updateClientsListEvent -= OnUpdateClientsList;
        MatchManager.ChangeStateEvent -= OnLevelManagerChangeState;
    }

    /// <summary>
    /// Only the master client in a friends mode updates the level when the match enters
    /// NextMatchAttempt, so every player sees the upcoming match's level. Rooms set to a random
    /// level keep their random option and are not overwritten.
    /// </summary>
    private void OnLevelManagerChangeState(MatchManager.State prevState, MatchManager.State curState)
    {
        if (PhotonNetwork.isMasterClient &&
            curState == MatchManager.State.NextMatchAttempt &&
            (Managers.MatchSetup.Mode & MatchSetupManager.GameMode.FriendsMask) != 0)
        {
            if (LevelNameConsts.IsRandomLevel(NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION")))
            {
                return;
            }
            string nextLevelName = Managers.Match.GetNextLevelName();

            // Strips a trailing "_Source" so the name matches the dropdown option values; for
            // example, "Level4_Source" becomes "Level4".
            if (nextLevelName.EndsWith("_Source"))
            {
                nextLevelName = nextLevelName.Substring(0, nextLevelName.Length - "_Source".Length);
            }

            levelLoc.SetTerm(LevelNameConsts.GetShortLevelTerm(nextLevelName));
            // Writing the room property lets other clients pick up the new level on their next
            // UpdateRoomUI.
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION", nextLevelName);
        }
    }

    private void OnEnable()
    {
        if (Instance != this)
        {
            return;
        }

        // The room's GAME_MODE property is treated as authoritative, and the local match setup
        // mode is overwritten from it each time the window opens.
        MatchSetupManager.GameMode gameMode = NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE");
        Managers.MatchSetup.Mode = gameMode;

        vipRoom = NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "VIP_ROOM");

        // Searches the dropdown's level options for the room's stored level value. A value not in
        // that list leaves selectedLevelNumber at 0.
        var option = DropdownWindow.Instance.levelOptions.Find(x => (string)x.Option == NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION"));

        if (option != null)
        {
            var level = option.Option.ToString();
            if (!level.ToLower().Contains("random"))
            {
                // Takes the digits after the last 'l' in the lowercased name. For "Level12" the
                // last l is at index 4, so the substring is "12" and the level is 12.
                // Convert.ToInt32 throws if that tail is not numeric.
                selectedLevelNumber = Convert.ToInt32(level.Substring(level.ToLower().LastIndexOf("l") + 1));
            }
            else
            {
                selectedLevelNumber = 0;
            }
        }
        else
        {
            selectedLevelNumber = 0;
        }

        // Subscribes, then runs the handler once, so the rows exist before the first client-list
        // event arrives.
        RoleManager.updateClientsListEvent += OnUpdateClientsList;
        OnUpdateClientsList();
        UpdateRoomUI();
    }

    /// <summary>
    /// The local ready flag is cleared only when the player is no longer in a room and the managers
    /// still exist. The rows are then destroyed, so the next OnEnable rebuilds the table from
    /// scratch.
    /// </summary>
    private void OnDisable()
    {
        if (!PhotonNetwork.inRoom && Managers.IsExist)
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "READY_TO_START", null);
        }

        playerRowList.ForEach(x => Destroy(x.gameObject));
        playerRowList.Clear();
        RoleManager.updateClientsListEvent -= OnUpdateClientsList;
    }

    /// <summary>
    /// Reconciles the rows with Managers.Role.Clients in two passes: it first removes rows whose
    /// player is no longer a client, then adds rows for new clients. It then recomputes the level
    /// cap and lowers the selected level if a newly joined client cannot play it.
    /// </summary>
    private void OnUpdateClientsList()
    {
        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        PlayerRow staleRow = null;

        // Removes one stale row per pass and searches again, so the list is never modified while
        // Find is iterating over it.
        do
        {
            staleRow = playerRowList.Find(playerRow =>
                !Managers.Role.Clients.Any(client =>
                    client == playerRow.player));

            if (staleRow != null)
            {
                Destroy(staleRow.gameObject);
                playerRowList.Remove(staleRow);
            }
        }
        while (staleRow != null);

        Managers.Role.Clients.ForEach(client =>
        {
            if (playerRowList.Find(x => client == x.player) == null)
            {
                AddPlayerRow(client);
            }
        });

        // The cap is the smallest value among the clients; if clients allow levels 5, 3 and 7, the
        // cap is 3. The cast to int expects every client to carry the key for the current mode.
        maxAllowedLevelNumber = 0;
         
        if ((NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE") & MatchSetupManager.GameMode.ArenaMask) != 0)
        {
            maxAllowedLevelNumber = Managers.Role.Clients.Min(player => (int)player.CustomProperties["MAX_ALLOWED_LEVEL_ARENA"]);
        }
        else
        {
            maxAllowedLevelNumber = Managers.Role.Clients.Min(player => (int)player.CustomProperties["MAX_ALLOWED_LEVEL"]);
        }

        // With level 5 selected and a cap of 3, the selection drops to 3 on every client. Only the
        // master writes "Level3" to the room and posts the chat notice.
        if (selectedLevelNumber > maxAllowedLevelNumber)
        {
            selectedLevelNumber = maxAllowedLevelNumber;
            if (PhotonNetwork.isMasterClient)
            {
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION", "Level" + maxAllowedLevelNumber);
                // Level notices go to the first chat instance that is not the in-game chat.
                NewChat.Instances.Find(x => x.IsInGameChat == false).ReceiveLevelChangeMessage(maxAllowedLevelNumber);
            }
        }

        UpdateRoomUI();
    }

    /// <summary>
    /// Skips a player who already has a row. The new row is parented under playersTable and is
    /// ordered and refreshed later by UpdateRoomUI.
    /// </summary>
    private void AddPlayerRow(PhotonPlayer player)
    {
        if (!playerRowList.Any(x => x.player == player))
        {
            var playerRow = Instantiate(playerRowPrefab, playersTable.transform).GetComponent<PlayerRow>();
            playerRow.player = player;
            playerRowList.Add(playerRow);
        }
    }

    /// <summary>
    /// With updateFrequency 1 and frames of 0.4 s, the refresh fires on the third frame, at 1.2 s,
    /// and the timer restarts from 0. Escape leaves for the rooms list.
    /// </summary>
    private void Update()
    {
        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        updateCooldown += Time.deltaTime;
        if (updateCooldown >= updateFrequency)
        {
            updateCooldown = 0f;
            UpdateRoomUI();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackToRoomsList();
        }
    }

    /// <summary>
    /// Reads every room setting from properties on each call. Focused input fields are skipped so
    /// the periodic refresh does not overwrite what the player is typing.
    /// </summary>
    private void UpdateRoomUI()
    {
        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        // The null-conditional operator leaves the owner label empty when the master player cannot
        // be found.
        roomOwnerText.text = PhotonPlayer.Find(PhotonNetwork.room.MasterClientId)?.NickName;

        MatchSetupManager.GameMode roomGameMode = NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE");

        // Keeps GAME_MODE consistent with the bet. The master reapplies the mode through
        // UpdateGameMode when a Bet property exists but the mode is not FriendsArenaBet, or when
        // the mode is FriendsArenaBet but there is no bet.
        if (PhotonNetwork.isMasterClient && NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet") != (roomGameMode == MatchSetupManager.GameMode.FriendsArenaBet))
        {
            UpdateGameMode();
        }

        //change game mode button
        changeGameModeButton.interactable = PhotonNetwork.isMasterClient;

        // Any mode with a bit in ArenaMask shows the Arena label; every other mode shows Campaign.
        if ((roomGameMode & MatchSetupManager.GameMode.ArenaMask) != 0)
        {
            gameModeLoc.SetTerm(GameModeTerms.Arena);
        }
        else
        {
            gameModeLoc.SetTerm(GameModeTerms.Campaign);
        }

        //cancel all bets if needed

        bool canBet = Managers.Role.Clients.All(player => player.CustomProperties.ContainsKey("COINS"))
            && (roomGameMode & MatchSetupManager.GameMode.ArenaMask) != 0;

        // Betting requires an arena mode and a COINS property on every client. An existing bet is
        // cancelled when betting is impossible or when any client has fewer coins than the bet;
        // for example, a bet of 100 with one client holding 80 is cancelled.
        bool cancelBet = canBet && NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet") &&
            Managers.Role.Clients.Any(x => (int)x.CustomProperties["COINS"] < NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "Bet"));
        
        if (!canBet || cancelBet)
        {
            Managers.Money.CancelBet();
        }

        //bet input field
        if (!betInputField.isFocused)
        {
            // Without a Bet property, the field shows 0.
            if (NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet"))
            {
                betInputField.text = NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "Bet").ToString();
            }
            else
            {
                betInputField.text = "0";
            }
        }

        var level = NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION");
        // A missing level option leaves the current label unchanged.
        if (level != null)
        { 
            levelLoc.SetTerm(LevelNameConsts.GetShortLevelTerm(level));
        }

        if (!roomNameInputField.isFocused)
        {
            roomNameInputField.text = NetworkManager.Instance.GetDisplayedRoomName(PhotonNetwork.room);
        }

        if (!roomPassInputField.isFocused)
        {
            // Shows the plain-text copy from ROOM_PASS_TEXT, but only while the hashed ROOM_PASS
            // key exists; otherwise the field is blank.
            if (NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "ROOM_PASS"))
            {
                roomPassInputField.text = NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "ROOM_PASS_TEXT");
            }
            else
            {
                roomPassInputField.text = "";
            }
        }

        if (!roomMaxPlayersInputField.isFocused)
        {
            roomMaxPlayersInputField.text = PhotonNetwork.room.MaxPlayers.ToString();
        }

        if (!numberOfMatchesInputField.isFocused)
        {
            numberOfMatchesInputField.text = Managers.Match.NumberOfMatches.ToString();
        }



        // The guest filter is stored as an int and shown through a localization parameter.
        int guestFilter = NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "GUEST_FILTER");
        guestFilterLocParams.SetParameterValue("guestFilterValue", guestFilter.ToString(), true);        
        vipRoom = NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "VIP_ROOM");
        if (vipRoom)
        {
            vipRoomSwitchIcon.sprite = switchOnSprite;
        }
        else
        {
            vipRoomSwitchIcon.sprite = switchOffSprite;
        }

        // Ready state is expressed only by whether the key is present, so the two buttons swap
        // depending on that presence.
        bool readyToStart = PhotonNetwork.player.CustomProperties.ContainsKey("READY_TO_START");
        readyButtonGO.SetActive(!readyToStart);
        notReadyButtonGO.SetActive(readyToStart);

        // Uses canBet as computed above, so the bet field and its label follow the same rule that
        // cancels bets.
        InpuFieldsSettings(canBet);

        // Rows are sorted by player ID and their sibling indices set to match, so the table order
        // stays stable across refreshes and joins.
        playerRowList.Sort((row1, row2) => { return row1.player.ID.CompareTo(row2.player.ID); });
        playerRowList.ForEach(playerRow => playerRow.transform.SetSiblingIndex(playerRowList.IndexOf(playerRow)));
        playerRowList.ForEach(playerRow => playerRow.UpdateUI());
    }

    /// <summary>
    /// Only the master client may edit settings. The level is locked while a Bet property exists,
    /// and the bet can be edited only when canBet holds. The colours mirror this interactivity: for
    /// a non-master every control gets disabledColor.
    /// </summary>
    private void InpuFieldsSettings(bool canBet)
    {
		changeLevelButton.interactable = !NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet") && PhotonNetwork.isMasterClient;
        changeGameModeButton.interactable = PhotonNetwork.isMasterClient;
        changeGuestFilterButton.interactable = PhotonNetwork.isMasterClient;
        roomPassInputField.interactable = PhotonNetwork.isMasterClient;
        roomNameInputField.interactable = PhotonNetwork.isMasterClient;
        roomMaxPlayersInputField.interactable = PhotonNetwork.isMasterClient;
        betInputField.interactable = canBet && PhotonNetwork.isMasterClient;
        numberOfMatchesInputField.interactable = PhotonNetwork.isMasterClient;
        VIPRoomButton.interactable = PhotonNetwork.isMasterClient;

        if (PhotonNetwork.isMasterClient)
        {
            if (NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet"))
            {
                gameLevelEditIcon.color = disabledColor;
            }
            else
            {
                gameLevelEditIcon.color = enabledColor;
            }
            gameModeEditIcon.color = enabledColor;
            guestFilterEditIcon.color = enabledColor;
            vipRoomSwitchIcon.color = enabledColor;
            roomPassText.color = enabledColor;
            roomNameText.color = enabledColor;
            roomMaxPlayersText.color = enabledColor;
            if (canBet)
            {
                betText.color = enabledColor;
            }
            else
            {
                betText.color = disabledColor;
            }
            
            numberOfMatchesText.color = enabledColor;
        }
        else
        {
            gameLevelEditIcon.color = disabledColor;
            gameModeEditIcon.color = disabledColor;
            guestFilterEditIcon.color = disabledColor;
            vipRoomSwitchIcon.color = disabledColor;
            roomPassText.color = disabledColor;
            roomNameText.color = disabledColor;
            roomMaxPlayersText.color = disabledColor;
            betText.color = disabledColor;
            numberOfMatchesText.color = disabledColor;
        }

    }

    /// <summary>
    /// Resets the local mode, opens the rooms list, clears the ready flag and CURRENT_ROOM_SKILL by
    /// writing null, and cancels the bet. Writing null is how this class clears player keys whose
    /// presence carries meaning.
    /// </summary>
    public void BackToRoomsList()
    {
        Managers.MatchSetup.Mode = MatchSetupManager.GameMode.None;
        RoomsListWindow.Instance.Open();
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "READY_TO_START", null);
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "CURRENT_ROOM_SKILL", null);
        Managers.Money.CancelBet();
    }

    /// <summary>
    /// Toggles whether READY_TO_START is present on the local player. The buttons are switched
    /// right away from the computed new state instead of waiting for UpdateRoomUI. Turning ready on
    /// with fewer than two clients still sets the flag, and also posts a chat reminder.
    /// </summary>
    public void SwitchReady()
    {
        bool readyToStart = PhotonNetwork.player.CustomProperties.ContainsKey("READY_TO_START");

        if (!readyToStart)
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "READY_TO_START", true);
        }
        else
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "READY_TO_START", null);
        }

        readyToStart = !readyToStart;

        if (Managers.Role.Clients.Count < 2 && readyToStart)
        {
            NewChat.Instances.Find(x => x.IsInGameChat == false).ReceiveMinimumTwoPlayersMessage();
        }

        readyButtonGO.SetActive(!readyToStart);
        notReadyButtonGO.SetActive(readyToStart);
    }

    /// <summary>
    /// A player whose PURCHASED_PREMIUM is None gets the premium prompt and nothing changes. VIP
    /// and a password exclude each other: enabling VIP clears any password, and ChangeRoomPass
    /// turns VIP off when a password is set.
    /// </summary>
    public void SwitchVIPRoomMode()
    {
        if ((PremiumType)PhotonNetwork.player.CustomProperties["PURCHASED_PREMIUM"] == PremiumType.None)
        {
            NeedPremiumWindow.Instance.Open();
            return;
        }

        if (vipRoom)
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "VIP_ROOM", null);
            vipRoom = false;
        }
        else
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "VIP_ROOM", true);
            vipRoom = true;

            //clear pass if was set
            if (!string.IsNullOrEmpty(roomPassInputField.text))
            {
                roomPassInputField.text = null;
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "ROOM_PASS", null);
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "ROOM_PASS_TEXT", null);
            }
        }

        UpdateRoomUI();
    }

    /// <summary>
    /// Preselects Campaign only for FriendsCampaign and Arena for every other mode. The callback
    /// sets the label term first because UpdateGameMode reads gameModeLoc.Term to decide the mode;
    /// picking the already selected option only relabels.
    /// </summary>
    public void ChangeGameMode()
    {
        DropdownWindow.DropdownOption curOption;
        if (NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE") == MatchSetupManager.GameMode.FriendsCampaign)
        {
            curOption = gameModeOptions.Find(x => (string)x.Option == GameModeTerms.Campaign);
        }
        else
        {
            curOption = gameModeOptions.Find(x => (string)x.Option == GameModeTerms.Arena);
        }

        DropdownWindow.Instance.OpenGeneric("DropdownTitles/ChooseGameModeDropdownTitle", curOption, gameModeOptions, choosedOption =>
        {
            gameModeLoc.SetTerm((string)choosedOption.Option);

            // Both options come from the same gameModeOptions list, so reference comparison tells
            // whether the choice changed.
            if (curOption != choosedOption)
            {
                UpdateGameMode();
            }
        }
        );
    }

    /// <summary>
    /// Runs on the master client only. Arena with an existing bet becomes FriendsArenaBet and
    /// forces RandomLevel; Arena without a bet becomes FriendsArena; anything else becomes
    /// FriendsCampaign. The non-bet modes cancel the bet. Afterwards the level cap is recomputed
    /// for the new mode and the chat is notified.
    /// </summary>
    private void UpdateGameMode()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (gameModeLoc.Term == GameModeTerms.Arena)
        {
            if (NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet"))
            {
                Managers.MatchSetup.friendsGameModeOption = MatchSetupManager.GameMode.FriendsArenaBet;

                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "GAME_MODE", MatchSetupManager.GameMode.FriendsArenaBet);

                levelLoc.SetTerm(LevelNameConsts.GetShortLevelTerm("RandomLevel"));
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION", "RandomLevel");
            }
            else
            {
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "GAME_MODE", MatchSetupManager.GameMode.FriendsArena);

                Managers.Money.CancelBet();

                Managers.MatchSetup.friendsGameModeOption = MatchSetupManager.GameMode.FriendsArena;
            }
        }
        else
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "GAME_MODE", MatchSetupManager.GameMode.FriendsCampaign);

            Managers.Money.CancelBet();

            Managers.MatchSetup.friendsGameModeOption = MatchSetupManager.GameMode.FriendsCampaign;
        }
        UpdateMaxAllowedLevel();
        NewChat.Instances.Find(x => x.IsInGameChat == false).GameModeUpdate();
    }

    /// <summary>
    /// Uses the same cap rule as OnUpdateClientsList, reading the key that matches the mode just
    /// written. It is called from UpdateGameMode, which has already returned for non-master
    /// clients, and it ends with a full UI refresh.
    /// </summary>
    private void UpdateMaxAllowedLevel()
    {
        maxAllowedLevelNumber = 0;

        if ((NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE") & MatchSetupManager.GameMode.ArenaMask) != 0)
        {
            maxAllowedLevelNumber = Managers.Role.Clients.Min(player => (int)player.CustomProperties["MAX_ALLOWED_LEVEL_ARENA"]);
        }
        else
        {
            maxAllowedLevelNumber = Managers.Role.Clients.Min(player => (int)player.CustomProperties["MAX_ALLOWED_LEVEL"]);
        }

        if (selectedLevelNumber > maxAllowedLevelNumber)
        {

            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION", "Level" + maxAllowedLevelNumber);
            selectedLevelNumber = maxAllowedLevelNumber;

            if (PhotonNetwork.isMasterClient)
            {
                NewChat.Instances.Find(x => x.IsInGameChat == false).ReceiveLevelChangeMessage(maxAllowedLevelNumber);
            }
        }
        UpdateRoomUI();
    }

    /// <summary>
    /// The dropdown is limited by maxAllowedLevelNumber. The chosen string is written to the room
    /// and parsed as in OnEnable: "Level7" gives 7, and any name containing "random" gives 0.
    /// </summary>
    public void ChangeLevel()
    {
        var curOption = DropdownWindow.Instance.levelOptions.Find(x => (string)x.Option == NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION"));

        DropdownWindow.Instance.OpenLevels(curOption, maxAllowedLevelNumber, choosedOption =>
        {
            levelLoc.SetTerm(LevelNameConsts.GetShortLevelTerm((string)choosedOption.Option));
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION", choosedOption.Option);
            if (!((string)choosedOption.Option).ToLower().Contains("random"))
            {
                selectedLevelNumber = Convert.ToInt32(((string)choosedOption.Option).Substring(((string)choosedOption.Option).ToLower().LastIndexOf("l") + 1));
            }
            else
            {
                selectedLevelNumber = 0;
            }
        });
    }

    /// <summary>
    /// The typed bet is clamped first to the smallest COINS value among players, then to MaxVipBet
    /// or MaxBet. For example, typing 500 with the poorest player at 300 and MaxBet at 200 gives
    /// 200. Text that does not parse leaves the bet at 0.
    /// </summary>
    public void EnterBet()
    {
        int oldBet = 0;

        if (NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet"))
        {
            oldBet = NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "Bet");
        }

        int newBet = 0;
        if (!string.IsNullOrEmpty(betInputField.text))
        {
            int.TryParse(betInputField.text, out newBet);
        }

        int roomMinAvailableBet = Managers.Role.Players.Min(x => (int)x.CustomProperties["COINS"]);
        
        newBet = Mathf.Clamp(newBet, 0, roomMinAvailableBet);

        if (NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "VIP_ROOM"))
        {
            newBet = Mathf.Clamp(newBet, 0, Managers.Money.MaxVipBet);
        }
        else
        {
            newBet = Mathf.Clamp(newBet, 0, Managers.Money.MaxBet);
        }

        Managers.Money.MakeBet(newBet);

        // Only a raise resets the ready flag of every non-master player and announces the bet. It
        // then reruns UpdateGameMode, which picks FriendsArenaBet when the room has a Bet
        // property.
        if (oldBet < newBet)
        {
            foreach (var player in Managers.Role.Players)
            {
                if (!player.IsMasterClient && player.CustomProperties.ContainsKey("READY_TO_START"))
                {
                    NetworkManager.Instance.SetCustomProperty(player, "READY_TO_START", null);
                }
            }

            NewChat.Instances.Find(x => x.IsInGameChat == false).ReceiveMakeBetMessage(newBet);

            UpdateGameMode();
            UpdateRoomUI();
        }
    }

    /// <summary>
    /// The lower bound is the current player count, but never below 2, and the upper bound is
    /// NetworkManager.Instance.MaxPlayers. Text that is not a byte, such as "300" or letters, falls
    /// back to the room's current maximum. With 3 players present, typing 1 gives 3.
    /// </summary>
    public void ChangeMaxPlayers()
    {
        int minMaxPlayers = Mathf.Max(PhotonNetwork.room.PlayerCount, 2);

        int newMaxPlayers = 0;
        try
        {
            newMaxPlayers = Convert.ToByte(roomMaxPlayersInputField.text);
        }
        catch
        {
            newMaxPlayers = PhotonNetwork.room.MaxPlayers;
        }

        newMaxPlayers = Mathf.Clamp(newMaxPlayers, minMaxPlayers, NetworkManager.Instance.MaxPlayers);

        PhotonNetwork.room.MaxPlayers = newMaxPlayers;

        UpdateRoomUI();
    }

    /// <summary>
    /// Builds the room id text, for example "(ID 42)" for ROOM_ID 42, and passes it with the field
    /// text to CutIdFromRoomNameInputField when the master selects the name field.
    /// </summary>
    public void OnSelectRoomName()
    {
        if (PhotonNetwork.isMasterClient)
        {
            var id = string.Format("(ID {0})", NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "ROOM_ID"));

            // fix for windows edit
            roomNameInputField.text = Managers.MatchSetup.CutIdFromRoomNameInputField(roomNameInputField.text, id);
        }
    }

    /// <summary>
    /// Rebuilds the name from the typed text and ROOM_ID through CreateFriendsRoomName, publishes
    /// it as the displayed room name, then refreshes the UI.
    /// </summary>
    public void ChangeRoomName()
    {
        if (PhotonNetwork.isMasterClient)
        {
            var id = NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "ROOM_ID");
            roomNameInputField.text = Managers.MatchSetup.CreateFriendsRoomName(roomNameInputField.text, id);

            NetworkManager.Instance.SetDisplayedRoomName(roomNameInputField.text);
            UpdateRoomUI();
        }
    }

    /// <summary>
    /// For a non-empty password, the master stores a hash salted with ROOM_ID in ROOM_PASS and the
    /// plain text in ROOM_PASS_TEXT for display, and VIP is switched off. An empty field makes the
    /// master clear both keys.
    /// </summary>
    public void ChangeRoomPass()
    {
        if (!string.IsNullOrEmpty(roomPassInputField.text))
        {
            if (PhotonNetwork.isMasterClient)
            {
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "ROOM_PASS", NetworkManager.Instance.HashRoomPass(NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "ROOM_ID"), roomPassInputField.text));
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "ROOM_PASS_TEXT", roomPassInputField.text);
            }

            if (vipRoom)
            {
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "VIP_ROOM", null);
                vipRoom = false;
            }
        }
        else if (PhotonNetwork.isMasterClient)
        {
            //clearing pass
            roomPassInputField.text = null;
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "ROOM_PASS", null);
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "ROOM_PASS_TEXT", null);
        }

        UpdateRoomUI();
    }

    /// <summary>
    /// The count is clamped to the range 1 to MaxNumberOfMatches, and non-numeric text falls back
    /// to 1, so typing 0 gives 1. Only the master applies the value; the field is reloaded from
    /// Managers.Match.NumberOfMatches on the next refresh while it is unfocused.
    /// </summary>
    public void ChangeMatchesCount()
    {
        int maxMatchesNumber = Managers.MatchSetup.MaxNumberOfMatches;

        int numberOfMatches = 0; 

        try
        {
            numberOfMatches = Mathf.Clamp(Convert.ToInt32(numberOfMatchesInputField.text), 1, maxMatchesNumber);
        }
        catch
        {
            numberOfMatches = 1;
        }

        if (PhotonNetwork.isMasterClient)
        {
            Managers.Match.NumberOfMatches = numberOfMatches;
        }
    }

    /// <summary>
    /// Option values are the int level numbers built in OnInit. When GUEST_FILTER matches no
    /// option, Find returns null and no option is preselected. The choice is written to the room
    /// property, to the local setup option and to the label parameter.
    /// </summary>
    public void ChangeGuestFilter()
    {
        int curGuestFilter = NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "GUEST_FILTER");
        var curOption = guestFilterOptions.Find(x => (int)x.Option == curGuestFilter);

        DropdownWindow.Instance.OpenGeneric("DropdownTitles/GuestFilterDropdownTitle", curOption, guestFilterOptions, choosedOption =>
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "GUEST_FILTER", choosedOption.Option);
            Managers.MatchSetup.FriendsGuestFilterOption = (int)choosedOption.Option;
            guestFilterLocParams.SetParameterValue("guestFilterValue", choosedOption.Option.ToString(), true);
        }, true);
    }
}
