/*
 * Supplies values for named parameters inside I2 localization texts. GetParameterValue maps a
 * parameter name to a string taken from settings, network ping, level pass times, load and ready
 * countdowns, or ad charge. Start sets isStarted and re-localizes everything, so texts that
 * received null before then are filled.
 */
using I2.Loc;
using System;
using UnityEngine;

/// <summary>
/// Динамическая локализация
/// </summary>
public class DynamicLocalization : RegisterGlobalParameters
{
    private bool isStarted = false;
    private long levelTimeSec;

    private void Start()
    {
        isStarted = true;
        LocalizationManager.LocalizeAll(true);
    }

    /// <summary>
    /// Подготавливается значение для вставки в тект страин локализации
    /// </summary>
    /// <param name="paramName">имя параметра</param>
    public override string GetParameterValue(string paramName)
    {
        // Before Start has run, every parameter resolves to null.
        if (!isStarted)
            return null;

        // These names match exactly. The names handled below are matched by prefix and suffix or
        // by exact name.
        switch (paramName)
        {
            case "ResolutionSetting":
                return string.Format("{0}X{1}", ManagerBase<SettingsManager>.Instance.curResolutionWidth, ManagerBase<SettingsManager>.Instance.curResolutionHeight);
            case "FOVSetting":
                return ManagerBase<SettingsManager>.Instance.curFieldOfView.ToString();
            case "ParticlesSetting":
                return ((int)ManagerBase<SettingsManager>.Instance.curParticlesPercent).ToString();
            case "ping":
                return PhotonNetwork.GetPing().ToString();
        }

        // Uses the best pass time of the selected level. M gives minutes and S gives seconds, and
        // an unpassed level shows a dash. A passed level with any other suffix falls through to
        // the final null.
        if (paramName.StartsWith("levelTime"))
        {
            var levelPassState = ManagerBase<GameProgressManager>.Instance.GetLevelPassState(SelectedLevelPanel.SelectedLevel);
            if (levelPassState != null && levelPassState.IsLevelPassed)
            {
                TimeUtils.SecondsToMS(Convert.ToInt64(levelPassState.bestLevelPassTime), out int min, out int sec);
                if (paramName.EndsWith("M"))
                {
                    return min.ToString();
                }
                else if (paramName.EndsWith("S"))
                {
                    return sec.ToString();
                }
            }
            else
            {
                return "-";
            }
        }
        else if (paramName == "playersWaitSec")
        {
            return ManagerBase<LevelLoadManager>.Instance.LoadTimeLeft.ToString();
        }
        else if (paramName == "getReadySec")
        {
            return ManagerBase<MatchManager>.Instance.GetReadySec.ToString();
        }
        else if (paramName.StartsWith("holeTime"))
        {
            // Uses the current level, where float.MaxValue means no time has been recorded and
            // yields an empty string. H gives hours, M gives minutes, and any other suffix gives
            // seconds.
            var passState = ManagerBase<GameProgressManager>.Instance.CurLevelPassState;
            if (passState != null && passState.bestLevelPassTime != float.MaxValue)
            {
                TimeUtils.SecondsToHMS(Convert.ToInt64(passState.bestLevelPassTime), out int hour, out int min, out int sec);
                if (paramName.EndsWith("H"))
                {
                    return hour.ToString();
                }
                else if (paramName.EndsWith("M"))
                {
                    return min.ToString();
                }
                else
                {
                    return sec.ToString();
                }
            }
            return "";
        }
        else if(paramName == "bannerFrequency")
        {
            return ManagerBase<AdsManager>.Instance.BannerFrequencyMin.ToString();
        }
        else if (paramName == "TimeToDischarge")
        {
            // The minutes of charge left, rounded up: BannerCooldownSec counts the seconds used.
            return Mathf.CeilToInt(ManagerBase<AdsManager>.Instance.BannerFrequencyMin - ManagerBase<AdsManager>.Instance.BannerCooldownSec / 60f).ToString();
        }

        // Names not recognized above resolve to null.
        return null;
    }
}
