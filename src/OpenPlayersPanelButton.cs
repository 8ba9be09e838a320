using UnityEngine;

/// <summary>
/// Поставить в объект кнопки в сцене Меню. Он будет автоматически включать активность у кнопки, когда будет выключен оффлайн режим.
/// </summary>
public class OpenPlayersPanelButton : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    private PlayersPanel playersPanel;

    public void OnInitializeUI()
    {
        NetworkManager.SwitchMultiplayerEvent += UpdateButtonState;
        UpdateButtonState();
    }

    private void OnDestroy()
    {
        NetworkManager.SwitchMultiplayerEvent -= UpdateButtonState;
    }

    private void UpdateButtonState()
    {
        gameObject.SetActive(PhotonNetwork.offlineMode == false);
    }

    public void OpenPlayersPanel()
    {
        playersPanel.ChangeActiveState();
    }
}
