/*
 * Drives a toggle button for the frame-rate cap. A stored setting of 40 shows the on sprite and
 * caps at 40; any other value shows the off sprite and caps at 60. The state is applied when the
 * UI initializes and again after every save load.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrameRateUnlock : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    private Sprite onSprite;
    [SerializeField]
    private Sprite offSprite;
    [SerializeField]
    private Button currentButton;

    public void OnInitializeUI()
    {
        UpdateMaxFrameRate();
        SaveManager.LoadEndEvent += UpdateMaxFrameRate;
    }

    private void OnDestroy()
    {
        SaveManager.LoadEndEvent -= UpdateMaxFrameRate;
    }

    private void UpdateMaxFrameRate()
    {
        if (ManagerBase<SettingsManager>.Instance.currentMaxFrameRate == 40)
        {
            currentButton.image.sprite = onSprite;
            Application.targetFrameRate = 40;
        }
        else
        {
            currentButton.image.sprite = offSprite;
            Application.targetFrameRate = 60;
        }
    }

    /// <summary>
    /// Flips between 40 and 60, and any stored value other than 40 becomes 40. The new cap and
    /// sprite are then applied at once.
    /// </summary>
    public void SwitchMaxFrameRate()
    {
        if (ManagerBase<SettingsManager>.Instance.currentMaxFrameRate == 40)
            ManagerBase<SettingsManager>.Instance.currentMaxFrameRate = 60;
        else
            ManagerBase<SettingsManager>.Instance.currentMaxFrameRate = 40;
        UpdateMaxFrameRate();
    }
}
