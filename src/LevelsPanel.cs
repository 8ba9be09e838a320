/*
 * Builds the campaign level list with one LevelButton per entry in Database.LevelsData, reordered
 * by level number. It scrolls the list so the highlighted level is in view. On the first selection
 * after initialization it scrolls once and then stops listening. After that it rescrolls each time
 * the panel is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelsPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField] private GameObject buttonPrefab;
    [SerializeField] private GameObject table;
    [SerializeField] private SceneNamesContainer levelInfoContainer;
    [SerializeField] private ScrollRect scrollRect;

    private bool isNewSession = true;
    public void OnInitializeUI() {

        SpawnLevelButtons(table.transform);

        LevelButton.selectButtonEvent += OnSelectButton;
    }

    public List<LevelButtonData> SpawnLevelButtons(Transform parent)
    {
        List<LevelButtonData> levelButtonsData = new List<LevelButtonData>();

        foreach (Database.LevelData ld in Database.LevelsData)
        {
            GameObject go = Instantiate(buttonPrefab, parent);
            LevelButton button = go.GetComponent<LevelButton>();

            button.SetupLevelButton(ld.sceneName);
            LevelButtonData levelButtonData = new LevelButtonData();
            levelButtonData.levelButton = button;
            levelButtonData.levelData = ld;
            levelButtonsData.Add(levelButtonData);
        }

        // Sorting and then setting sibling indices makes the on-screen order follow level numbers,
        // whatever order Database.LevelsData is in.
        levelButtonsData.Sort((LevelButtonData x, LevelButtonData y) => { return x.levelData.levelNumber.CompareTo(y.levelData.levelNumber); });

        levelButtonsData.ForEach(x => x.levelButton.transform.SetSiblingIndex(levelButtonsData.IndexOf(x)));

        return levelButtonsData;
    }

    private void OnSelectButton()
    {
        // The position counts all child buttons from the top, inactive ones included. For example,
        // index 5 of 20 gives 0.25, so the normalized position is 0.75, where 1 means the top.
        int listCount = GetComponentsInChildren<LevelButton>(true).Length;

        int index = GetComponentsInChildren<LevelButton>(true).ToList().IndexOf(GetComponentsInChildren<LevelButton>(true).First(x => x.IsElemSelected));

        float scrollValue = 0;
        if (index != 0)
        {
            scrollValue = (float)index / listCount;
        }

        scrollRect.verticalNormalizedPosition = 1 - scrollValue;

        // After the first scroll the panel stops listening for selections and relies on OnEnable
        // to rescroll.
        if (isNewSession)
        {
            LevelButton.selectButtonEvent -= OnSelectButton;
            isNewSession = false;
        }
    }

    private void OnDestroy()
    {
        LevelButton.selectButtonEvent -= OnSelectButton;
    }
    private void OnEnable()
    {
        if (!isNewSession)
        {
            OnSelectButton();
        }
    }

    public class LevelButtonData
    {
        public LevelButton levelButton;
        public Database.LevelData levelData;
    }
}
