/*
 * Keeps a live, filtered list of rooms in the "Friends" lobby and creates new rooms there.
 * Enabling the window joins that lobby, leaving a joined room first. A successful join subscribes
 * to room-list and master-switch events, and Update also refreshes on a timer. UpdateRoomsList
 * copies PhotonNetwork.GetRoomList into filteredRooms, narrows it through a chain of filters, then
 * matches pooled RoomRow objects to rooms by displayed room name. Each toggle's on/off state is
 * stored only as its button sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Telranex.Network;
using I2.Loc;

public class RoomsListWindow : Window
{
	/// <summary>
	/// These terms serve three roles: dropdown option values, the Localize term and the keys
	/// UpdateRoomsList compares against, so all three must stay identical strings.
	/// </summary>
	class GameModeFilterTerms
	{
		public const string AllModes = "GameModes/AllModes";
		public const string Campaign = "GameModes/CampaignMode";
		public const string Arena = "GameModes/ArenaMode";
		public const string ArenaBet = "GameModes/ArenaBetMode";
		
		/// <summary>
		/// List order is the order shown in the game-mode dropdown.
		/// </summary>
		public readonly static List<string> terms = new List<string>
		{
			AllModes,
			Campaign,
			Arena,
			ArenaBet
		};
	}
	
	/// <summary>
	/// Set in OnInit; OnEnable does nothing until Instance refers to this window.
	/// </summary>
	public static RoomsListWindow Instance { get; private set; }

	/// <summary>
	/// Seconds between timed refreshes, e.g. 2 at 60 fps gives a refresh about every 120 frames.
	/// </summary>
	[SerializeField] float updateFrequency = 2f;
	[SerializeField] GameObject roomRowPrefab;
	[SerializeField] GameObject roomsTable;

	[SerializeField] Button hideFilledRoomsButton;
	[SerializeField] Button switchVIPRoomsButton;
	[SerializeField] Button hidePassedRoomsButton;
	[SerializeField] InputField roomSearchInputField;
	[SerializeField] InputField roomNameInputField;
	[SerializeField] InputField roomPassInputField;
	[SerializeField] Button cancelSearchButton;
	[SerializeField] Button startSearchButton;
	[SerializeField] Sprite switchOnSprite;
	[SerializeField] Sprite switchOffSprite;
	[SerializeField] Localize filterGameModeLoc;
	[SerializeField] GameObject onlyVIPText;
	[SerializeField] GameObject hideVIPText;

	float updateCooldown;

	bool isSearching;
	/// <summary>
	/// Set in OnEnable from the premium purchase state; it decides which way the VIP filter cuts.
	/// </summary>
	bool haveVip;
	bool vipFilter;
	/// <summary>
	/// Becomes true after the first non-empty room list and is never reset here, so the version
	/// check runs once per window instance.
	/// </summary>
	bool gameVersionIsChecked;

	/// <summary>
	/// Reused on every refresh and also handed to GenerateFriendsRoomId when creating a room.
	/// </summary>
	List<RoomInfo> filteredRooms = new List<RoomInfo>();
	/// <summary>
	/// Row pool: rows are hidden and reused, never destroyed.
	/// </summary>
	List<RoomRow> roomRowList = new List<RoomRow>();
	List<DropdownWindow.DropdownOption> filterGameModeOptions = new List<DropdownWindow.DropdownOption>();

	protected override void OnInit()
	{
		// Stops a repeat init from adding a second copy of every dropdown option.
		if (Instance == this)
			return;
		Instance = this;
		GameModeFilterTerms.terms.ForEach(term =>
		{
			DropdownWindow.DropdownOption option = new DropdownWindow.DropdownOption(term, term);
			filterGameModeOptions.Add(option);
		});
		filterGameModeLoc.SetTerm(GameModeFilterTerms.AllModes);
		// SwitchSearching also calls UpdateRoomsList, so the first refresh happens here.
		SwitchSearching(false);
	}

	void OnReceiveRoomListUpdate()
	{
		UpdateRoomsList();
	}

	void OnMasterSwitched(PhotonPlayer masterClient)
	{
		UpdateRoomsList();
	}

	void OnEnable()
	{
		if (Instance != this)
			return;
		// If leaving the current room fails, the lobby is not joined at all.
		if (PhotonNetwork.connectionStateDetailed == ClientState.Joined)
			NetworkManager.Instance.LeftRoom(lefted =>
			{
				if (lefted)
					MatchSetupManager.Instance.JoinFriendsLobby(onJoinLobbyResult: OnJoinLobby);
			});
		else
			MatchSetupManager.Instance.JoinFriendsLobby(onJoinLobbyResult: OnJoinLobby);

		if (IAPManager.Instance.PurchasedPremium != PremiumType.None)
		{
			onlyVIPText.SetActive(true);
			hideVIPText.SetActive(false);
			haveVip = true;
		}
		else
		{
			onlyVIPText.SetActive(false);
			hideVIPText.SetActive(true);
			haveVip = false;
		}	
	}

	void OnSwitchMultiplayer(bool success)
	{
		// Skips the join when one is already in progress, so no second lobby join is requested.
		if (IsOpened && success && NetworkManager.Instance.Operation != NetworkOperation.ID.JoinLobby)
			NetworkManager.Instance.JoinLobby("Friends", OnJoinLobby);
	}

	void OnJoinLobby(bool success)
	{
		if (success)
		{
			UpdateRoomsList();
			// Removing before adding keeps exactly one subscription even when OnJoinLobby runs
			// more than once.
			NetworkManager.ReceiveRoomListUpdateEvent -= OnReceiveRoomListUpdate;
			NetworkManager.ReceiveRoomListUpdateEvent += OnReceiveRoomListUpdate;
			NetworkManager.MasterSwitchedEvent -= OnMasterSwitched;
			NetworkManager.MasterSwitchedEvent += OnMasterSwitched;
		}
	}

	void OnDisable()
	{
		// Closing the window clears any search, so it reopens with the full list.
		if (!string.IsNullOrEmpty(roomSearchInputField.text))
		{
			SwitchSearching(false);
			roomSearchInputField.text = null;
		}
		// Rows stay in roomRowList for reuse by the next refresh.
		roomRowList.ForEach(x => x.gameObject.SetActive(false));
		NetworkManager.ReceiveRoomListUpdateEvent -= OnReceiveRoomListUpdate;
		NetworkManager.MasterSwitchedEvent -= OnMasterSwitched;
	}

	void Update()
	{
		// Runs even before the lobby is joined; refreshes then work on whatever room list Photon
		// holds.
		updateCooldown += Time.deltaTime;
		if (updateCooldown >= updateFrequency)
		{
			updateCooldown = 0;
			UpdateRoomsList();
		}
	}

	public void SwitchSearching(bool state)
	{
		cancelSearchButton.gameObject.SetActive(state);
		startSearchButton.gameObject.SetActive(!state);
		isSearching = state;
		UpdateRoomsList();
	}

	public void PressHideFilledRoomsToggle()
	{
		// Flipping the sprite is the toggle; UpdateRoomsList reads the state by comparing against
		// switchOnSprite.
		if (hideFilledRoomsButton.image.sprite == switchOnSprite)
			hideFilledRoomsButton.image.sprite = switchOffSprite;
		else
			hideFilledRoomsButton.image.sprite = switchOnSprite;
		UpdateRoomsList();
	}

	public void PressHideInGameRoomsToggle()
	{
	}

	public void PressHidePassedRoomsToggle()
	{
		if (hidePassedRoomsButton.image.sprite == switchOnSprite)
			hidePassedRoomsButton.image.sprite = switchOffSprite;
		else
			hidePassedRoomsButton.image.sprite = switchOnSprite;
		UpdateRoomsList();
	}

	public void SwitchVIPRoomFilter()
	{
		if (vipFilter == true)
		{
			switchVIPRoomsButton.image.sprite = switchOffSprite;
			vipFilter = false;
		}
		else
		{
			switchVIPRoomsButton.image.sprite = switchOnSprite;
			vipFilter = true;
		}
		UpdateRoomsList();
	}

	public void UpdateRoomsList()
	{
		// On the first non-empty list, any room with a higher "C1" than the local
		// GameConnectVersion opens UpdateWindow. E.g. local 5 and rooms with 4, 5, 6 give a
		// maximum of 6, so the update window opens. The early return skips filtering, so rows
		// first appear on the next refresh.
		if (gameVersionIsChecked == false && PhotonNetwork.GetRoomList().Length > 0)
		{
			int roomListMaxGameVersion = PhotonNetwork.GetRoomList().Max(roomInfo => NetworkManager.Instance.GetCustomProperty<int>(roomInfo, "C1"));

			if (roomListMaxGameVersion > GameConfigManager.Instance.GameConnectVersion)
			{
				UpdateWindow.Instance.prevWindow = this;
				UpdateWindow.Instance.Open();
			}

			gameVersionIsChecked = true;
			return;
		}

		// Each filter below narrows the same fresh copy in turn.
		filteredRooms.Clear();
		filteredRooms.AddRange(PhotonNetwork.GetRoomList());

		if (hideFilledRoomsButton.image.sprite == switchOnSprite)
			filteredRooms.RemoveAll(x => x.PlayerCount == x.MaxPlayers);
		if (hidePassedRoomsButton.image.sprite == switchOnSprite)
			filteredRooms.RemoveAll(x => NetworkManager.Instance.ContainsCustomProperty(x, "ROOM_PASS"));
		// With AllModes selected, or any term not matched below, no mode filtering happens.
		if (filterGameModeLoc.Term != GameModeFilterTerms.AllModes)
		{
			if (filterGameModeLoc.Term == GameModeFilterTerms.Campaign)
			{
				filteredRooms.RemoveAll(x => NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(x, "GAME_MODE") != MatchSetupManager.GameMode.FriendsCampaign);
			}
			else if (filterGameModeLoc.Term == GameModeFilterTerms.Arena)
			{
				filteredRooms.RemoveAll(x => NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(x, "GAME_MODE") != MatchSetupManager.GameMode.FriendsArena);
			}
			else if (filterGameModeLoc.Term == GameModeFilterTerms.ArenaBet)
			{
				filteredRooms.RemoveAll(x => NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(x, "GAME_MODE") != MatchSetupManager.GameMode.FriendsArenaBet);
			}
		}

		// Level 1 is the fallback when no level progress is recorded.
		int playerLevelForCampaign = 1;
		int playerLevelForAreena = 1;
		if (GameProgressManager.Instance.levelsPassState.Count > 0)
		{
			playerLevelForCampaign = GameProgressManager.Instance.GetMaxAllowedLevel().levelNumber;
			playerLevelForAreena = GameProgressManager.Instance.GetMaxAllowedLevelForArena().levelNumber;
		}

		// Only the campaign level is compared here. E.g. GUEST_FILTER 3 hides the room from a
		// player whose campaign level is 2.
		filteredRooms.RemoveAll(x => (playerLevelForCampaign) < NetworkManager.Instance.GetCustomProperty<int>(x, "GUEST_FILTER"));
		// Exact match only: rooms from both older and newer versions are hidden.
		filteredRooms.RemoveAll(x => NetworkManager.Instance.GetCustomProperty<int>(x, "C1") != GameConfigManager.Instance.GameConnectVersion);
		if (isSearching && !string.IsNullOrEmpty(roomSearchInputField.text))
		{
			// Search words are lowercased and split on spaces. A room stays if its displayed name
			// contains any of them, e.g. "red fox" keeps both "Red Team" and "Foxes".
			List<string> searchWords = new List<string>(roomSearchInputField.text.ToLower().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			filteredRooms.RemoveAll(x => !searchWords.Any(y => NetworkManager.Instance.GetDisplayedRoomName(x).ToLower().Contains(y)));
		}
		
		// Rooms without GAME_STARTED always stay. A started room whose "C0" level is unknown is
		// hidden. Otherwise the mode mask chooses which progress level applies, e.g. a campaign
		// room on level 7 is hidden from a player at campaign level 5.
		filteredRooms.RemoveAll(roomInfo =>
		{
			if (!NetworkManager.Instance.ContainsCustomProperty(roomInfo, "GAME_STARTED"))
				return false;
			
			Database.LevelData levelData = Database.GetLevelData(NetworkManager.Instance.GetCustomProperty<string>(roomInfo, "C0"));
			if (levelData == null)
				return true;

			return 
				(((NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(roomInfo, "GAME_MODE") & MatchSetupManager.GameMode.CampaignMask) != 0) && levelData.levelNumber > playerLevelForCampaign)
				||
				(((NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(roomInfo, "GAME_MODE") & MatchSetupManager.GameMode.ArenaMask) != 0) && levelData.levelNumber > playerLevelForAreena);
		});

		// With the VIP toggle on, premium players see only VIP rooms and everyone else sees only
		// non-VIP rooms.
		if (vipFilter)
		{
			if (haveVip)
			{
				filteredRooms.RemoveAll(x => !NetworkManager.Instance.ContainsCustomProperty(x, "VIP_ROOM"));
			}
			else
			{
				filteredRooms.RemoveAll(x => NetworkManager.Instance.ContainsCustomProperty(x, "VIP_ROOM"));
			}
		}

		// Rows are matched by displayed name, not by RoomInfo identity; a row is hidden once its
		// name leaves filteredRooms.
		foreach (RoomRow roomRow in roomRowList)
		{
			if (roomRow.gameObject.activeSelf && roomRow.roomInfo.removedFromList || !filteredRooms.Any(x => NetworkManager.Instance.GetDisplayedRoomName(x) == NetworkManager.Instance.GetDisplayedRoomName(roomRow.roomInfo)))
				roomRow.gameObject.SetActive(false);
		}
		foreach (RoomInfo roomInfo in filteredRooms)
		{
			// Row lookup order: the row with the same name, then any hidden row, then a new
			// instance under roomsTable. Each row receives the newest RoomInfo snapshot.
			RoomRow roomRow = roomRowList.Find(x => NetworkManager.Instance.GetDisplayedRoomName(x.roomInfo) == NetworkManager.Instance.GetDisplayedRoomName(roomInfo));
			if (roomRow == null)
			{
				roomRow = roomRowList.Find(x => !x.gameObject.activeSelf);
				if (roomRow == null)
				{
					roomRow = Instantiate(roomRowPrefab, roomsTable.transform).GetComponent<RoomRow>();
					roomRowList.Add(roomRow);
				}
			}
			roomRow.gameObject.SetActive(true);
			roomRow.roomInfo = roomInfo;
		}
		// Every pooled row is refreshed, hidden ones included.
		roomRowList.ForEach(x => x.UpdateRowUI());
	}

	public void CreateRoom()
	{
		// A room is created only when the banner callback reports success.
		BannerController.Instance.TryActivateBanner(bannerSuccess =>
		{
			if (bannerSuccess)
			{
				// The id is generated from the currently filtered rooms, not the full room list.
				int roomId = MatchSetupManager.Instance.GenerateFriendsRoomId(filteredRooms);
				string roomName = MatchSetupManager.Instance.CreateFriendsRoomName(roomNameInputField.text, roomId);
				byte maxPlayers = NetworkManager.Instance.MaxPlayers;
				// Photon TTLs of 0 remove a leaving player at once and close the room as soon as
				// it is empty.
				RoomOptions roomOptions = new RoomOptions() { MaxPlayers = maxPlayers, PlayerTtl = 0, EmptyRoomTtl = 0, CustomRoomProperties = new ExitGames.Client.Photon.Hashtable
				{
					{ "GAME_MODE", MatchSetupManager.Instance.friendsGameModeOption },
					{ "ROOM_NAME", roomName },
					{ "ROOM_ID", roomId },
					{ "LEVEL_DROPDOWN_OPTION", MatchSetupManager.Instance.FriendsLevelOption },
					{ "NUMBER_OF_MATCHES", 5 },
					{ "CUR_MATCH_NUMBER", 0 },
					{ "GUEST_FILTER", MatchSetupManager.Instance.FriendsGuestFilterOption},
					{ "C1", GameConfigManager.Instance.GameConnectVersion},
					{ "NEED_LEVEL_SYNC", true },
                } };
				// Only these keys appear in lobby room listings, which is all UpdateRoomsList can
				// read. GAME_STARTED, C0 and VIP_ROOM are listed even though this method does not
				// set them.
				List<string> propertiesForLobby = new List<string>(3)
				{
					"GAME_MODE",
					"ROOM_NAME",
					"ROOM_ID",
					"GAME_STARTED",
					"ROOM_PASS",
					"GUEST_FILTER",
					"C0",
					"C1",
					"VIP_ROOM"
				};
				if (!string.IsNullOrEmpty(roomPassInputField.text))
				{
					// The hash is built from roomId and the typed text. The plain text goes only
					// into room properties, not the lobby-listed keys.
					roomOptions.CustomRoomProperties.Add("ROOM_PASS", NetworkManager.Instance.HashRoomPass(roomId, roomPassInputField.text));
					roomOptions.CustomRoomProperties.Add("ROOM_PASS_TEXT", roomPassInputField.text);
				}
				roomOptions.CustomRoomPropertiesForLobby = propertiesForLobby.ToArray();
				NetworkManager.Instance.CreateRoom(null, roomOptions, new TypedLobby("Friends", LobbyType.SqlLobby), OnRoomCreated);
			}
		});
	}

	void OnRoomCreated(bool success)
	{
		if (success)
		{
			RoomWindow.Instance.Open();
		}
	}

	public void ChangeGameModeFilter()
	{
		// The chosen option only changes the Localize term; the new filter applies on the next
		// event or timed refresh.
		DropdownWindow.DropdownOption currentOption = filterGameModeOptions.Find(x => (string)x.Option == filterGameModeLoc.Term);
		DropdownWindow.Instance.OpenGeneric("DropdownTitles/ChooseGameModeDropdownTitle", currentOption, filterGameModeOptions, option =>
		{
			filterGameModeLoc.SetTerm((string)option.Option);
		}, false);
	}
}
