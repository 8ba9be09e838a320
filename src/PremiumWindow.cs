/*
 * Shows the three premium tiers with the coin bonus each would add, and refreshes those labels on
 * init, on enable and whenever IAPManager raises its premium-upgrade event. After an upgrade while
 * the window is open, it waits 0.1 seconds and goes back to the window it was opened from, saving
 * locally on the way out. Either Open overload records the window that Back reopens, so Back
 * depends on one of them having run first. Init runs once per instance, and OnDestroy removes the
 * event subscription made there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PremiumWindow : Window
{
    [SerializeField]
    private Button standartPremiumButton;
    [SerializeField]
    private LocalizationParamsManager standartPremiumLocManager;
    [SerializeField]
    private Localize standartPremiumLoc;
    [SerializeField]
    private GameObject standartPurchasedPanel;
    [SerializeField]
    private Text standartPremiumBonus;
    [SerializeField]
    private Button epicPremiumButton;
    [SerializeField]
    private LocalizationParamsManager epicPremiumLocManager;
    [SerializeField]
    private Localize epicPremiumLoc;
    [SerializeField]
    private GameObject epicPurchasedPanel;
    [SerializeField]
    private Text epicPremiumBonus;
    [SerializeField]
    private Button legendPremiumButton;
    [SerializeField]
    private LocalizationParamsManager legendPremiumLocManager;
    [SerializeField]
    private Localize legendPremiumLoc;
    [SerializeField]
    private GameObject legendPurchasedPanel;
    [SerializeField]
    private Text legendPremiumBonus;

    /// <summary>
    /// Window that Back returns to. Open sets it to the window current at the time, and
    /// Open(Window) sets it to the caller's argument.
    /// </summary>
    private Window prevWindow;

    public static PremiumWindow Instance { get; private set; }

    protected override void OnInit()
    {
        // A repeated init of the same instance stops here; otherwise OnUpgradePremium would be
        // subscribed again and run twice per event.
        if (Instance == this)
            return;

        Instance = this;
        UpdatePremiumsUI();

        IAPManager.UpgradePremiumEvent += OnUpgradePremium;
    }

    private void OnDestroy()
    {
        IAPManager.UpgradePremiumEvent -= OnUpgradePremium;
    }

    private void OnUpgradePremium()
    {
        UpdatePremiumsUI();

        if (IsOpened)
        {
            // The delayed close runs on CoroutineHelper's instance rather than on this window.
            // IsOpened is checked again when it fires, in case the window was closed during the
            // wait.
            CoroutineHelper.Instance.StartCoroutine(Timer(0.1f, () =>
            {
                if (IsOpened)
                    Back();
            }));
        }
    }

    IEnumerator Timer(float time, System.Action EndCallback)
    {
        yield return new WaitForSeconds(time);
        if (EndCallback != null)
            EndCallback();
    }

    private void OnEnable()
    { 
        UpdatePremiumsUI();
    }

    private void OnDisable()
    {
        
    }

    private void UpdatePremiumsUI()
    {
        DisablePurchasedVipPanel();
        UpdateBonuses();
    }

    /// <summary>
    /// Each label shows the extra coins a tier would give over the premium already owned. With
    /// Standart owned and tiers worth, say, 100/300/500 coins, epic shows "+200", legendary "+400"
    /// and standard "0". A PremiumType outside the four handled leaves the labels as they were.
    /// </summary>
    void UpdateBonuses()
    {
        if (ManagerBase<IAPManager>.Instance.PurchasedPremium == PremiumType.None)
        {
            standartPremiumBonus.text = "+" + ManagerBase<IAPManager>.Instance.PremiumStandartCoins;
            epicPremiumBonus.text = "+" + ManagerBase<IAPManager>.Instance.PremiumEpicCoins;
            legendPremiumBonus.text = "+" + ManagerBase<IAPManager>.Instance.PremiumLegendaryCoins;
        }
        else if (ManagerBase<IAPManager>.Instance.PurchasedPremium == PremiumType.Standart)
        {
            standartPremiumBonus.text = "0";
            epicPremiumBonus.text = "+" + (ManagerBase<IAPManager>.Instance.PremiumEpicCoins - ManagerBase<IAPManager>.Instance.PremiumStandartCoins);
            legendPremiumBonus.text = "+" + (ManagerBase<IAPManager>.Instance.PremiumLegendaryCoins - ManagerBase<IAPManager>.Instance.PremiumStandartCoins);
        }
        else if (ManagerBase<IAPManager>.Instance.PurchasedPremium == PremiumType.Epic)
        {
            standartPremiumBonus.text = "0";
            epicPremiumBonus.text = "0";
            legendPremiumBonus.text = "+" + (ManagerBase<IAPManager>.Instance.PremiumLegendaryCoins - ManagerBase<IAPManager>.Instance.PremiumEpicCoins);
        }
        else if (ManagerBase<IAPManager>.Instance.PurchasedPremium == PremiumType.Legendary)
        {
            standartPremiumBonus.text = "0";
            epicPremiumBonus.text = "0";
            legendPremiumBonus.text = "0";
        }
    }

    public void Open()
    {
        prevWindow = CurWindow;
        base.Open();
    }

    public void Open(Window window)
    {
        prevWindow = window;
        base.Open();
    }

    public void Back()
    {
        prevWindow.Open();
        // Every exit through Back persists the local save, whichever window is reopened.
        ManagerBase<SaveManager>.Instance.SaveLocal();
    }

    private void DisablePurchasedVipPanel()
    {
    }
}
