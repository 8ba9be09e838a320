// Stand-in for Unity Ads legacy (UnityEngine.Advertisements): the service starts on first use with an ad ready, and a show reports its result to the callback on the next frame, when the video would close.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        const string DefaultPlacement = "video";
        static bool showing;

        /// <summary>Stand-in only: the result every later show reports (Finished unless a test or the host picks Skipped or Failed).</summary>
        public static ShowResult NextResult { get; set; } = ShowResult.Finished;

        /// <summary>Stand-in only: false leaves the service with no ad ready (no fill, no connection); true makes ads ready again.</summary>
        public static bool AdsAvailable { get; set; } = true;

        /// <summary>Stand-in only: the placement of every ad that was shown, in order.</summary>
        public static readonly List<string> ShownPlacements = new List<string>();

        public static bool IsReady(string placementId = null) => AdsAvailable && !showing;

        public static void Show() => Show(null, null);

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Action<ShowResult> callback = showOptions?.resultCallback;
            if (!IsReady(placementId))
            {
                Debug.LogWarning("Unity Ads: placement " + (placementId ?? DefaultPlacement) + " is not ready");
                NextFrame.Run(() => callback?.Invoke(ShowResult.Failed));
                return;
            }
            showing = true;
            ShownPlacements.Add(placementId ?? DefaultPlacement);
            ShowResult result = NextResult;
            NextFrame.Run(() =>
            {
                showing = false;
                callback?.Invoke(result);
            });
        }
    }
}
