/*
 * Recolors a background image by the type of the selected or loaded level, and flips it upside
 * down during play. Level selection, scene loads and match state changes drive it once
 * OnInitializeUI subscribes to them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LevelBackground : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    private Image backImg;
    [SerializeField]
    private RectTransform backTransform;
    [SerializeField]
    private bool isSettingsWindow;
    [SerializeField]
    private bool dontRotate;

    /// <summary>
    /// Starts at AllMask; the color changes only when a level's type differs from the stored value.
    /// </summary>
    private Database.LevelType currentLevelType = Database.LevelType.AllMask;

    public void OnInitializeUI()
    {
        SelectedLevelPanel.SelectLevelEvent += OnSelectLevel;
        MatchManager.ChangeStateEvent += OnChangeState;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SelectedLevelPanel.SelectLevelEvent -= OnSelectLevel;
        MatchManager.ChangeStateEvent -= OnChangeState; 
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSelectLevel(string levelName)
    {
        var levelType = Database.GetLevelData(levelName).levelType;
        // Backgrounds flagged as the settings window never recolor and keep the stored type
        // unchanged.
        if (currentLevelType != levelType && !isSettingsWindow)
        {
            currentLevelType = levelType;
            backImg.color = ColorManager.Instance.GetColorByLevelType(currentLevelType);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Skips any scene whose lowercased name contains "menu", as well as scenes without level
        // data.
        if (!scene.name.ToLower().Contains("menu") && Database.GetLevelData(scene.name) != null)
            OnSelectLevel(scene.name);
    }

    private void OnChangeState(MatchManager.State prevState, MatchManager.State curState)
    {
        if (!dontRotate)
        {
            // Only the menu and playing states set a rotation; other states leave it as is, and
            // dontRotate disables this entirely.
            if (curState == MatchManager.State.InMenu)
                backTransform.localEulerAngles = new Vector3(0, 0, 0);
            else if (curState == MatchManager.State.Playing)
                backTransform.localEulerAngles = new Vector3(0, 0, 180);
        }
    }
}
