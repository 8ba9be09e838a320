/*
 * Builds the shop side of the UI and sets colours on the shop's managers. TierColors is shared by
 * Premium and Nicknames and indexed by tier order. BuildShop adds the workshop through
 * BuildWorkshop, then the premium, need-premium and banner windows, each inactive. BuildWorkshop
 * gives the workshop window three colour panels and one colour and term per product quality.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The workshop, the premium windows and the charging banner.</summary>
        static void BuildShop(Transform ui, GetPremiumButton getPremium)
        {
            BuildWorkshop(ui);
            Kit.Add<PremiumWindow>(ui, active: false);
            // The need-premium window's premiumButton is the GetPremiumButton the caller passes
            // in.
            Kit.Set(Kit.Add<NeedPremiumWindow>(ui, active: false), "premiumButton", getPremium);
            BannerWindow banner = Kit.Add<BannerWindow>(ui, active: false);
            Kit.Text(banner.transform, "BannerFrequency", "BannerWindow/bannerFrequency");
            Kit.Text(banner.transform, "TimeToDischarge", "BannerWindow/TimeToDischarge");
        }

        /// <summary>
        /// Index i is the colour of tier i. Premium reads it by field order and Nicknames by
        /// (int)tier, so a PremiumType value above 3 would fall outside the array.
        /// </summary>
        static readonly Color[] TierColors = { Color.white, Color.green, Color.magenta, Color.yellow };

        /// <summary>The premium tiers' nick colours (none, standard, epic, legendary) and the VIP rooms' colour.</summary>
        static void Premium(IAPManager iap)
        {
            // Field i takes TierColors[i]: without premium is white, standard green, epic magenta
            // and legendary yellow.
            string[] fields = { "withoutPremNickColor", "standartPremNickColor", "epicPremNickColor", "legendaryPremNickColor" };
            for (int i = 0; i < fields.Length; i++)
            {
                Kit.Set(iap, fields[i], TierColors[i]);
            }
            Kit.Set(iap, "roomNameVipColor", Color.yellow);
        }

        /// <summary>The name labels over the other players' balls: a prefab per premium tier, in the tier's colour.</summary>
        static void Nicknames(PlayerNicknamesPanel panel)
        {
            var prefabs = new List<PlayerNicknamesPanel.PlayerPanelPrefab>();
            // One prefab per PremiumType value, each named "NicknamePanel" plus the value's name.
            foreach (PremiumType tier in System.Enum.GetValues(typeof(PremiumType)))
            {
                prefabs.Add(new PlayerNicknamesPanel.PlayerPanelPrefab { premiumType = tier, prefab = Prefabs.Get("NicknamePanel" + tier, true, go =>
                {
                    GameObject graphic = Kit.Ui("Graphic", go.transform);
                    // The foreach variable is a fresh copy on each iteration, so each prefab's
                    // lambda colours its graphic by its own tier.
                    graphic.AddComponent<Image>().color = TierColors[(int)tier];
                    Kit.Add<Text>(graphic.transform, "Nick");
                    go.AddComponent<PlayerNicknamePanel>();
                }) });
            }
            Kit.Set(panel, "playerPanelPrefabs", prefabs);
        }

        /// <summary>The workshop: the browsed product's panels (the description in the open product's panel), a colour
        /// panel per variant (buttons wired to the window's handler) and the quality colours and terms.</summary>
        static void BuildWorkshop(Transform ui)
        {
            GameObject go = Kit.Ui("WorkshopWindow", ui, false);
            WorkshopWindow workshop = go.AddComponent<WorkshopWindow>();
            Transform w = go.transform;
            Kit.Set(workshop, "selectedFrameColor", Color.yellow);
            Kit.Set(workshop, "unselectedFrameColor", Color.white);
            Kit.Set(workshop, "normalBoostTextColor", Color.white);
            Kit.Set(workshop, "upgradetBoostTextColor", Color.green);
            Text closed = Kit.Text(Kit.Ui("productClosedPanel", w).transform, "ClosedText", "WorkshopPanel/ProductClosedCount");
            // The panel is reached through the text's parent, and the params manager is looked up
            // on the text itself.
            Kit.Set(workshop, "productClosedPanel", closed.transform.parent.gameObject);
            Kit.Set(workshop, "productClosedParamManager", closed.GetComponent<LocalizationParamsManager>());
            Text description = Kit.Text(Kit.Ui("productOpenPanel", w).transform, "DescriptionText", "");
            Kit.Set(workshop, "productOpenPanel", description.transform.parent.gameObject);
            Kit.Set(workshop, "productDesctiptionText", description.GetComponent<Localize>());
            Kit.Wire(workshop);

            var panels = new List<WorkshopWindow.ColorPanel>();
            for (int i = 0; i < 3; i++)
            {
                GameObject panel = Kit.Ui("ColorPanel" + i, w);
                panel.AddComponent<CanvasGroup>();
                Button button = Kit.Add<Button>(panel.transform, "Button");
                // A copy of i is captured because the for-loop variable is shared across
                // iterations. Capturing i directly would make all three buttons pass 3; with index
                // they pass 0, 1 and 2.
                int index = i;
                button.onClick.AddListener(() => workshop.OnPressColorPanelButton(index));
                panels.Add(new WorkshopWindow.ColorPanel
                {
                    panelGO = panel,
                    colorImage = Kit.Add<Image>(panel.transform, "Color"),
                    buttonText = Kit.Text(button.transform, "Text", "WorkshopPanel/ViewProductButtonText").GetComponent<Localize>(),
                    button = button,
                    frameImage = Kit.Add<Image>(panel.transform, "Frame")
                });
            }
            Kit.Set(workshop, "colorPanels", panels);
            var qualities = new List<WorkshopWindow.QualityColor>();
            // Five colours indexed by (int)quality; for example, quality value 2 gets blue. The
            // term path is "WorkshopPanel/" plus the quality's name.
            Color[] colors = { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow };
            foreach (WorkshopManager.ProductQuality quality in System.Enum.GetValues(typeof(WorkshopManager.ProductQuality)))
            {
                qualities.Add(new WorkshopWindow.QualityColor { quality = quality, termPath = "WorkshopPanel/" + quality, color = colors[(int)quality] });
            }
            Kit.Set(workshop, "qualityColors", qualities);
        }
    }
}
