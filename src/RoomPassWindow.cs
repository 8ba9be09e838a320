/*
 * Asks for the password of a protected room and reports the outcome through the callback handed to
 * SetupAndOpen. The typed text is hashed with the room's ROOM_ID and compared with the stored
 * ROOM_PASS value. A match reports true; a mismatch keeps the window open, switches the
 * placeholder to an error term and tints it and the lock icon. Disabling the window reports false,
 * and Escape returns to the room list.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// инфо о комнате
/// попытка ввести пароль
/// нет - назад
/// да - вход
/// вход успешен - в коомнату
/// вход не успешен - назад
/// вход успешен
/// </summary>
public class RoomPassWindow : Window
{
    [SerializeField]
    private InputField passInputField;
    [SerializeField]
    private LocalizationParamsManager titleParam;
    [SerializeField]
    private Text passPlaceholderText;
    [SerializeField]
    private Localize passPlaceholderLoc;
    [SerializeField]
    private Image lockIconImg;
    [SerializeField]
    private Color normalCol;
    [SerializeField]
    private Color badPassColor;

    /// <summary>
    /// Stays set after use, so every later disable calls it with false again. RoomRow.OnPassEntered
    /// ignores false.
    /// </summary>
    private System.Action<bool> EndCallback;

    public static RoomPassWindow Instance { get; private set; }

    public RoomInfo roomInfo { get; private set; }

    protected override void OnInit()
    {
        if (Instance == this)
            return;

        Instance = this;
    }

    /// <summary>
    /// Every showing starts from the neutral placeholder, normal colours and an empty field, which
    /// clears any earlier wrong-password state.
    /// </summary>
    private void OnEnable()
    {
        passPlaceholderLoc.SetTerm("RoomEnterPassPanel/RoomEnterPassPlaceholder");
        lockIconImg.color = normalCol;
        passPlaceholderText.color = normalCol;
        passInputField.text = "";
    }
    private void OnDisable()
    {
        if(EndCallback != null)
            EndCallback(false);
    }

    public void SetupAndOpen(RoomRow roomRow, System.Action<bool> EndCallback)
    {
        roomInfo = roomRow.roomInfo;

        // For rooms without ROOM_PASS, nothing opens and the callback is not stored.
        if (NetworkManager.Instance.ContainsCustomProperty(roomInfo, "ROOM_PASS"))
        {
            titleParam.SetParameterValue("RoomPassName", NetworkManager.Instance.GetDisplayedRoomName(roomInfo), true);
            titleParam.OnLocalize();
            this.EndCallback = EndCallback;
            Open();
        }
    }

    //сравнить введенный пароль с паролем комнаты
    public void TryEnterRoom()
    {
        //если пароль правильный - вход в комнату
        if (NetworkManager.Instance.GetCustomProperty<string>(roomInfo, "ROOM_PASS") == NetworkManager.Instance.HashRoomPass(NetworkManager.Instance.GetCustomProperty<int>(roomInfo, "ROOM_ID"), passInputField.text))
        {
            if(EndCallback != null)
                EndCallback(true);
        }
        //если пароль неверный - окна не закрылись, вследствии чего игрок может обратно ввести нужный пароль
        else
        {
            passPlaceholderLoc.SetTerm("RoomEnterPassPanel/RoomEnterPassIncorectPlaceholder");
            passPlaceholderText.color = badPassColor;
            lockIconImg.color = badPassColor;
            // Clearing the wrong text lets the input field show the error placeholder in its
            // place.
            passInputField.text = "";
            passPlaceholderLoc.OnLocalize(false);
        }
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
            RoomsListWindow.Instance.Open();
    }
}
