using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The workshop, the premium windows and the charging banner.</summary>
        static void BuildShop(Transform ui, GetPremiumButton getPremium)
        {
            var qualities = new System.Collections.Generic.List<WorkshopWindow.QualityColor>();
            foreach (WorkshopManager.ProductQuality quality in System.Enum.GetValues(typeof(WorkshopManager.ProductQuality)))
            {
                qualities.Add(new WorkshopWindow.QualityColor { quality = quality, termPath = "WorkshopPanel/" + quality, color = Color.white });
            }
            Kit.Set(Kit.Add<WorkshopWindow>(ui, active: false), "qualityColors", qualities);
            Kit.Add<PremiumWindow>(ui, active: false);
            Kit.Set(Kit.Add<NeedPremiumWindow>(ui, active: false), "premiumButton", getPremium);
            Kit.Add<BannerWindow>(ui, active: false);
        }
    }
}
