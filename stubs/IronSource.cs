// Stand-in for the ironSource ads SDK: no ad service is reachable, so no ad is ever ready unless a
// test's own code sets RewardedVideoReady or InterstitialReady.
using System;

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    public bool RewardedVideoReady, InterstitialReady;

    public void init(string appKey, string[] adUnits)
    {
    }

    public bool isRewardedVideoAvailable() => RewardedVideoReady;

    public bool isRewardedVideoPlacementCapped(string placementName) => false;

    // A ready video counts as watched to the end.
    public void showRewardedVideo(string placementName)
    {
        if (RewardedVideoReady)
        {
            IronSourceEvents.RewardedVideoAdRewarded(placementName);
        }
        else
        {
            IronSourceEvents.RewardedVideoAdShowFailed(placementName);
        }
    }

    public bool isInterstitialReady() => InterstitialReady;

    // The ad service is not rebuilt: there is nothing to show.
    public void showInterstitial()
    {
    }
}

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedVideo", INTERSTITIAL = "interstitial", BANNER = "banner";
}

public static class IronSourceEvents
{
    // The ad was watched to the end.
    public static event Action<string> onRewardedVideoAdRewardedEvent;
    // No ad, or it failed.
    public static event Action<string> onRewardedVideoAdShowFailedEvent;

    internal static void RewardedVideoAdRewarded(string placementName) => onRewardedVideoAdRewardedEvent?.Invoke(placementName);

    internal static void RewardedVideoAdShowFailed(string placementName) => onRewardedVideoAdShowFailedEvent?.Invoke(placementName);

    internal static void Clear()
    {
        onRewardedVideoAdRewardedEvent = null;
        onRewardedVideoAdShowFailedEvent = null;
    }
}
