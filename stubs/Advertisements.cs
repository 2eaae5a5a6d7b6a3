// Stand-in for Unity Ads (UnityEngine.Advertisements), an ad service: a rewarded ad is always
// ready, and showing one plays it for a moment of real time and reports it watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        private const float AD_LENGTH = 1f;

        public static bool IsReady(string _placementId) { return true; }

        public static void Show(string _placementId, ShowOptions _options)
        {
            Debug.Log("Ad shown: " + _placementId);
            Engine.Schedule(AD_LENGTH, () => _options.resultCallback?.Invoke(ShowResult.Finished));
        }
    }
}
