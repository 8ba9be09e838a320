/*
 * Runs one chat view that shows player text, stickers and localized system notices from the
 * network in a short list whose blocks fade out, and sends the local player's input and game
 * events back out through NetworkManager. Incoming messages pass a state filter, so a view with
 * needHideMessage set takes them only outside the menu and a view without it only in the menu;
 * GenerateMessageBlock then creates or recycles a block that starts hidden at alpha 0. Update
 * reveals pending blocks in batches, keeps the list scrolled to the bottom unless the user dragged
 * it, and starts a wait-then-fade coroutine on coroutineHelper. Pointer, sticker-panel,
 * match-state and scene events stop, restart or freeze those fades through shared flags such as
 * isSlided and dontUseCoroutine. OnInitializeUI must run before anything arrives, since it builds
 * the sticker buttons and subscribes every handler that OnDestroy later removes.
 */
using Multiplayer;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NewChat : MonoBehaviour, IInitializableUI
{
    /// <summary>
    /// Cached list of chat views in the scene, rebuilt on demand by InitInstances.
    /// </summary>
    private static List<NewChat> instances;
    public static List<NewChat> Instances
    {
        get
        {
            InitInstances();
            return instances;
        }
    }
    /// <summary>
    /// Rescans whenever the cache is missing or does not hold exactly two views. FindObjectsOfType
    /// skips inactive objects, so a view hidden by OnSwitchMultiplayer is left out, and while the
    /// count stays below two every read of Instances scans the scene again.
    /// </summary>
    private static void InitInstances()
    {
        if (instances == null || instances.Count != 2)
        {
            instances = new List<NewChat>(FindObjectsOfType<NewChat>());
        }
    }

    /// <summary>
    /// The same flag that hides messages marks the in-game view; the receive handlers and
    /// OnJoinRoom compare it with MatchManager's state to decide which view takes a message.
    /// </summary>
    public bool IsInGameChat => needHideMessage;
    public bool StickerPanelIsActive => stickerPanel.activeInHierarchy;

    [SerializeField] private MonoBehaviour coroutineHelper;

    [Header("Стикеры")]
    [SerializeField] private UnityEngine.UI.Button openListStickerButton;
    [SerializeField] private GameObject stickerPanel;
    [SerializeField] private GridLayoutGroup stickerPanelGroup;
    [SerializeField] private GameObject stickerButtonPrefab;
    [SerializeField] private List<Sprite> stickers;
    [SerializeField] private Image stickerModeEnabledMask;
    [SerializeField] private CanvasGroup stickerViewCanvasGroup;
    /// <summary>
    /// Besides marking the in-game view, this flag turns on the timed fading of messages and turns
    /// off the Enter-key handling in Update.
    /// </summary>
    [SerializeField] private bool needHideMessage = true;
    /// <summary>
    /// Length of the sticker panel fade: alpha drops by 1/timeTransparencySticker per second, so 5
    /// gives 0.2 per second and a full fade in 5 seconds.
    /// </summary>
    [SerializeField] private float timeTransparencySticker = 5f;
    [SerializeField] private float timeWaitingTransparency = 5f;
    private bool isOpenedAndUse = false;
    private Coroutine stickerPanelCoroutine;
    /// <summary>
    /// Seconds counted by StickerWaiting since the sticker panel was opened or last released; the
    /// open, close and pointer handlers reset it to 0.
    /// </summary>
    private float notUseStickerWaitCooldown;

    /// <summary>
    /// Seconds a revealed message stays fully visible before ShowChatMessageWaiting starts the
    /// fade.
    /// </summary>
    [SerializeField] private float timeDisplayMessage = 1f;
    [SerializeField] private int maxMessageLengthForOneLine = 72;
    /// <summary>
    /// Cap on message blocks; at the cap GenerateMessageBlock reuses the oldest block instead of
    /// creating one, so it must be at least 1 for that branch to have a block to take.
    /// </summary>
    [SerializeField] private int countMessagesInChatPanel = 3;
    [SerializeField] private int maxMessageCountSymbols = 72;
    [Header("Текстовые сообщения")]
    [SerializeField] private InputField messageInputField;
    [SerializeField] private GameObject messagePanel;
    [SerializeField] private VerticalLayoutGroup messagesPanelGroup;
    [SerializeField] private Color nonPremiumPlayerColor;
    /// <summary>
    /// Counted up by ShowChatMessageWaiting and reset to 0 for every new block and in OnDisable.
    /// </summary>
    private float spawnMessageTime = 0f;
    private Coroutine textMessageCoroutine;

    [Header("Слайдер")]
    [SerializeField] private float notUseSliderTime;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private float timeTransparency = 5f;
    [Header("Прозрачность сообщений")]
    [SerializeField] private float prevBlockAlpha = 0.4f;
    [SerializeField] private float prevPrevBlockAlpha = 0.3f;
    /// <summary>
    /// Update reveals pending messages only once this many seconds have built up in timer, so
    /// blocks that arrive close together show up in one batch; 0.2 shows a message at most about
    /// 0.2 seconds plus a frame after it arrives.
    /// </summary>
    [SerializeField] private float delayBeforeMessageDisplay = 0.2f;
    [SerializeField] private float delayAfterSpawnMessage = 0.1f;
    /// <summary>
    /// Set while the user has dragged the list, so Update stops forcing the scroll position back to
    /// the bottom.
    /// </summary>
    private bool isSlided = false;
    private float notUsedWaitCooldown = 0f;
    [Header("Префаб сообщений")]
    [SerializeField] private GameObject messagePrefab;

    /// <summary>
    /// Every live message block; it never holds more than countMessagesInChatPanel entries.
    /// </summary>
    private List<GameObject> messagesGO = new List<GameObject>();
    /// <summary>
    /// Set by GenerateMessageBlock and cleared by Update once the hidden blocks are revealed.
    /// </summary>
    private bool needDisplayMessage = false;
    private bool needUpdatePanel = false;
    private float timer;
    /// <summary>
    /// While true, Update, OnPointerUp and OnRestartLevel start no fade, so messages stay as they
    /// are.
    /// </summary>
    private bool dontUseCoroutine = false;
    /// <summary>
    /// Set by OnSceneChenged so the next Update resets the scrollbar size once.
    /// </summary>
    private bool levelLoaded = false;
    private bool chatIsActive = false;


    /// <summary>
    /// Calling this more than once would add a second set of sticker buttons and subscribe each
    /// handler again, so every event would be handled twice.
    /// </summary>
    public void OnInitializeUI()
    {
        SpawnStickerButton();
        NetworkManager.ReceiveChatTextMessageEvent += ReceiveTextMessage;
        NetworkManager.ReceiveChatStickerMessageEvent += ReceiveStickerMessage;
        NetworkManager.ReceiveChatSystemMessageEvent += ReceiveChatSystemMessage;
        NetworkManager.SwitchMultiplayerEvent += OnSwitchMultiplayer;
        NetworkManager.JoinRoomEvent += OnJoinRoom;
        NetworkManager.PlayerDisconnectEvent += OnPlayerDisconnectEvent;
        MoneyManager.FinishBetEvent += OnFinishBet;
        PlayerStatsManager.FinishSyncEvent += OnFinishSync;
        AchievmentManager.reportAchievmentEvent += OnReportAchievment;
        PlayerStatsManager.playingEndEvent += OnPlayingEnd;
        MatchManager.ChangeStateEvent += OnChangeState;
        SceneManager.sceneLoaded += OnSceneChenged;
        LevelRestarter.restartLevelEvent += OnRestartLevel;

        NetworkManager.ReconnectEndEvent += OnReconnectEnd;

        // Applies the current offline state at once; hiding the object here runs OnDisable.
        OnSwitchMultiplayer();
    }

    /// <summary>
    /// Removes exactly the handlers OnInitializeUI added; the events are static, so a handler left
    /// subscribed would keep a destroyed view reachable and still be called.
    /// </summary>
    void OnDestroy()
    {

        NetworkManager.ReceiveChatTextMessageEvent -= ReceiveTextMessage;
        NetworkManager.ReceiveChatStickerMessageEvent -= ReceiveStickerMessage;
        NetworkManager.ReceiveChatSystemMessageEvent -= ReceiveChatSystemMessage;
        NetworkManager.SwitchMultiplayerEvent -= OnSwitchMultiplayer;
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
        NetworkManager.PlayerDisconnectEvent -= OnPlayerDisconnectEvent;
        MoneyManager.FinishBetEvent -= OnFinishBet;
        PlayerStatsManager.FinishSyncEvent -= OnFinishSync;
        AchievmentManager.reportAchievmentEvent -= OnReportAchievment;
        PlayerStatsManager.playingEndEvent -= OnPlayingEnd;
        MatchManager.ChangeStateEvent -= OnChangeState;
        SceneManager.sceneLoaded -= OnSceneChenged;
        LevelRestarter.restartLevelEvent -= OnRestartLevel;

        NetworkManager.ReconnectEndEvent -= OnReconnectEnd;
    }


    #region FillMessage
    /// <summary>
    /// Each of the three receive handlers applies the same filter: the menu view takes a message
    /// only while the local state is InMenu, the in-game view only while it is not.
    /// </summary>
    private void ReceiveStickerMessage(PhotonPlayer sender, int stickerIndex)
    {
        if (MatchManager.Instance.MyState == MatchManager.State.InMenu && !IsInGameChat ||
            MatchManager.Instance.MyState != MatchManager.State.InMenu && IsInGameChat)
        {
            SpawnStickerMessage(sender, stickerIndex);
        }
    }

    private void ReceiveChatSystemMessage(Dictionary<string, string> systemMessageContent)
    {
        if (MatchManager.Instance.MyState == MatchManager.State.InMenu && !IsInGameChat ||
            MatchManager.Instance.MyState != MatchManager.State.InMenu && IsInGameChat)
        {
            SpawnSystemMessage(systemMessageContent);
        }
    }

    private void ReceiveTextMessage(PhotonPlayer sender, string message)
    {
        if (MatchManager.Instance.MyState == MatchManager.State.InMenu && !IsInGameChat ||
            MatchManager.Instance.MyState != MatchManager.State.InMenu && IsInGameChat)
        {
            SpawnTextMessage(sender, message);
        }
    }

    public class ChatConst
    {
        /// <summary>
        /// Key under which every system message carries its localization term; SpawnSystemMessage
        /// passes it to SetTerm rather than as a parameter.
        /// </summary>
        public const string TERM = "t";
    }

    /// <summary>
    /// GenerateMessageBlock has already written the sender's nick into the text, so the message is
    /// appended after it.
    /// </summary>
    private void SpawnTextMessage(PhotonPlayer sender, string message)
    {
        NewChatMessageBlock messageBlock = GenerateMessageBlock(sender);
        // A fixed preferred width makes long text wrap inside the block instead of widening it.
        messageBlock.layoutElement.preferredWidth = 360f;
        messageBlock.message.text += message;
        messageBlock.sticker.gameObject.SetActive(false);
        // Rebuilds the block's rect at once so that Update's ForceUpdateCanvases lays it out with
        // its new size.
        messageBlock.rectTransform.ForceUpdateRectTransforms();
    }

    private void SpawnStickerMessage(PhotonPlayer sender, int stickerIndex)
    {

        // An index outside this view's stickers is dropped, so SendSticker's -1 for an unknown
        // sprite shows nothing on any client.
        if (stickerIndex < 0 || stickerIndex >= stickers.Count)
            return;
        var stickerSprite = stickers[stickerIndex];
        NewChatMessageBlock messageBlock = GenerateMessageBlock(sender);
        // -1 tells the LayoutElement to ignore preferred width, so a sticker block takes the
        // natural size of its image.
        messageBlock.layoutElement.preferredWidth = -1;
        messageBlock.sticker.gameObject.SetActive(true);
        messageBlock.sticker.sprite = stickerSprite;
        messageBlock.rectTransform.ForceUpdateRectTransforms();
    }

    /// <summary>
    /// Builds a block with no sender prefix and lets the localizer form the text from the term and
    /// named parameters in the payload.
    /// </summary>
    private void SpawnSystemMessage(Dictionary<string, string> systemMessageContent)
    {
        // The local player's own join notice (its coloured nick as it sent it) is not shown. The "t"
        // key is read without a check, so any payload that has "playerName" must also carry a term.
        if (systemMessageContent.ContainsKey("playerName") && systemMessageContent["t"].Contains("ConnectPlayer") && systemMessageContent["playerName"] == GetColoredNickForChat(PhotonNetwork.player))
            return;
        NewChatMessageBlock messageBlock = GenerateMessageBlock();

        messageBlock.layoutElement.preferredWidth = 360f;
        // GenerateMessageBlock switched the localizer off; system messages are the only kind that
        // switch it back on.
        messageBlock.chatMessageLocalize.enabled = true;
        foreach (var element in systemMessageContent)
        {
            if (element.Key == ChatConst.TERM)
            {
                messageBlock.chatMessageLocalize.SetTerm(element.Value);
            }
            else if (element.Key == "achievmentName")
            {
                // The achievement name arrives as a term and is translated through the first
                // localization source; its levelNumber parameter comes from this client's own
                // progress, not from the payload.
                string value = I2.Loc.LocalizationManager.Sources[0].GetTranslation(element.Value);
                I2.Loc.LocalizationManager.ApplyLocalizationParams(ref value, new Dictionary<string, object>()
                {
                    {"levelNumber", GameProgressManager.Instance.CurLevelPassState.levelNumber.ToString() }
                });
                messageBlock.paramsManager.SetParameterValue(element.Key, value, true);
            }
            else if (element.Key == "playerName")
            {
                // Nick colours are remapped through ChangeColorForNick only when the notice is
                // shown, so the payload keeps the sender's colours.
                messageBlock.paramsManager.SetParameterValue(element.Key, ChangeColorForNick(element.Value), true);
            }
            else
            {
                // Other keys such as amount, place, levelNumber and the game mode names become
                // parameters as they are.
                messageBlock.paramsManager.SetParameterValue(element.Key, element.Value, true);
            }
        }
        messageBlock.sticker.gameObject.SetActive(false);
        messageBlock.rectTransform.ForceUpdateRectTransforms();
    }

    /// <summary>
    /// Without a sender the block gets no nick prefix; system messages call it that way.
    /// </summary>
    private NewChatMessageBlock GenerateMessageBlock(PhotonPlayer sender = null)
    {
        GameObject messageGameOblect;
        NewChatMessageBlock messageBlock;

        // At the cap the blocks are sorted by sibling index so entry 0 is the topmost, oldest one;
        // with a cap of 3 and blocks at siblings 0, 1 and 2, the fourth message reuses the block
        // at 0 and moves it to the bottom.
        if (messagesGO.Count == countMessagesInChatPanel)
        {
            messagesGO.Sort((GameObject msg1, GameObject msg2) =>
            {
                return msg1.transform.GetSiblingIndex().CompareTo(msg2.transform.GetSiblingIndex());
            });
            messageGameOblect = messagesGO[0];
            messageBlock = messagesGO[0].GetComponentInChildren<NewChatMessageBlock>();
            messagesGO[0].transform.SetAsLastSibling();
        }
        else
        {
            messageGameOblect = Instantiate(messagePrefab, messagesPanelGroup.transform);
            messageBlock = messageGameOblect.GetComponentInChildren<NewChatMessageBlock>();
            messagesGO.Add(messageGameOblect);
        }

        // Restarts the visible-time count for the fade that Update will start when it reveals this
        // block.
        spawnMessageTime = 0f;
        // A recycled block may still carry the localizer enabled by an earlier system message; it
        // stays off for text and sticker blocks.
        messageBlock.chatMessageLocalize.enabled = false;
        if (sender != null)
            messageBlock.message.text = "<color=#" + ColorUtility.ToHtmlStringRGB(nonPremiumPlayerColor) + ">[" + sender.NickName + "] </color>";
        messageBlock.needVisualize = true;
        // Kept invisible until Update's next batch reveals it after layout has settled.
        messageBlock.canvasGroup.alpha = 0;
        needDisplayMessage = true;

        return messageBlock;
    }

    #endregion

    #region ChatSystemMessage
    /// <summary>
    /// Announces the local player to the room on every join except a reconnect; the sender's own
    /// copy is skipped in SpawnSystemMessage by comparing the coloured nick.
    /// </summary>
    private void OnPhotonPlayerConnect(NetworkManager.JoinRoomType joinType)
    {
        if (joinType != NetworkManager.JoinRoomType.Reconnect)
        {
            string coloredNick = GetColoredNickForChat(PhotonNetwork.player);
            Dictionary<string, string> connectPlayerMessage = new Dictionary<string, string>()
            {
                { ChatConst.TERM, "ChatSystemMessage/ConnectPlayer" },
                { "playerName", coloredNick }
            };
            NetworkManager.Instance.SendChatSystemMessage(connectPlayerMessage);
        }
    }

    /// <summary>
    /// Built and shown locally rather than sent, so each client makes its own leave notice, passing
    /// the same state filter as network messages.
    /// </summary>
    private void OnPlayerDisconnectEvent(PhotonPlayer otherPlayer)
    {
        string coloredNick = GetColoredNickForChat(otherPlayer);
        Dictionary<string, string> disconnectPlayerMessage = new Dictionary<string, string>()
        {
            { ChatConst.TERM, "ChatSystemMessage/DisconnectPlayer" },
            { "playerName", coloredNick }
        };
        ReceiveChatSystemMessage(disconnectPlayerMessage);
    }

    /// <summary>
    /// Only the in-game view sends this, only in the FriendsArenaBet mode outside the menu, and
    /// only when the bet paid out more than 0 coins.
    /// </summary>
    private void OnFinishBet(int coins, int place)
    {
        if (MatchSetupManager.Instance.Mode == MatchSetupManager.GameMode.FriendsArenaBet &&
            MatchManager.Instance.MyState != MatchManager.State.InMenu && needHideMessage)
        {
            PlayerStatsManager.PlayerStats player = PlayerStatsManager.Instance.playersStats.Find(x => x.player.IsLocal);
            if (coins > 0)
            {
                string coloredNick = GetColoredNickForChat(player.player);
                Dictionary<string, string> finishBetMessage = new Dictionary<string, string>()
                {
                    { ChatConst.TERM, "ChatSystemMessage/ArenaBetFinish" },
                    { "playerName", coloredNick },
                    { "amount", coins.ToString() }
                };
                NetworkManager.Instance.SendChatSystemMessage(finishBetMessage);
            }
        }
    }

    /// <summary>
    /// On the in-game view outside the menu, the local player's result is announced with its place
    /// in FriendsArena and by name only in FriendsCampaign; other modes send nothing, and success
    /// is not read.
    /// </summary>
    private void OnFinishSync(bool success)
    {
        if (MatchManager.Instance.MyState != MatchManager.State.InMenu && needHideMessage)
        {
            PlayerStatsManager.PlayerStats player = PlayerStatsManager.Instance.playersStats.Find(x => x.player.IsLocal);
            string coloredNick = GetColoredNickForChat(player.player);
            if (MatchSetupManager.Instance.Mode == MatchSetupManager.GameMode.FriendsArena)
            {
                Dictionary<string, string> arenaFinishMessage = new Dictionary<string, string>()
                {
                    { ChatConst.TERM, "ChatSystemMessage/ArenaFinish" },
                    { "playerName", coloredNick },
                    { "place", player.place.ToString() }
                };
                NetworkManager.Instance.SendChatSystemMessage(arenaFinishMessage);
            }
            else if (MatchSetupManager.Instance.Mode == MatchSetupManager.GameMode.FriendsCampaign)
            {
                Dictionary<string, string> campaignFinishMessage = new Dictionary<string, string>()
                {
                    { ChatConst.TERM, "ChatSystemMessage/CampaignFinish" },
                    { "playerName", coloredNick }
                };
                NetworkManager.Instance.SendChatSystemMessage(campaignFinishMessage);
            }
        }
    }

    /// <summary>
    /// Announces the selected friends mode with its name in both languages as parameters; any
    /// option other than FriendsCampaign or FriendsArena sends nothing.
    /// </summary>
    public void GameModeUpdate()
    {
        if (MatchSetupManager.Instance.friendsGameModeOption == MatchSetupManager.GameMode.FriendsCampaign)
        {
            Dictionary<string, string> gameModeChangeMessage = new Dictionary<string, string>()
            {
                { ChatConst.TERM, "ChatSystemMessage/GameModeChange" },
                { "gameModeEN", "Campaign" },
                { "gameModeRU", "Кампания" }
            };
            NetworkManager.Instance.SendChatSystemMessage(gameModeChangeMessage);
        }
        else if (MatchSetupManager.Instance.friendsGameModeOption == MatchSetupManager.GameMode.FriendsArena)
        {
            Dictionary<string, string> gameModeChangeMessage = new Dictionary<string, string>()
            {
                { ChatConst.TERM, "ChatSystemMessage/GameModeChange" },
                { "gameModeEN", "Arena" },
                { "gameModeRU", "Арена" }
            };
            NetworkManager.Instance.SendChatSystemMessage(gameModeChangeMessage);
        }
    }

    /// <summary>
    /// Sends, rather than receives, the raised-bet notice with the amount as its parameter.
    /// </summary>
    public void ReceiveMakeBetMessage(int bet)
    {
        Dictionary<string, string> makeBetMessage = new Dictionary<string, string>()
                {
                    { ChatConst.TERM, "ChatSystemMessage/MakeIncreasedBet" },
                    { "amount", bet.ToString() }
                };
        NetworkManager.Instance.SendChatSystemMessage(makeBetMessage);
    }

    public void ReceiveMinimumTwoPlayersMessage()
    {
        Dictionary<string, string> minimumTwoPlayersMessage = new Dictionary<string, string>()
                {
                    { ChatConst.TERM, "ChatSystemMessage/TwoPlayers" }
                };
        NetworkManager.Instance.SendChatSystemMessage(minimumTwoPlayersMessage);
    }

    public void ReceiveLevelChangeMessage(int levelNumber)
    {
        Dictionary<string, string> levelChangeMessage = new Dictionary<string, string>()
                {
                    { ChatConst.TERM, "ChatSystemMessage/LevelChange" },
                    { "levelNumber", levelNumber.ToString() }
                };
        NetworkManager.Instance.SendChatSystemMessage(levelChangeMessage);
    }

    /// <summary>
    /// Sent only from the in-game view, outside the menu and in Online mode; the achievement term
    /// travels untranslated and each receiver translates it in SpawnSystemMessage.
    /// </summary>
    private void OnReportAchievment(string achievmentTerm, int reward)
    {
        if (MatchManager.Instance.MyState != MatchManager.State.InMenu && needHideMessage &&
            NetworkManager.Instance.CurMultiplayerMode == NetworkManager.MultiplayerMode.Online)
        {
            string coloredNick = GetColoredNickForChat(PhotonNetwork.player);
            Dictionary<string, string> getAchievmentMessage = new Dictionary<string, string>()
            {
                { ChatConst.TERM, "ChatSystemMessage/GetAchievment" },
                { "playerName", coloredNick },
                { "achievmentName", achievmentTerm }
            };
            NetworkManager.Instance.SendChatSystemMessage(getAchievmentMessage);
        }
    }
    #endregion

    #region Coroutine
    /// <summary>
    /// Waits notUseSliderTime seconds after OnPointerUp reset the counter, then hands over to the
    /// fade, replacing the handle in textMessageCoroutine.
    /// </summary>
    private IEnumerator SliderWaiting()
    {
        while (notUsedWaitCooldown < notUseSliderTime)
        {
            notUsedWaitCooldown += Time.deltaTime;
            yield return null;
        }
        textMessageCoroutine = coroutineHelper.StartCoroutine(AddingTransparency());
    }

    /// <summary>
    /// Fades once spawnMessageTime reaches timeDisplayMessage; because a new message resets the
    /// count and Update restarts this wait, the fade begins timeDisplayMessage seconds after the
    /// latest batch is revealed.
    /// </summary>
    private IEnumerator ShowChatMessageWaiting()
    {
        while (spawnMessageTime < timeDisplayMessage)
        {
            spawnMessageTime += Time.deltaTime;
            yield return null;
        }

        textMessageCoroutine = coroutineHelper.StartCoroutine(AddingTransparency());
    }

    /// <summary>
    /// Fades the blocks that exist when it starts; blocks added later are handled because Update
    /// stops this coroutine and starts a new wait when it reveals them.
    /// </summary>
    private IEnumerator AddingTransparency()
    {
        List<NewChatMessageBlock> opaqueMsgBlocks = new List<NewChatMessageBlock>();
        messagesGO.ForEach(msgGo => { opaqueMsgBlocks.Add(msgGo.GetComponent<NewChatMessageBlock>()); });

        // Alpha falls by deltaTime/timeTransparency each frame; with 5 seconds that is 0.2 per
        // second, so a block at alpha 1 is gone after 5 seconds and one at 0.5 after 2.5. Clamp
        // makes the last step land exactly on 0, which the equality test below relies on.
        var addingTranspSpeed = 1f / timeTransparency;
        while (opaqueMsgBlocks.Count > 0)
        {
            // Blocks that RemoveMessages destroyed meanwhile drop out of the fade.
            opaqueMsgBlocks.RemoveAll(msgBlock => msgBlock == null);
            var slowly = Time.deltaTime * addingTranspSpeed;
            for (int i = 0; i < opaqueMsgBlocks.Count;)
            {
                opaqueMsgBlocks[i].canvasGroup.alpha = Mathf.Clamp(opaqueMsgBlocks[i].canvasGroup.alpha - slowly, 0, 1);
                if (opaqueMsgBlocks[i].canvasGroup.alpha == 0)
                {
                    opaqueMsgBlocks.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
            yield return null;
        }
        // Once everything has faded, a list the user had dragged is marked for Update to scroll
        // back to the bottom.
        if (isSlided)
        {
            isSlided = false;
            needUpdatePanel = true;
        }
    }

    /// <summary>
    /// Closes the sticker panel after timeWaitingTransparency seconds without a press plus
    /// timeTransparencySticker seconds of fading; 5 and 5 give 10 seconds.
    /// </summary>
    private IEnumerator StickerWaiting()
    {
        while (notUseStickerWaitCooldown < timeWaitingTransparency)
        {
            notUseStickerWaitCooldown += Time.deltaTime;
            yield return null;
        }
        stickerPanelCoroutine = coroutineHelper.StartCoroutine(AddingTransparencyStickerPanel());
    }

    /// <summary>
    /// On reaching alpha 0 it restores the message panel exactly as the close branch of
    /// OpenOrCloseStickerPanel does, and resets the wait counter for the next opening.
    /// </summary>
    private IEnumerator AddingTransparencyStickerPanel()
    {
        var addingTranspSpeed = 1f / timeTransparencySticker;
        while (stickerViewCanvasGroup.alpha != 0)
        {
            var slowly = Time.deltaTime * addingTranspSpeed;
            stickerViewCanvasGroup.alpha = Mathf.Clamp(stickerViewCanvasGroup.alpha - slowly, 0, 1);
            yield return null;
        }
        stickerPanel.SetActive(false);
        messagePanel.SetActive(true);
        stickerModeEnabledMask.enabled = false;
        notUseStickerWaitCooldown = 0;
    }
    #endregion

    #region NetworkHandlers
    /// <summary>
    /// The chat exists only outside offline mode; deactivating runs OnDisable, which stops the
    /// fades.
    /// </summary>
    private void OnSwitchMultiplayer()
    {
        gameObject.SetActive(!PhotonNetwork.offlineMode);
    }

    /// <summary>
    /// Creating or rejoining a room clears the history, while other join types keep it.
    /// </summary>
    private void OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        if (joinType == NetworkManager.JoinRoomType.Create || joinType == NetworkManager.JoinRoomType.Rejoin)
        {
            RemoveMessages();
        }
        // With two views both subscribed, only the view that matches the current state announces
        // the join, so the room gets one notice instead of two.
        if (MatchManager.Instance.MyState == MatchManager.State.InMenu && !IsInGameChat ||
            MatchManager.Instance.MyState != MatchManager.State.InMenu && IsInGameChat)
        {
            OnPhotonPlayerConnect(joinType);
        }
    }

    /// <summary>
    /// A failed reconnect stops every coroutine on coroutineHelper, including the sticker panel
    /// fade, and clears the list.
    /// </summary>
    private void OnReconnectEnd(bool success)
    {
        if (!success)
        {
            coroutineHelper.StopAllCoroutines();
            RemoveMessages();
            needUpdatePanel = true;
        }
    }
    #endregion

    #region GameEvents
    /// <summary>
    /// In modes outside FriendsMask the end of play freezes the chat fully visible; the flag stays
    /// set until a state change in a friends mode, a restart or a scene load clears it.
    /// </summary>
    private void OnPlayingEnd()
    {
        dontUseCoroutine = (MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) == 0;
        if (dontUseCoroutine)
        {
            coroutineHelper.StopAllCoroutines();
            MakeAllOpaqueInstantly();
        }
    }

    /// <summary>
    /// In friends modes each state change recomputes the flag, so the chat is frozen visible only
    /// while in NextMatchAttempt and fading resumes with the next state.
    /// </summary>
    private void OnChangeState(MatchManager.State prevState, MatchManager.State curState)
    {
        if ((MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0)
        {
            dontUseCoroutine = curState == MatchManager.State.NextMatchAttempt;
            if (dontUseCoroutine)
            {
                coroutineHelper.StopAllCoroutines();
                MakeAllOpaqueInstantly();
            }
        }
    }

    /// <summary>
    /// A restart lifts the freeze and fades the current blocks straight from their present alpha,
    /// without the display wait.
    /// </summary>
    private void OnRestartLevel()
    {
        dontUseCoroutine = false;
        if (gameObject.activeSelf && needHideMessage && !dontUseCoroutine)
        {
            textMessageCoroutine = coroutineHelper.StartCoroutine(AddingTransparency());
        }
    }
    #endregion

    /// <summary>
    /// Every scene load, additive loads included, clears the flag and the messages; names
    /// containing "level" in any case also reset the scrollbar on the next Update.
    /// </summary>
    private void OnSceneChenged(Scene scene, LoadSceneMode loadSceneMode)
    {
        dontUseCoroutine = false;
        if (scene.name.ToLower().Contains("level"))
        {
            levelLoaded = true;
        }
        RemoveMessages();
    }

    /// <summary>
    /// Each frame applies pending layout work, reveals batched messages and handles Enter in the
    /// menu view.
    /// </summary>
    private void Update()
    {
        // The layout is rebuilt a frame after a reveal or a finished fade; the list snaps to the
        // bottom unless the user has dragged it.
        if (needUpdatePanel)
        {
            if (!isSlided && scrollRect.verticalNormalizedPosition != 0f)
            {
                scrollRect.verticalNormalizedPosition = 0;
            }
            messagesPanelGroup.SetLayoutVertical();
            messagesPanelGroup.SetLayoutHorizontal();
            needUpdatePanel = false;
        }
        if (levelLoaded)
        {
            scrollRect.verticalScrollbar.size = 1f;
            levelLoaded = false;
        }
        // The timer is cleared every time it passes the delay, even with nothing pending, so
        // batches line up on a fixed rhythm.
        if (timer >= delayBeforeMessageDisplay)
        {
            if (needDisplayMessage)
            {
                if (!isSlided && scrollRect.verticalNormalizedPosition != 0f)
                {
                    scrollRect.verticalNormalizedPosition = 0;
                }
                // Forces layout of the new blocks before they become visible, so they don't appear
                // at a stale size or position.
                Canvas.ForceUpdateCanvases();
                needDisplayMessage = false;
                messagesGO.ForEach(msgGo =>
                {
                    NewChatMessageBlock msgBlock = msgGo.GetComponent<NewChatMessageBlock>();
                    msgBlock.needVisualize = false;
                    msgBlock.canvasGroup.alpha = 1;
                });

                // Stops any running fade, since it would keep lowering the alpha just set, and
                // restarts the visible-time wait; a frozen or menu view stays fully visible.
                MakeAllOpaqueInstantly();
                needUpdatePanel = true;
                if (textMessageCoroutine != null)
                    coroutineHelper.StopCoroutine(textMessageCoroutine);

                if (gameObject.activeSelf && needHideMessage && !dontUseCoroutine)
                {
                    textMessageCoroutine = coroutineHelper.StartCoroutine(ShowChatMessageWaiting());
                }
            }
            timer = 0;
        }
        else
        {
            timer += Time.deltaTime;
        }
        // Enter first focuses an empty field; a second Enter, or one with text typed, closes any
        // open sticker panel and sends. Enter on an active but empty field only unfocuses it,
        // since SendInputFieldText ignores empty text.
        if (Input.GetKeyDown(KeyCode.Return) && !needHideMessage)
        {
            if (chatIsActive || messageInputField.text != "")
            {
                chatIsActive = false;
                messageInputField.DeactivateInputField();
                if (StickerPanelIsActive)
                {
                    OpenOrCloseStickerPanel();
                }
                SendInputFieldText();
            }
            else
            {
                chatIsActive = true;
                messageInputField.ActivateInputField();
            }
        }
    }

    /// <summary>
    /// The fades run on coroutineHelper, not on this object, so they would keep running after it is
    /// disabled unless stopped here.
    /// </summary>
    private void OnDisable()
    {
        if (textMessageCoroutine != null)
            coroutineHelper.StopCoroutine(textMessageCoroutine);

        if (stickerPanelCoroutine != null)
            coroutineHelper.StopCoroutine(stickerPanelCoroutine);

        // The in-game view outside the menu hides every block at once, so after re-enabling
        // nothing shows until the next message is revealed.
        if (MatchManager.Instance.MyState != MatchManager.State.InMenu && IsInGameChat)
        {
            messagesGO.ForEach(msgGo =>
            {
                var msgBlock = msgGo.GetComponent<NewChatMessageBlock>();
                if (msgBlock.canvasGroup.alpha != 0)
                    msgBlock.canvasGroup.alpha = 0;
            });
        }
        spawnMessageTime = 0;
    }

    /// <summary>
    /// Switches between the sticker panel and the message panel; opening makes the panel fully
    /// opaque and starts the countdown that closes it again on its own.
    /// </summary>
    public void OpenOrCloseStickerPanel()
    {
        if (stickerPanel.activeInHierarchy)
        {
            messagePanel.SetActive(true);
            stickerPanel.SetActive(false);
            isOpenedAndUse = false;
            notUseStickerWaitCooldown = 0;
            stickerModeEnabledMask.enabled = false;
        }
        else
        {
            messagePanel.SetActive(false);
            stickerPanel.SetActive(true);
            isOpenedAndUse = true;
            notUseStickerWaitCooldown = 0;
            stickerModeEnabledMask.enabled = true;

            MakeStickerPanelOpaqueInstantly();

            if (stickerPanelCoroutine != null)
                coroutineHelper.StopCoroutine(stickerPanelCoroutine);
            stickerPanelCoroutine = coroutineHelper.StartCoroutine(StickerWaiting());
        }
    }

    /// <summary>
    /// One button per sprite in list order; SendSticker turns a sprite back into its list index and
    /// receivers look it up in their own list, so the sticker order must be the same on every
    /// client.
    /// </summary>
    private void SpawnStickerButton()
    {
        foreach (Sprite buttonSprite in stickers)
        {
            GameObject button = Instantiate(stickerButtonPrefab, stickerPanelGroup.transform);
            button.GetComponentInChildren<StickerButton>().sticker = buttonSprite;
            button.GetComponentInChildren<Image>().sprite = buttonSprite;
        }
    }

    public void ActivateMessageInputField()
    {
        if (stickerPanel.activeInHierarchy)
        {
            OpenOrCloseStickerPanel();
        }
        messageInputField.ActivateInputField();
    }

    /// <summary>
    /// Works only while the view is active in the hierarchy; disabled views neither send nor clear
    /// the field.
    /// </summary>
    public void SendInputFieldText()
    {
        if (gameObject.activeInHierarchy && !string.IsNullOrEmpty(messageInputField.text))
        {
            string resultMessage = messageInputField.text;

            // Removes each "<sprite=" tag up to its next '>', or to the end when no '>' follows:
            // "hi <sprite=3> there" becomes "hi  there" and "abc<sprite=1" becomes "abc".
            while (resultMessage.Contains("<sprite="))
            {
                int spriteStart = resultMessage.IndexOf("<sprite=");
                int spriteEnd = resultMessage.IndexOf('>', spriteStart);
                resultMessage = resultMessage.Substring(0, spriteStart) + (spriteEnd < 0 ? "" : resultMessage.Substring(spriteEnd + 1));
            }

            // Text that held only tags is not sent, but the field is still cleared. Text longer
            // than maxMessageCountSymbols (one line, as maxMessageLengthForOneLine) is cut to that many characters.
            if (!string.IsNullOrEmpty(resultMessage))
            {
                if (resultMessage.Length > maxMessageCountSymbols)
                {
                    resultMessage = resultMessage.Substring(0, maxMessageCountSymbols);
                }
                NetworkManager.Instance.SendChatTextMessage(resultMessage);
            }
            messageInputField.text = "";
        }
    }

    /// <summary>
    /// A sprite not in the list gives index -1, which receivers' bounds check drops.
    /// </summary>
    public void SendSticker(Sprite sticker)
    {
        if (gameObject.activeInHierarchy)
        {
            int stickerNumber = stickers.IndexOf(sticker);
            NetworkManager.Instance.SendChatStickerMessage(stickerNumber);
        }
    }

    /// <summary>
    /// Does not reset spawnMessageTime, so if it has already passed timeDisplayMessage the fade
    /// starts on the next frame.
    /// </summary>
    public void StartShowChatMessageWaitingCoroutine()
    {
        if (textMessageCoroutine != null)
            coroutineHelper.StopCoroutine(textMessageCoroutine);
        textMessageCoroutine = coroutineHelper.StartCoroutine(ShowChatMessageWaiting());
    }

    /// <summary>
    /// The "PURCHASED_PREMIUM" property must be present and hold a PremiumType for the cast;
    /// players with None get nonPremiumPlayerColor, others the colour from IAPManager.
    /// </summary>
    private string GetColoredNickForChat(PhotonPlayer player)
    {
        if ((PremiumType)player.CustomProperties["PURCHASED_PREMIUM"] == PremiumType.None)
        {
            return "<color=#" + ColorUtility.ToHtmlStringRGB(nonPremiumPlayerColor) + ">" + player.NickName + "</color>";
        }
        return "<color=#" + IAPManager.Instance.GetPlayerNickColor(player) + ">" + player.NickName + "</color>";
    }
    /// <summary>
    /// Checks three colour codes in order and replaces only the first one found with a single
    /// shared code; a nick with none of them is returned as it is.
    /// </summary>
    private string ChangeColorForNick(string nick)
    {
        if (nick.Contains("FFFFFF"))
            return nick.Replace("FFFFFF", "ACF1FF");
        if (nick.Contains("D89CFF"))
            return nick.Replace("D89CFF", "ACF1FF");
        if (nick.Contains("FFB142"))
            return nick.Replace("FFB142", "ACF1FF");
        return nick;
    }

    /// <summary>
    /// Sets alpha only; callers stop the fade first, or it would keep lowering the alpha on the
    /// next frame.
    /// </summary>
    public void MakeAllOpaqueInstantly()
    {
        messagesGO.ForEach(msgGo =>
        {
            var msgBlock = msgGo.GetComponent<NewChatMessageBlock>();
            msgBlock.canvasGroup.alpha = 1;
        });
    }

    private void MakeStickerPanelOpaqueInstantly()
    {
        stickerViewCanvasGroup.alpha = 1;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame while the list is emptied at once, so a running
    /// fade meets the dead blocks as null and drops them.
    /// </summary>
    public void RemoveMessages()
    {
        foreach (GameObject msg in messagesGO)
        {
            Destroy(msg);
        }
        messagesGO.RemoveRange(0, messagesGO.Count);
    }

    /// <summary>
    /// Keeps the sticker panel opaque and halts its close countdown while a sticker is being
    /// pressed.
    /// </summary>
    public void OnPointerStickerDown()
    {
        MakeStickerPanelOpaqueInstantly();
        notUseStickerWaitCooldown = 0;
        isOpenedAndUse = true;
        if (stickerPanelCoroutine != null)
            coroutineHelper.StopCoroutine(stickerPanelCoroutine);
    }

    /// <summary>
    /// Starts a fresh close countdown from zero when the press ends.
    /// </summary>
    public void OnPointerStickerUp()
    {
        isOpenedAndUse = false;
        stickerPanelCoroutine = coroutineHelper.StartCoroutine(StickerWaiting());
    }

    /// <summary>
    /// Touching the list stops the fade, shows every block and marks the list as dragged so Update
    /// stops snapping it to the bottom.
    /// </summary>
    public void OnPointerDown()
    {
        if (textMessageCoroutine != null)
            coroutineHelper.StopCoroutine(textMessageCoroutine);

        MakeAllOpaqueInstantly();
        isSlided = true;
    }

    /// <summary>
    /// Resets the idle counter that SliderWaiting counts against notUseSliderTime.
    /// </summary>
    public void OnPointerUp()
    {
        notUsedWaitCooldown = 0;

        // Releasing within 0 to 0.35 of the bottom, the 0 position Update scrolls to, ends the
        // drag so snapping resumes; at 0.2 isSlided clears, while at 0.6 it stays set until
        // AddingTransparency finishes. The menu view always clears it.
        if (scrollRect.verticalScrollbar.value >= 0f && scrollRect.verticalScrollbar.value <= 0.35f || !needHideMessage)
        {
            isSlided = false;
        }
        // In the menu view, or while frozen, no fade follows the release and the messages stay
        // fully visible.
        if (needHideMessage && !dontUseCoroutine)
        {
            textMessageCoroutine = coroutineHelper.StartCoroutine(SliderWaiting());
        }
    }
}
