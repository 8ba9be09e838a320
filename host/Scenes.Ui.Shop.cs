using System;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The workshop, the premium windows and the charging banner.</summary>
        static void BuildShop(Transform ui, GetPremiumButton getPremium)
        {
            WorkshopWindow workshop = Kit.Add<WorkshopWindow>(ui, active: false);
            var qualities = new System.Collections.Generic.List<WorkshopWindow.QualityColor>();
            foreach (WorkshopManager.ProductQuality quality in System.Enum.GetValues(typeof(WorkshopManager.ProductQuality)))
            {
                qualities.Add(new WorkshopWindow.QualityColor { quality = quality, termPath = "Quality/" + quality, color = Color.white });
            }
            Kit.Set(workshop, "qualityColors", qualities);
            Kit.Add<PremiumWindow>(ui, active: false);
            Kit.Set(Kit.Add<NeedPremiumWindow>(ui, active: false), "premiumButton", getPremium);
            BannerWindow banner = Kit.Add<BannerWindow>(ui, active: false);
            Kit.Text(banner.transform, "BannerFrequency", "BannerWindow/bannerFrequency");
            Kit.Text(banner.transform, "TimeToDischarge", "BannerWindow/TimeToDischarge");
        }
    }
}
