using System;

/// <summary>
/// Offers a rewarded ad once every AdsManager.RewardedAdFrequencyMin minutes. Watching it to the
/// end pays AdsManager.RewardedAdReward coins and starts the next interval.
/// </summary>
public class RewardedAdController : ManagerBase<RewardedAdController>
{
    /// <summary>
    /// Raised when the interval since the last rewarded ad has passed.
    /// </summary>
    public static event Action RewardedAdReadyEvent;

    private bool wasReady;

    /// <summary>
    /// The showed time is in device seconds, as TimeUtils.GetDeviceTime gives them.
    /// </summary>
    public bool IsRewardedAdReady =>
        TimeUtils.GetDeviceTime() - ManagerBase<AdsManager>.Instance.RewardedAdShowedTime >=
        ManagerBase<AdsManager>.Instance.RewardedAdFrequencyMin * 60L;

    protected override void OnInit()
    {
    }

    private void Update()
    {
        bool isReady = IsRewardedAdReady;
        if (isReady != wasReady)
        {
            wasReady = isReady;
            if (isReady)
            {
                RewardedAdReadyEvent?.Invoke();
            }
        }
    }

    /// <summary>
    /// EndCallback gets true only when the ad was watched to the end and paid; before the interval
    /// has passed no ad is shown and it gets false.
    /// </summary>
    public void ShowRewardedAd(Action<bool> EndCallback)
    {
        if (!IsRewardedAdReady)
        {
            EndCallback?.Invoke(false);
            return;
        }

        AdCreator.Instance.ShowAd(success =>
        {
            if (success)
            {
                ManagerBase<MoneyManager>.Instance.ChangeCoins(ManagerBase<AdsManager>.Instance.RewardedAdReward);
                ManagerBase<AdsManager>.Instance.RewardedAdShowedTime = TimeUtils.GetDeviceTime();
                ManagerBase<SaveManager>.Instance.SaveLocal();
            }
            EndCallback?.Invoke(success);
        });
    }
}
