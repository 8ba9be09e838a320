/*
 * Represents one entry in the campaign level list. Given a scene name, it shows the level's
 * localized name, terrain icon, earned stars and lock state, and redraws itself after a save load
 * or when re-enabled. It listens for SelectedLevelPanel selections to show a highlight frame. When
 * it becomes the highlighted entry, it raises the static selectButtonEvent that the level list
 * uses for scrolling. Pressing it forwards the scene name to the campaign window.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    [SerializeField] private Text levelNameText;
    [SerializeField] private Localize levelNameLoc;
    [SerializeField] private Image levelTypeImg;
    [SerializeField] private Sprite sandSprite;
    [SerializeField] private Sprite iceSprite;
    [SerializeField] private Sprite natureSprite;
    [SerializeField] private Image firstStarImg;
    [SerializeField] private Image secondStarImg;
    [SerializeField] private Image thirdStarImg;
    [SerializeField] private Sprite starSprite;
    [SerializeField] private Sprite starEmptySprite;
    [SerializeField] private GameObject levelActiveFrame;
    [SerializeField] private GameObject lockIcon;

    /// <summary>
    /// Stays null until SetupLevelButton runs, and UpdateButton relies on that to skip buttons that
    /// were never set up.
    /// </summary>
    public string SceneName { get; private set; }

    public delegate void SelectButtonHandler();//определяем пустой делегат
    public static event SelectButtonHandler selectButtonEvent;//определяем событие с невозвращаемым типом данных
    /// <summary>
    /// Reads the highlight frame's active state, so it is true only after OnSelectLevel has matched
    /// this button to the selected level.
    /// </summary>
    public bool IsElemSelected
    {
        get
        {
            if (levelActiveFrame.activeSelf)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Also called from UpdateButton, so every call removes handlers before adding them to keep
    /// exactly one subscription of each.
    /// </summary>
    public void SetupLevelButton(string sceneName)
    {
        SelectedLevelPanel.SelectLevelEvent -= OnSelectLevel;//если не отпишемся, то будем словить касание того и других кнопок
        SaveManager.LoadEndEvent -= UpdateButton;
        SaveManager.LoadEndEvent += UpdateButton;

        SelectedLevelPanel.SelectLevelEvent += OnSelectLevel;

        Button levelButton = this.GetComponent<Button>();

        SceneName = sceneName;


        Database.LevelData ld = Database.GetLevelData(sceneName);

        GameProgressManager.LevelPassState passState = ManagerBase<GameProgressManager>.Instance.GetLevelPassState(sceneName);

        // For example, level number 5 gives the term "FullLevelNames/Level5Full".
        levelNameLoc.SetTerm(string.Format("FullLevelNames/Level{0}Full", ld.levelNumber));
        // Any level type other than Sand or Ice falls back to the nature sprite.
        if (ld.levelType == Database.LevelType.Sand)
        {
            levelTypeImg.sprite = sandSprite;
        }
        else if (ld.levelType == Database.LevelType.Ice)
        {
            levelTypeImg.sprite = iceSprite;
        }
        else
        {
            levelTypeImg.sprite = natureSprite;
        }

        // Stars are read from the highest tier down. A nonzero count at index 2 fills all three,
        // at index 1 fills two, and at index 0 fills one. A passed level with all three counts at
        // zero keeps whatever sprites were set before.
        if (passState != null && passState.IsLevelPassed)
        {
            if (passState.levelPassedByStars[2] > 0)
            {
                firstStarImg.sprite = starSprite;
                secondStarImg.sprite = starSprite;
                thirdStarImg.sprite = starSprite;
            }
            else if (passState.levelPassedByStars[1] > 0)
            {
                firstStarImg.sprite = starSprite;
                secondStarImg.sprite = starSprite;
                thirdStarImg.sprite = starEmptySprite;
            }
            else if (passState.levelPassedByStars[0] > 0)
            {
                firstStarImg.sprite = starSprite;
                secondStarImg.sprite = starEmptySprite;
                thirdStarImg.sprite = starEmptySprite;
            }
        }
        else
        {
            firstStarImg.sprite = starEmptySprite;
            secondStarImg.sprite = starEmptySprite;
            thirdStarImg.sprite = starEmptySprite;
        }

        // A level is locked when it has not been passed and its number is above the next level's.
        // For example, if the next level is 4, unpassed levels 5 and up are locked while level 4
        // stays open.
        bool closeLevelByProgress = GameProgressManager.Instance.GetAllPassedLevels().Contains(ld) == false && GameProgressManager.Instance.GetNextLevel().levelNumber < ld.levelNumber;
        // A locked button hides its stars, icon and name, shows the lock icon, and cannot be
        // pressed.
        if (closeLevelByProgress)
        {
            firstStarImg.gameObject.SetActive(false);
            secondStarImg.gameObject.SetActive(false);
            thirdStarImg.gameObject.SetActive(false);
            levelTypeImg.gameObject.SetActive(false);
            levelNameText.gameObject.SetActive(false);
            lockIcon.gameObject.SetActive(true);
            levelButton.interactable = false;
        }
        else
        {
            firstStarImg.gameObject.SetActive(true);
            secondStarImg.gameObject.SetActive(true);
            thirdStarImg.gameObject.SetActive(true);
            levelTypeImg.gameObject.SetActive(true);
            levelNameText.gameObject.SetActive(true);
            lockIcon.gameObject.SetActive(false);
            levelButton.interactable = true;
        }
    }


    private void OnDestroy()
    {
        SelectedLevelPanel.SelectLevelEvent -= OnSelectLevel;
        SaveManager.LoadEndEvent -= UpdateButton;
    }
    /// <summary>
    /// Redraws stars and lock state every time the button is shown, since progress may have changed
    /// while it was hidden.
    /// </summary>
    private void OnEnable()
    {
        UpdateButton();
    }

    private void UpdateButton()
    {
        if (SceneName != null)
        {
            SetupLevelButton(SceneName);
        }
    }

    private void OnSelectLevel(string selectedLevel)
    {
        // A selected name equal to this scene name with "_Source" appended also counts as a match.
        if (SceneName == selectedLevel || SceneName + "_Source" == selectedLevel)
        {
            levelActiveFrame.SetActive(true);
        }
        else
        {
            levelActiveFrame.SetActive(false);
        }

        // Only the button whose frame just turned on raises the event, so one selection normally
        // produces one event.
        if (levelActiveFrame.activeSelf)
        {
            if (selectButtonEvent != null) selectButtonEvent();

        }
    }
    /// <summary>
    /// Does not touch the highlight frame itself; that frame changes only in OnSelectLevel.
    /// </summary>
    public void SelectLevel()
    {
        CampaignWindow.Instance.OnSelectLevel(SceneName);
    }
}
