/*
 * Builds the campaign and pause windows as inactive children of the UI root, wires the panels and
 * buttons each one needs, and returns each window to the caller.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static CampaignWindow BuildCampaign(Transform ui)
        {
            CampaignWindow campaign = Kit.Add<CampaignWindow>(ui, active: false);
            Transform c = campaign.transform;
            SelectedLevelPanel selected = Kit.Add<SelectedLevelPanel>(c);
            Kit.Set(campaign, "selectedLevelPanel", selected);
            Kit.Set(campaign, "backToMenuButton", Kit.Add<BackToMenuButton>(c));
            LevelsPanel levels = Kit.Add<LevelsPanel>(c);
            Kit.Set(levels, "buttonPrefab", Prefabs.LevelButton);
            // FindObjectOfType returns the SceneNamesContainer on the Managers object only if that
            // object already exists and is active, so the managers must be built before this;
            // otherwise the field gets null.
            Kit.Set(levels, "levelInfoContainer", Object.FindObjectOfType<SceneNamesContainer>());

            return campaign;
        }

        static PauseMenuWindow BuildPause(Transform ui)
        {
            PauseMenuWindow pause = Kit.Add<PauseMenuWindow>(ui, active: false);
            Transform p = pause.transform;
            Kit.Set(pause, "selectedLevelPanel", Kit.Add<SelectedLevelPanel>(p));
            Kit.Add<MainMenuButton>(p);
            Kit.Add<RestartButton>(p);
            Kit.Add<SettingsButton>(p);

            return pause;
        }
    }
}
