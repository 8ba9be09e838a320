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
            Kit.Set(workshop, "qualityColors", Enum.GetValues<WorkshopManager.ProductQuality>()
                .Select(q => new WorkshopWindow.QualityColor { quality = q, termPath = "WorkshopPanel/" + q, color = Color.white }).ToList());
            Kit.Add<PremiumWindow>(ui, active: false);
            Kit.Set(Kit.Add<NeedPremiumWindow>(ui, active: false), "premiumButton", getPremium);
            Transform banner = Kit.Add<BannerWindow>(ui, active: false).transform;
            Kit.Text(banner, "bannerFrequency", "BannerWindow/bannerFrequency");
            Kit.Text(banner, "timeToDischarge", "BannerWindow/TimeToDischarge");
        }
    }
}
