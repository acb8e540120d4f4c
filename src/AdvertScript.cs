using UnityEngine;

/// <summary>
/// Shows rewarded videos through ironSource. The reward of a placement is granted only when the ad
/// reports that it was watched to the end.
/// </summary>
public class AdvertScript : MonoBehaviour
{
    /// <summary>
    /// Placement names by reward index: 0 daily reward, 1 continue, 2 game-over gold chest, 3 skip
    /// quest timer, 4 skip quest, 5 level shop gold.
    /// </summary>
    private static string[] placementNames = { "DailyReward", "Continue", "GoldChest", "SkipTimer", "SkipQuest", "ShopGold" };
    /// <summary>
    /// Gold given by the level shop ad (placement 5).
    /// </summary>
    public int shopAdGold = 100;
    // The placement whose ad is showing, -1 when none, so one ad grants one reward.
    private int pending = -1;

    public static string GetPlacementName(int n)
    {
        return placementNames[n];
    }

    private void OnEnable()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewarded;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailed;
    }

    private void OnDisable()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewarded;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailed;
    }

    public void PlayRewardedVideo(int n)
    {
        pending = n;
        IronSource.Agent.showRewardedVideo(GetPlacementName(n));
    }

    void RewardedVideoAdRewarded(string placement)
    {
        if (pending < 0)
        {
            return;
        }
        int n = pending;
        pending = -1;
        // The game may have been paused for the ad (OverGame.StopContinue).
        Time.timeScale = 1;

        // Placements 1 to 4 are offered on the game-over screen, which withdraws its ad offers
        // once one ad was watched.
        if (n >= 1 && n <= 4)
        {
            GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().watchedAd = true;
        }

        if (n == 0)
        {
            GameObject.FindGameObjectWithTag("MainCamera").GetComponent<MenuCamera>().shopScript.GetChestNow(12);
        }
        else if (n == 1)
        {
            GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().OneMoreTry();
        }
        else if (n == 2)
        {
            GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().OpenGoldChest();
        }
        else if (n == 3)
        {
            DailyChest.Instance.SkipTimer();
        }
        else if (n == 4)
        {
            DailyChest.Instance.SkipQuest();
        }
        else if (n == 5)
        {
            // The chest's GoAway enables the select screen again.
            DailyRewardBoard.Instance.OpenShopChest(shopAdGold);
        }
    }

    void RewardedVideoAdShowFailed(string placement)
    {
        if (pending < 0)
        {
            return;
        }
        int n = pending;
        pending = -1;
        Time.timeScale = 1;

        if (n == 2)
        {
            GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().HideAdRewardButton();
        }
        else if (n == 5)
        {
            // ShopLevel disabled the select screen before the ad.
            Purchaser.Instance.selectScript.enabled = true;
        }
    }
}
