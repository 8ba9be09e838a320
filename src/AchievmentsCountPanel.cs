/*
 * Shows received achievements against the total as "received/all". The text refreshes when the
 * panel is enabled, when an achievement is reported, and when achievements are filled from the
 * social platform.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievmentsCountPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField] private Text text;
    public void OnInitializeUI()
    {
        AchievmentManager.reportAchievmentEvent += OnReportAchievment;
        AchievmentManager.fillAchievementsFromSocialEvent += UpdateText;

        UpdateText();
    }

    private void OnDestroy()
    {
        // These static events keep a reference to this panel, so the handlers are removed here to
        // stop calls into a destroyed object.
        AchievmentManager.reportAchievmentEvent -= OnReportAchievment;
        AchievmentManager.fillAchievementsFromSocialEvent -= UpdateText;
    }

    private void OnEnable()
    {
        UpdateText();
    }

    private void OnReportAchievment(string achievmentTerm, int reward)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        text.text = ManagerBase<AchievmentManager>.Instance.CountReceivedAcheivments + "/" + ManagerBase<AchievmentManager>.Instance.CountAllAchievments;
    }
}
