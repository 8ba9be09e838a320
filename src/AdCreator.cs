/*
 * Shows rewarded video for one Unity Ads placement. Update polls readiness every frame and raises
 * adLoadEvent when it changes. ShowAd plays the ad only when it is ready, and AdShowResult passes
 * the outcome to the caller. A single callback is stored per show and cleared after the result
 * arrives.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdCreator : MonoBehaviour
{
    [SerializeField]
    private float autoLoadAdFrequencySec = 30;

    private string placementId = "rewardedVideo";
    private float autoLoadAdCooldown = 0;
    private Action<bool> AdShowedCallback;
    private ShowOptions adShowOptions;
    private bool isAdLoaded;

    public static AdCreator Instance { get; private set; }

    public static event Action adLoadEvent;
    public static event Action adShowedEvent;

    /// <summary>
    /// Only the first instance becomes Instance and builds the show options; later instances leave
    /// both untouched.
    /// </summary>
    private void Start()
    {
        if (Instance != null)
            return;

        Instance = this;
        adShowOptions = new ShowOptions() { resultCallback = AdShowResult };
    }

    /// <summary>
    /// Fires on each change in either direction, becoming ready or no longer ready, and not on
    /// every frame.
    /// </summary>
    private void Update()
    {
        if(isAdLoaded != IsAdLoaded())
        {
            isAdLoaded = IsAdLoaded();
            adLoadEvent?.Invoke();
        }
    }

    /// <summary>
    /// Загружена ли реклама
    /// </summary>
    public bool IsAdLoaded()
    {
        return Advertisement.IsReady(placementId);
    }

    /// <summary>
    /// Показать рекламу
    /// </summary>
    /// <param name="EndCallback">метод, вызывдаемый после просмотра, передается результат просмотра рекламы</param>
    public void ShowAd(Action<bool> EndCallback)
    {
        if (IsAdLoaded())
        {
            AdShowedCallback = EndCallback;
            Advertisement.Show(placementId, adShowOptions);
        }
        else
        {
            Debug.Log("Ad: Not ready");
            // When no ad is ready, the caller receives false at once and nothing is shown.
            EndCallback?.Invoke(false);
        }
    }

    /// <summary>
    /// Only Finished passes true and raises adShowedEvent; Failed and Skipped both pass false.
    /// Clearing the callback afterwards stops a later result from reaching an earlier caller.
    /// </summary>
    private void AdShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Failed:
                Debug.Log("Ad: Failed");
                AdShowedCallback?.Invoke(false);
                break;
            case ShowResult.Finished:
                Debug.Log("Ad: Finished");
                AdShowedCallback?.Invoke(true);
                adShowedEvent?.Invoke();
                break;
            case ShowResult.Skipped:
                Debug.Log("Ad: Skipped");
                AdShowedCallback?.Invoke(false);
                break;
        }

        AdShowedCallback = null;
    }
}
