/*
 * Renders one room entry from its RoomInfo custom properties and handles joining it. EnterRoom
 * first asks BannerController for a banner. ROOM_PASS and VIP_ROOM then decide whether to ask for
 * a password, require premium or join at once, and every allowed path ends in OnPassEntered. That
 * method tries ReJoinRoom and falls back to JoinRoom while connected. OnJoinRoom then starts the
 * match on the level stored in C0 if the game is already running, or opens the room window. Free
 * capacity is checked again on enable, on entry and after the password step.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class RoomRow : MonoBehaviour
{
    [SerializeField]
    private Image keyImg;
    [SerializeField]
    private Image vipImg;
    [SerializeField]
    private Text roomNameText;
    [SerializeField]
    private Localize gameTypeLoc;
    [SerializeField]
    private Text playersCountText;
    [SerializeField]
    private Color inLobbyColor;
    [SerializeField]
    private Color inGameColor;
    [SerializeField]
    private Localize gameStateLoc;
    [SerializeField]
    private Text gameStateText;
    [SerializeField]
    private Button gameEnterButton;
    [SerializeField]
    private LocalizationParamsManager gameStateParamManager;
    [SerializeField]
    private CanvasGroup gameEnterCanvasGroup;

    /// <summary>
    /// OnEnable and UpdateRowUI both treat null as no room: OnEnable disables the join button, and
    /// UpdateRowUI leaves the row unchanged.
    /// </summary>
    public RoomInfo roomInfo;

    private void OnEnable()
    {
        if(roomInfo == null)
        {
            gameEnterButton.interactable = false;
            return;
        }

        // A full room, for example 4 of 4 players, gets a disabled join button.
        gameEnterButton.interactable = roomInfo.PlayerCount < roomInfo.MaxPlayers;
    }

    public void UpdateRowUI()
    {
        if (roomInfo == null)
            return;

        //отображаем ключ, если комната приватная
        keyImg.gameObject.SetActive(NetworkManager.Instance.ContainsCustomProperty(roomInfo, "ROOM_PASS"));
        //отображаем вип, если комната вип
        vipImg.gameObject.SetActive(NetworkManager.Instance.ContainsCustomProperty(roomInfo, "VIP_ROOM"));

        //имя комнаты
        roomNameText.text = NetworkManager.Instance.GetDisplayedRoomName(roomInfo);

        //тип игры
        MatchSetupManager.GameMode mode = NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(roomInfo, "GAME_MODE");
        // Any mode other than the two friends modes is labelled as the bet arena.
        if (mode == MatchSetupManager.GameMode.FriendsArena)
            gameTypeLoc.SetTerm("GameModes/ArenaMode");
        else if (mode == MatchSetupManager.GameMode.FriendsCampaign)
            gameTypeLoc.SetTerm("GameModes/CampaignMode");
        else
            gameTypeLoc.SetTerm("GameModes/ArenaBetMode");

        //кол-во игроков в комнате
        playersCountText.text = string.Format("{0}/{1}", roomInfo.PlayerCount, roomInfo.MaxPlayers);
        //состояние игры (в лобби или в игре)
        bool inGame = NetworkManager.Instance.ContainsCustomProperty(roomInfo, "GAME_STARTED");
        if (inGame)
        {
            gameStateLoc.SetTerm("PWFRoomsPanel/inGame");

            if (NetworkManager.Instance.ContainsCustomProperty(roomInfo, "C0"))
            {
                string mapName = NetworkManager.Instance.GetCustomProperty<string>(roomInfo, "C0");
                // Keeps the text after the last 'l', up to the next underscore: "level3_x" gives
                // "3". With no 'l' in the string, it keeps everything up to the first underscore.
                mapName = mapName.Substring(mapName.LastIndexOf("l") + 1).Split('_')[0];
                gameStateParamManager.SetParameterValue("RoomLevel", mapName, true);
            }
            else
                gameStateParamManager.SetParameterValue("RoomLevel", "", true);

            gameStateText.color = inGameColor;
        }
        else
        {
            gameStateLoc.SetTerm("PWFRoomsPanel/inLobby");
            gameStateText.color = inLobbyColor;
        }

        //можно ли присоединиться
        gameEnterButton.interactable = roomInfo.PlayerCount < roomInfo.MaxPlayers;

        // Full rooms are also dimmed to 70% opacity.
        if (gameEnterButton.interactable)
            gameEnterCanvasGroup.alpha = 1f;
        else
            gameEnterCanvasGroup.alpha = 0.7f;
    }

    public void EnterRoom()
    {
        BannerController.Instance.TryActivateBanner(bannerSuccess =>
        {
            // Nothing happens if the banner callback reports failure or the room has filled up by
            // then.
            if (bannerSuccess && roomInfo.PlayerCount < roomInfo.MaxPlayers)
            {
                //если комната приватная и не вип, то открываем окно обаза по паролю
                if (NetworkManager.Instance.ContainsCustomProperty(roomInfo, "ROOM_PASS") &&
                    !NetworkManager.Instance.ContainsCustomProperty(roomInfo, "VIP_ROOM"))
                {
                    RoomPassWindow.Instance.SetupAndOpen(this, OnPassEntered);
                }
                //иначе если комната не приватная и вип, то открываем окно предложения покупки
                else if (!NetworkManager.Instance.ContainsCustomProperty(roomInfo, "ROOM_PASS") &&
                        NetworkManager.Instance.ContainsCustomProperty(roomInfo, "VIP_ROOM"))
                {
                    // Owning any premium tier is enough to join a VIP room. Without one, the
                    // purchase offer opens and no join is attempted.
                    if(ManagerBase<IAPManager>.Instance.PurchasedPremium != PremiumType.None)
                        OnPassEntered(true);
                    else
                        NeedPremiumWindow.Instance.Open();
                }
                //в остальных случаях - вход в комнату
                else
                {
                    // Reached for rooms with neither flag, and also for rooms with both ROOM_PASS
                    // and VIP_ROOM, which are joined here without a password prompt.
                    OnPassEntered(true);
                }
            }
        });


    }

    //нажатие на затемненную область - отмена подключения
    private void OnPassEntered(bool success)
    {
        // EnterRoom calls this with true for open or VIP rooms, and RoomPassWindow calls it for
        // passworded ones. A false value, which RoomPassWindow also sends when it is disabled,
        // does nothing.
        if (success && roomInfo.PlayerCount < roomInfo.MaxPlayers)
        {
            //проверка комнаты и пароля 
            //перезаписать комнату
            NetworkManager.Instance.ReJoinRoom(roomInfo.Name, OnRejoinRoom);
        }
    }

    private void OnRejoinRoom(bool success)
    {
        //если комната доступна - вход
        if (success)
        {
            OnJoinRoom(true);
        }
        //иначе попытка зайти как обычно - вдруг есть еще необходимое кол-во мест и подходящий пароль
        else if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            // The fallback join runs only while Photon reports a connected state; otherwise
            // nothing further happens.
            NetworkManager.Instance.JoinRoom(roomInfo.Name, OnJoinRoom);
        }
    }


    private void OnJoinRoom(bool success)
    {

        if (success)
        {
            // GAME_STARTED on the joined room decides between starting the match at once and
            // opening the room window.
            if (NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "GAME_STARTED"))
            {
                MatchSetupManager.GameMode gameMode = NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE");
                //запись типа игры
                ManagerBase<MatchSetupManager>.Instance.Mode = gameMode;
                //запись уровня для загрузки
                string levelName = NetworkManager.Instance.GetCustomProperty<string>(PhotonNetwork.room, "C0");
                // The mode from the room is stored in MatchSetupManager before StartMatch is
                // called with the level name read from C0.
                ManagerBase<MatchManager>.Instance.StartMatch(levelName);
            }
            else
            {
                //вход в комнату
                RoomWindow.Instance.Open();
            }
        }

        // The button is re-enabled whether or not the join succeeded.
        gameEnterButton.interactable = true;
    }

    private void OnJoinLobby(bool success)
    {
        // Success opens the room list; failure opens MenuWindow.
        if (success)
            RoomsListWindow.Instance.Open();
        else
            MenuWindow.Instance.Open();
    }
}
