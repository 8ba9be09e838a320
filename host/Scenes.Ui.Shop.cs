using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The workshop, the premium windows and the charging banner.</summary>
        static void BuildShop(Transform ui, GetPremiumButton getPremium)
        {
            Kit.Add<WorkshopWindow>(ui, active: false);
            Kit.Add<PremiumWindow>(ui, active: false);
            Kit.Set(Kit.Add<NeedPremiumWindow>(ui, active: false), "premiumButton", getPremium);
            BannerWindow banner = Kit.Add<BannerWindow>(ui, active: false);
            Kit.Text(banner.transform, "BannerFrequency", "BannerWindow/bannerFrequency");
            Kit.Text(banner.transform, "TimeToDischarge", "BannerWindow/TimeToDischarge");
        }
    }
}
