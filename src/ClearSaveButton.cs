/*
 * Button that wipes saved progress; it stays visible only when the current debug parameters enable
 * the clear-save button.
 */
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClearSaveButton : MonoBehaviour, IInitializableUI
{
    public void OnInitializeUI()
    {
        gameObject.SetActive(ManagerBase<DebugManager>.Instance.CurParams.clearSaveButton);
    }

    public void ClearSave()
    {
        ManagerBase<SaveManager>.Instance.ClearSave();
    }
}
