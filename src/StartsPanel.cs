/*
 * Shows earned stars out of the maximum as "cur/max", refreshed at initialization, whenever a
 * level is passed, and after each save load.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartsPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField] private Text text;

    public void OnInitializeUI()
    {
        UpdateText();
        GameProgressManager.LevelPassedEvent += UpdateText;
        SaveManager.LoadEndEvent += UpdateText;
    }

    private void OnDestroy()
    {
        // Without this, the static events would keep calling a destroyed panel.
        GameProgressManager.LevelPassedEvent -= UpdateText;
        SaveManager.LoadEndEvent -= UpdateText;
    }

    private void UpdateText()
    {
        text.text = string.Format("{0}/{1}", ManagerBase<GameProgressManager>.Instance.CurStars, ManagerBase<GameProgressManager>.Instance.MaxStars);
    }
}
