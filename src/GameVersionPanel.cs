/*
 * Fills the localized version label during UI initialization by setting its version parameter to
 * the configured game version number.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GameVersionPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField] private LocalizationParamsManager versionLocParams;
    /// <summary>
    /// Must match the parameter name used inside the localized term.
    /// </summary>
    string gameVersionNumberParam = "gameVersionNumber";

    public void OnInitializeUI()
    {
        versionLocParams.SetParameterValue(gameVersionNumberParam, ManagerBase<GameConfigManager>.Instance.GameVersionNumber);
    }

}
