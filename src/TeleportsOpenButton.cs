/*
 * Opens and closes the teleport panel. At UI initialization it shows itself only if the debug
 * parameters enable the teleport panel.
 */
using UnityEngine;

public class TeleportsOpenButton : MonoBehaviour, IInitializableUI
{
    [SerializeField] private GameObject teleportsPanelGO;

    public void OpenPanel()
    {
        teleportsPanelGO.SetActive(true);
    }

    public void ClosePanel()
    {
        teleportsPanelGO.SetActive(false);
    }

    public void OnInitializeUI()
    {
        gameObject.SetActive(ManagerBase<DebugManager>.Instance.CurParams.teleportPanel);
    }
}
