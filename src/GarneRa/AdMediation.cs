using System;
using UnityEngine.Advertisements;

namespace GarneRa
{
    public class RewardedAds
    {
        public string PlacementId = "rewardedVideo";

        public bool IsReady()
        {
            return Advertisement.IsReady(PlacementId);
        }
    }

    /// <summary>
    /// Shows the rewarded ads through Unity Ads.
    /// </summary>
    public class AdMediation : Singleton<AdMediation>
    {
        public RewardedAds RewardedAds = new RewardedAds();

        /// <summary>
        /// Calls back true when the ad was watched to the end, false when it was not or none was
        /// ready. A watched ad counts in AdsWatched.
        /// </summary>
        public void ShowRewardedAd(Action<bool> _callback)
        {
            if (!RewardedAds.IsReady())
            {
                _callback(false);
                return;
            }

            Advertisement.Show(RewardedAds.PlacementId, new ShowOptions
            {
                resultCallback = _result =>
                {
                    if (_result == ShowResult.Finished)
                        Singleton<CannonRun.Game>.Instance.Player.PersistentData.AdsWatched++;
                    _callback(_result == ShowResult.Finished);
                },
            });
        }
    }
}
