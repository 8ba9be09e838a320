/*
 * Builds the Menu scene's single Managers object. BuildManagers adds each manager component to one
 * GameObject in a fixed order and sets up the few that need data. The level list from
 * Database.LevelsData goes into a SceneNamesContainer, which GameProgressManager then receives.
 * Premium, Sounds and Workshop each fill the manager they are handed, right after it is added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The Managers object of the Menu scene: every manager, kept across scenes.</summary>
        static void BuildManagers()
        {
            GameObject go = Kit.Obj("Managers");
            go.AddComponent<Managers>();
            go.AddComponent<SaveManager>();
            go.AddComponent<SettingsManager>();
            go.AddComponent<DebugManager>();
            go.AddComponent<GameConfigManager>();
            SceneNamesContainer levels = go.AddComponent<SceneNamesContainer>();
            // One LevelInfo per entry of Database.LevelsData, kept in data order and holding only
            // the scene name; an empty data list leaves the container empty.
            foreach (Database.LevelData level in Database.LevelsData)
            {
                levels.runtimeLevelsInfo.Add(new LevelInfo { name = level.sceneName });
            }
            go.AddComponent<PhotonView>();
            go.AddComponent<NetworkManager>();
            go.AddComponent<RoleManager>();
            go.AddComponent<NetworkTimer>();
            go.AddComponent<NetworkConnectionHelper>();
            go.AddComponent<MatchSetupManager>();
            go.AddComponent<MatchManager>();
            go.AddComponent<LevelLoadManager>();
            go.AddComponent<MoneyManager>();
            // GameProgressManager's levelInfoContainer is given the container filled above.
            Kit.Set(go.AddComponent<GameProgressManager>(), "levelInfoContainer", levels);
            go.AddComponent<PlayerStatsManager>();
            go.AddComponent<AchievmentManager>();
            go.AddComponent<LeaderboardsManager>();
            go.AddComponent<SocialPlatformManager>();
            go.AddComponent<SteamManager>();
            Premium(go.AddComponent<IAPManager>());
            go.AddComponent<AdsManager>();
            go.AddComponent<AdCreator>();
            go.AddComponent<BannerController>();
            go.AddComponent<RewardedAdController>();
            go.AddComponent<BallManager>();
            go.AddComponent<ColorManager>();
            Sounds(go.AddComponent<SoundManager>());
            Workshop(go.AddComponent<WorkshopManager>());
            go.AddComponent<SoundSetting>();
            go.AddComponent<ParticlesSetting>();
            go.AddComponent<CameraSetting>();
            go.AddComponent<TimeScaleSetting>();
            go.AddComponent<VSyncSetting>();
        }

        /// <summary>
        /// Every clip entry built here gets the same volume, 0.8.
        /// </summary>
        static AudioClipVolume ClipVolume(string name) => new AudioClipVolume { clip = Kit.Clip(name), volume = 0.8f };

        static void Sounds(SoundManager sounds)
        {
            // Six hole clips, hole0 through hole5, are added in index order, so list index i holds
            // "hole" + i.
            for (int i = 0; i < 6; i++)
            {
                sounds.holeAudioClips.Add(ClipVolume("hole" + i));
            }
            sounds.ballPushClips.Add(ClipVolume("push"));
            sounds.ballOutClips.Add(ClipVolume("out"));
            sounds.ballLastHitClips.Add(ClipVolume("lastHit"));
            sounds.ballLooseArenaClips.Add(ClipVolume("looseArena"));
            sounds.laserBlowClips.Add(ClipVolume("laserBlow"));
            sounds.burningWallHitClips.Add(ClipVolume("burningWall"));
            Kit.Set(sounds, "countdownClip", ClipVolume("countdown"));
            // The UI click sound gets its own child object on the UI layer, with its own
            // AudioSource; the achievement sound gets a separate child source below.
            var ui = Kit.Obj("UISound", sounds.transform);
            ui.layer = LayerMask.NameToLayer("UI");
            sounds.uiSound.source = ui.AddComponent<AudioSource>();
            sounds.uiSound.clip = ClipVolume("click");
            sounds.achievmentSound.audioSource = Kit.Obj("AchievmentSound", sounds.transform).AddComponent<AudioSource>();
            sounds.achievmentSound.achivmentClip = ClipVolume("achievment");
        }

        /// <summary>One product per skin of the data, each with its colour variants; the first variant of the first is owned.</summary>
        static void Workshop(WorkshopManager workshop)
        {
            foreach (var (name, stem, variants) in Skins.Products)
            {
                var product = new WorkshopManager.WorkshopProduct { name = name, nameTerm = "WorkshopPanel/" + name, descriptionTerm = "WorkshopPanel/" + name + "Description" };
                foreach (var (suffix, color) in variants)
                {
                    // isPurchased is true only while both workshop.drones and this product's
                    // subProducts are empty. The first product's first variant sees both counts at
                    // 0. Its second variant sees a subProducts.Count of 1, and every later product
                    // sees a drones.Count of 1 or more. If drones already held products on entry,
                    // nothing is marked owned.
                    product.subProducts.Add(new WorkshopManager.WorkshopProduct.SubProduct { prefab = Skins.Drone(stem, suffix, color), color = color, isPurchased = workshop.drones.Count == 0 && product.subProducts.Count == 0 });
                }
                // The product is added only after its variants, which keeps drones.Count at 0
                // through the whole of the first product's loop.
                workshop.drones.Add(product);
            }
        }
    }
}
