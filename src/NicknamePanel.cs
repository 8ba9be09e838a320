/*
 * Keeps the nickname field in step with the saved setting and the Photon player name, and hides
 * the panel in offline mode. The panel refreshes on initialization, on a multiplayer switch and
 * when a save finishes loading. It refills the field on enable, and when editing ends it pads,
 * stores and saves the name.
 */
using UnityEngine;
using UnityEngine.UI;

public class NicknamePanel : MonoBehaviour, IInitializableUI
{
    [SerializeField] private InputField inputField;

    [SerializeField] private GameObject wrongNickFrame;

    [SerializeField] private bool isNoUsersPanel;

    private static bool isUserIdConfigured;

    public void OnInitializeUI()
    {
        gameObject.SetActive(false);

        NetworkManager.SwitchMultiplayerEvent += UpdatePanel;
        SaveManager.LoadEndEvent += UpdatePanel;

        UpdatePanel();
    }

    private void OnDestroy()
    {
        NetworkManager.SwitchMultiplayerEvent -= UpdatePanel;
        SaveManager.LoadEndEvent -= UpdatePanel;
    }

    private void OnEnable()
    {
        // Without the managers there are no settings to read, so the field is left as it is.
        if (!Managers.IsExist)
        {
            return;
        }

        string nickname = ManagerBase<SettingsManager>.Instance.nickName;
        inputField.text = nickname;

        // Only the no-users variant falls back to the default nickname when none is saved; other
        // panels leave the field empty.
        if (isNoUsersPanel && string.IsNullOrEmpty(nickname))
        {
            inputField.text = ManagerBase<SettingsManager>.Instance.defaultNickName;
        }

        if (!string.IsNullOrEmpty(inputField.text))
        {
            PhotonNetwork.playerName = inputField.text;
        }
    }

    public void OnInputEnd()
    {
        if (!string.IsNullOrEmpty(inputField.text))
        {
            // Names shorter than four characters are padded with '?' before they are sent to
            // Photon and saved locally. For example, "Al" becomes "Al??".
            if (inputField.text.Length < 4)
            {
                while (inputField.text.Length < 4)
                {
                    inputField.text += '?';
                }
            }

            PhotonNetwork.playerName = inputField.text;
            ManagerBase<SettingsManager>.Instance.nickName = inputField.text;
            ManagerBase<SaveManager>.Instance.SaveLocal();

            wrongNickFrame.SetActive(false);
        }
        else
        {
            // An empty field is neither stored nor sent to Photon; only the warning frame is
            // shown.
            wrongNickFrame.SetActive(true);
        }
    }

    private void UpdatePanel()
    {
        // The active state is set first, so in offline mode the panel is hidden but its field and
        // frame are still refreshed.
        gameObject.SetActive(!PhotonNetwork.offlineMode);

        inputField.text = ManagerBase<SettingsManager>.Instance.nickName;

        if (string.IsNullOrEmpty(inputField.text))
        {
            if (isNoUsersPanel)
            {
                inputField.text = ManagerBase<SettingsManager>.Instance.defaultNickName;
                PhotonNetwork.playerName = inputField.text;

                wrongNickFrame.SetActive(false);
            }
            else
            {
                wrongNickFrame.SetActive(true);
            }
        }
        else
        {
            PhotonNetwork.playerName = inputField.text;
            wrongNickFrame.SetActive(false);
        }
    }
}
