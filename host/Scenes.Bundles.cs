using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The bundle server's folder that the host ships: the manifest, the test scene's bundle and its dependency.</summary>
        public static string BundleServerFolder => System.IO.Path.Combine(AppContext.BaseDirectory, "Bundles");

        /// <summary>The bundle patcher with its panel and the menu's enter button, and the loaders on the UI root (kept with it);
        /// their server address is the bundle server's on this machine.</summary>
        static void BuildBundles(GameObject root, Transform menu)
        {
            BundlePatcher patcher = Kit.Set(Kit.Add<BundlePatcher>(root.transform), "bundleServerIP", BundleServer.Address);
            PatchingPanel panel = Kit.Add<PatchingPanel>(root.transform);
            Kit.Set(panel, "bundlePatcher", patcher);
            Kit.Text(panel.transform, "text", "WaitingPanel/OperationLoadingText");
            Button campaign = Kit.Add<Button>(menu, "CampaignButton");
            Kit.Set(Kit.Set(campaign.gameObject.AddComponent<GameEnterButton>(), "myButton", campaign), "bundlePatcher", patcher);

            SceneLoader loader = Kit.On<SceneLoader>(root);
            Kit.Set(loader, "bundlePatcher", patcher);
            Type infoType = typeof(SceneLoader).GetNestedType("SceneBundleInfo", BindingFlags.NonPublic);
            object info = Activator.CreateInstance(infoType);
            infoType.GetField("sceneName").SetValue(info, "test");
            infoType.GetField("sceneBundleName").SetValue(info, "test");
            infoType.GetField("sceneBundleDependencies").SetValue(info, new List<string> { "shared" });
            var infos = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(infoType));
            infos.Add(info);
            Kit.Set(loader, "scenesInfo", infos);
            Kit.Set(Kit.On<BundleLoader>(root), "myIP", BundleServer.Address);
        }

        /// <summary>The System scene that the game can start from: it goes on to the menu.</summary>
        static void BuildSystem() => Kit.Obj("SceneJumper").AddComponent<SceneJumper>().sceneName = "Menu";

        /// <summary>The developers' test scene, served as a bundle: the small test and helper scripts.</summary>
        static void BuildTestScene()
        {
            Kit.Obj("Main Camera").AddComponent<Camera>().tag = "MainCamera";
            Kit.Obj("AnalyticsTest").AddComponent<AnalyticsTest>();
            Kit.Obj("TestProps").AddComponent<TestProps>();
            Kit.Obj("TestCon").AddComponent<TestCon>();
            Kit.Obj("MeshMerger").AddComponent<Telranex.MeshMerger>();
            Kit.Obj("NewBehaviourScript").AddComponent<NewBehaviourScript>();
            Kit.Obj("NewBehaviourScript1").AddComponent<NewBehaviourScript1>();
            Kit.Obj("TransformDataSwitcher").AddComponent<Telranex.TransformDataSwitcher>();
        }
    }
}
