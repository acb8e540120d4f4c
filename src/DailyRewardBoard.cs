/*
 * Drives the daily reward chest and its countdown. RunTimer restarts itself every second until the
 * stored nextDailyReward time passes, then shows notif and READY. OpenDailyRewardChest acts only
 * while notif is showing. Its daily branch moves nextDailyReward forward by a waitTime step, saves
 * through DataScript and starts a new RunTimer. OpenShopChest runs the same chest sequence without
 * touching the timer. data is fetched in OnEnable, which runs before Start launches the first
 * timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardBoard : MonoBehaviour
{
    /// <summary>
    /// Minutes to wait after each daily claim, indexed by the number of claims so far. The last
    /// entry repeats for every later claim, and the list needs at least one entry.
    /// </summary>
    public List<int> waitTime;
    public GameObject notif;
    public GameObject Halo;
    private DataScript data;
    private GameObject EventSyst;
    public Text RewardTextChest;
    public TextMeshProUGUI CountdownReward;
    public TextMeshProUGUI CountdownReward02;
    public Sprite sprtbutton;
    public Sprite sprtbutton_pressed;
    public GameObject dailyButton;
    public AdvertScript advertScript;
    public LayerMask uiMask;
    public GameObject DailyRewardChest;
    public OpenGoldChestAd openDailyChestScript;
    private Camera cam;
    private bool pressed;
    public static DailyRewardBoard Instance;

    private void Start()
    {
        Instance = this;
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        StartCoroutine(RunTimer());
    }

    private void OnEnable()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
    }

    public void OpenDailyRewardChest()
    {
        if (notif.activeSelf)
        {
            notif.SetActive(false);
            // Random.Range with ints excludes the upper bound, so the gold is 400 to 500.
            StartCoroutine(CoOpenDailyRewardChest(UnityEngine.Random.Range(400, 501), true));
        }
    }

    public void OpenShopChest(int goldToGive)
    {
        StartCoroutine(CoOpenDailyRewardChest(goldToGive, false));
    }

    private IEnumerator CoOpenDailyRewardChest(int goldToGive, bool daily)
    {
        PlayerScript.Instance.enabled = false;
        openDailyChestScript.GoldToGive = goldToGive;
        RewardTextChest.text = "x" + goldToGive.ToString();
        openDailyChestScript.eventSyst = EventSyst;
        DailyRewardChest.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        openDailyChestScript.OpenChest();
        if (daily)
        {
            int timeToSet;
            // With waitTime [10, 60, 240], claims 0 and 1 wait 10 and 60 minutes. Claim 2 and
            // every later claim take this branch and wait 240.
            if (data.numberOfDailyRewardGot >= waitTime.Count - 1)
            {
                timeToSet = waitTime[waitTime.Count - 1];
            }
            else
            {
                timeToSet = waitTime[data.numberOfDailyRewardGot];
            }
            data.numberOfDailyRewardGot++;
            data.nextDailyReward = DateTime.UtcNow.AddMinutes(timeToSet).Ticks;
            openDailyChestScript.wait = timeToSet;
            data.Save();
            // The previous RunTimer chain stopped when it found the reward ready, so a new chain
            // is needed to show the fresh countdown.
            StartCoroutine(RunTimer());
            yield break;
        }
    }

    private IEnumerator RunTimer()
    {
        // A stored value of 0 ticks is the first day of year 1, so a player who has never claimed
        // sees READY at once.
        if (DateTime.UtcNow > new DateTime(data.nextDailyReward))
        {
            notif.SetActive(true);
            CountdownReward.text = Language.Get("READY");
            CountdownReward02.text = Language.Get("READY");
        }
        else
        {
            DateTime targetTime = new DateTime(data.nextDailyReward);
            DateTime timeNow = DateTime.UtcNow;
            TimeSpan diff = targetTime - timeNow;
            // A remaining span of 1 h 5 min 9 s shows as 01:05:09 on both labels.
            CountdownReward.text = string.Format("{0:D2}:{1:D2}:{2:D2}", diff.Hours, diff.Minutes, diff.Seconds);
            CountdownReward02.text = string.Format("{0:D2}:{1:D2}:{2:D2}", diff.Hours, diff.Minutes, diff.Seconds);
            yield return new WaitForSeconds(1f);
            StartCoroutine(RunTimer());
        }
    }

    private long GetDateAsInt(int year, int month, int day, int hour, int minute, int second)
    {
        return year * 10000000000L + month * 100000000L + day * 1000000L + hour * 10000L + minute * 100L + second;
    }

    private void Update()
    {
    }

}
