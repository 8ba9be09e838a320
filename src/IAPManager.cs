/*
 * Holds the purchased premium tier and the unlock-all flag, both saved. Moving to a higher tier
 * credits coins for the gap from the current tier, saves, publishes the tier as a player custom
 * property and raises an event. Buying the unlock product also forces the top tier. Nick colors
 * are picked from the tier another player has published.
 */
using System;
using UnityEngine;

public class IAPManager : ManagerBase<IAPManager>
{
    public static event Action UpgradePremiumEvent;
    [SerializeField]
    private int premiumStandartCoins = 10000;
    [SerializeField]
    private int premiumEpicCoins = 30000;
    [SerializeField]
    private int premiumLegendaryCoins = 77777;
    /// <summary>
    /// Only exposed through HoleShootsMulty; this class does not use it.
    /// </summary>
    [SerializeField]
    private float holeShootsMulty = 1.3f;
    [Save]
    [SerializeField]
    private PremiumType purchasedPremium;
    [Save]
    [SerializeField]
    private bool haveUnlockProduct;

    [SerializeField]
    private UnityEngine.Color withoutPremNickColor;
    [SerializeField]
    private UnityEngine.Color standartPremNickColor;
    [SerializeField]
    private UnityEngine.Color epicPremNickColor;
    [SerializeField]
    private UnityEngine.Color legendaryPremNickColor;
    [SerializeField]
    private UnityEngine.Color roomNameVipColor;

    public PremiumType PurchasedPremium
    {
        get
        {
            return purchasedPremium;
        }
        // A purchase sets the tier: only an upgrade takes effect, with its coins and event.
        set
        {
            UpgradePremium(value);
        }
    }
    /// <summary>
    /// Setting the flag also moves to Legendary, which saves on its own when that is an upgrade,
    /// then saves again.
    /// </summary>
    public bool HaveUnlockProduct
    {
        get
        {
            return haveUnlockProduct;
        }
        private set
        {
            haveUnlockProduct = value;
            UpgradePremium(PremiumType.Legendary);
            ManagerBase<SaveManager>.Instance.SaveLocal();
        }
    }
    public int PremiumStandartCoins { get { return premiumStandartCoins; } }
    public int PremiumEpicCoins { get { return premiumEpicCoins; } }
    public int PremiumLegendaryCoins { get { return premiumLegendaryCoins; } }
    public float HoleShootsMulty { get { return holeShootsMulty; } }
    /// <summary>
    /// Publishes the loaded tier at startup so other players see it before any purchase.
    /// </summary>
    protected override void OnInit()
    {
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "PURCHASED_PREMIUM", PurchasedPremium);
    }
    private void OnDestroy()
    {
    }
    /// <summary>
    /// Ordering relies on the underlying values of PremiumType, so an equal or lower tier does
    /// nothing. The coins credited are the target tier's amount minus the current tier's; for
    /// example, Standart to Legendary with the defaults gives 77777 - 10000 = 67777.
    /// </summary>
    private void UpgradePremium(PremiumType upgradedPremium)
    {
        if (upgradedPremium > PurchasedPremium)
        {
            if (upgradedPremium == PremiumType.Standart)
            {
                ManagerBase<MoneyManager>.Instance.ChangeCoins(premiumStandartCoins);
                
            }
            else if (upgradedPremium == PremiumType.Epic)
            {
                if (PurchasedPremium == PremiumType.None)
                {
                    ManagerBase<MoneyManager>.Instance.ChangeCoins(premiumEpicCoins);
                }
                else if (PurchasedPremium == PremiumType.Standart)
                {
                    ManagerBase<MoneyManager>.Instance.ChangeCoins(premiumEpicCoins - premiumStandartCoins);
                }
            }
            else if (upgradedPremium == PremiumType.Legendary)
            {
                if (PurchasedPremium == PremiumType.None)
                {
                    ManagerBase<MoneyManager>.Instance.ChangeCoins(premiumLegendaryCoins);
                }
                else if (PurchasedPremium == PremiumType.Standart)
                {
                    ManagerBase<MoneyManager>.Instance.ChangeCoins(premiumLegendaryCoins - premiumStandartCoins);
                }
                else if (PurchasedPremium == PremiumType.Epic)
                {
                    ManagerBase<MoneyManager>.Instance.ChangeCoins(premiumLegendaryCoins - premiumEpicCoins);
                }
            }
            // Saved locally before being broadcast to other players.
            purchasedPremium = upgradedPremium;
            ManagerBase<SaveManager>.Instance.SaveLocal();
            Debug.Log(string.Format("Premium upgraded to {0}", PurchasedPremium));
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "PURCHASED_PREMIUM", PurchasedPremium);
            UpgradePremiumEvent?.Invoke();
        }
    }

    public string GetPlayerNickColor(PhotonPlayer player)
    {
        // Reads the tier another client published under PURCHASED_PREMIUM, so the cast expects
        // that property to be set. Any tier other than the three paid ones gets the no-premium
        // color.
        var premiumType = (PremiumType)player.CustomProperties["PURCHASED_PREMIUM"];
        if (premiumType == PremiumType.Standart)
        {
            return UnityEngine.ColorUtility.ToHtmlStringRGB(standartPremNickColor);
        }
        else if (premiumType == PremiumType.Epic)
        {
            return UnityEngine.ColorUtility.ToHtmlStringRGB(epicPremNickColor);
        }
        else if (premiumType == PremiumType.Legendary)
        {
            return UnityEngine.ColorUtility.ToHtmlStringRGB(legendaryPremNickColor);
        }
        return UnityEngine.ColorUtility.ToHtmlStringRGB(withoutPremNickColor);
    }

    public string GetPlayerColoredNick(PhotonPlayer player)
    {
        // Wraps the nick in a rich-text color tag built from the six hex digits that
        // ToHtmlStringRGB returns.
        return "<color=#" + GetPlayerNickColor(player) + ">" + player.NickName + "</color>";
    }
}
