using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list of options that opens over the window it was called from. A choice reopens that window
/// first and then goes to the callback, so the callback sees its own window open.
/// </summary>
public class DropdownWindow : Window
{
    public class DropdownOption
    {
        public object Option { get; private set; }
        public string Term { get; private set; }
        public LocalizationParamsManager.ParamValue[] ParamValues { get; private set; }

        public DropdownOption(object option, string term, params LocalizationParamsManager.ParamValue[] paramValues)
        {
            Option = option;
            Term = term;
            ParamValues = paramValues;
        }

        /// <summary>
        /// Replaces the parameter values; the list shows them the next time it opens.
        /// </summary>
        public void SetLocalizeParamValues(LocalizationParamsManager.ParamValue[] paramValues)
        {
            ParamValues = paramValues;
        }
    }

    private const string LevelsTitleTerm = "DropdownTitles/ChooseLevelDropdownTitle";

    public static DropdownWindow Instance { get; private set; }

    [SerializeField]
    private Localize titleLoc;
    // One row: a Button, and a Localize with a LocalizationParamsManager and a Text.
    [SerializeField]
    private GameObject optionRowPrefab;
    [SerializeField]
    private Transform content;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Color optionColor;
    [SerializeField]
    private Color currentOptionColor;

    /// <summary>
    /// The random level, then one option per level: "RandomLevel", "Level1", "Level2"...
    /// </summary>
    public List<DropdownOption> levelOptions = new List<DropdownOption>();

    private List<GameObject> rows = new List<GameObject>();
    private List<DropdownOption> options;
    private Action<DropdownOption> onSelect;
    private Window prevWindow;

    protected override void OnInit()
    {
        if (Instance == this)
            return;

        Instance = this;
        levelOptions.Add(new DropdownOption(LevelNameConsts.RandomLevel, LevelNameConsts.GetShortLevelTerm(LevelNameConsts.RandomLevel)));
        Database.LevelsData.ForEach(levelData =>
        {
            var levelName = "Level" + levelData.levelNumber;
            levelOptions.Add(new DropdownOption(levelName, LevelNameConsts.GetShortLevelTerm(levelName)));
        });
    }

    /// <param name="scrollToCurrent">Scrolls a long list to the current option instead of the top.</param>
    public void OpenGeneric(string titleTerm, DropdownOption currentOption, List<DropdownOption> options,
        Action<DropdownOption> onSelect, bool scrollToCurrent = false)
    {
        if (CurWindow != this)
            prevWindow = CurWindow;
        this.options = options;
        this.onSelect = onSelect;

        // Opened first, so the rows are active when their Localize components fill their texts.
        Open();
        titleLoc.SetTerm(titleTerm);

        for (int i = 0; i < options.Count; i++)
        {
            if (i == rows.Count)
            {
                int index = i;
                var newRow = Instantiate(optionRowPrefab, content);
                newRow.GetComponent<Button>().onClick.AddListener(() => SelectOption(index));
                rows.Add(newRow);
            }

            var row = rows[i];
            row.SetActive(true);
            var loc = row.GetComponentInChildren<Localize>(true);
            var locParams = loc.GetComponent<LocalizationParamsManager>();
            locParams._Params.Clear();
            if (options[i].ParamValues != null)
            {
                foreach (var param in options[i].ParamValues)
                    locParams.SetParameterValue(param.Name, param.Value, false);
            }
            loc.SetTerm(options[i].Term);
            loc.GetComponent<Text>().color = options[i] == currentOption ? currentOptionColor : optionColor;
        }

        for (int i = options.Count; i < rows.Count; i++)
            rows[i].SetActive(false);

        // 1 is the top of the list and 0 its bottom.
        int currentIndex = options.IndexOf(currentOption);
        if (scrollToCurrent && currentIndex >= 0 && options.Count > 1)
            scrollRect.verticalNormalizedPosition = 1f - (float)currentIndex / (options.Count - 1);
        else
            scrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Offers the random level and the levels up to maxAllowedLevel.
    /// </summary>
    public void OpenLevels(DropdownOption currentOption, int maxAllowedLevel, Action<DropdownOption> onSelect)
    {
        var allowedOptions = levelOptions.FindAll(x => LevelNameConsts.IsRandomLevel((string)x.Option) ||
            Convert.ToInt32(((string)x.Option).Substring("Level".Length)) <= maxAllowedLevel);
        OpenGeneric(LevelsTitleTerm, currentOption, allowedOptions, onSelect, true);
    }

    /// <summary>
    /// The option row's button: reopens the previous window, then passes the choice on.
    /// </summary>
    public void SelectOption(int index)
    {
        var option = options[index];
        var callback = onSelect;
        onSelect = null;
        prevWindow.Open();
        callback?.Invoke(option);
    }

    /// <summary>
    /// Back without a choice; the callback is not called.
    /// </summary>
    public void Close()
    {
        onSelect = null;
        prevWindow.Open();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Close();
    }
}
