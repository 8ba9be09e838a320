/*
 * Shows a rewarded-ad offer with its reward amount only when an ad is loaded and the rewarded ad
 * is ready. Visibility is rechecked on ad readiness, ad load, premium upgrade, enable, and after
 * each shown ad.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardedAdPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    private Text rewardValueText;

    public void OnInitializeUI()
    {
        RewardedAdController.RewardedAdReadyEvent += UpdateRewardedAdPanel;
        AdCreator.adLoadEvent += UpdateRewardedAdPanel;
        IAPManager.UpgradePremiumEvent += OnUpgradePremium;

        UpdateRewardedAdPanel();
    }

    private void OnDestroy()
    {
        RewardedAdController.RewardedAdReadyEvent -= UpdateRewardedAdPanel;
        AdCreator.adLoadEvent -= UpdateRewardedAdPanel;
        IAPManager.UpgradePremiumEvent -= OnUpgradePremium;
    }

    private void OnEnable()
    {
        UpdateRewardedAdPanel();
    }

    private void UpdateRewardedAdPanel()
    {
        rewardValueText.text = "+" + ManagerBase<AdsManager>.Instance.RewardedAdReward;

        // The text is set before visibility is decided, so it is already current whenever the
        // panel reappears.
        gameObject.SetActive(AdCreator.Instance.IsAdLoaded() && RewardedAdController.Instance.IsRewardedAdReady);
    }

    public void ShowRewardedAd()
    {
        // The callback's success value is ignored; the panel is re-evaluated either way.
        RewardedAdController.Instance.ShowRewardedAd((success) =>
        {
            UpdateRewardedAdPanel();
        });
    }

    private void OnUpgradePremium()
    {
        UpdateRewardedAdPanel();
    }
}
