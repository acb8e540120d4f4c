/*
 * Tracks a quest whose remaining amount is kept in data.dailyChestFillup, and opens a chest with a
 * gold prize when that amount reaches zero. SetChestLimit picks the quest target and difficulty
 * tier, and the cooldown that follows a chest. ReduceValue subtracts the run's QuestScore, and
 * ReduceNumber then animates the shown counter down to the stored value. OpenChest grants gold,
 * draws the next quest and may start a countdown, which CheckTime and GetTimeRemaining run until
 * ResetChest fills a new quest. State is shared through DataScript, which is saved after most
 * changes, and through the PlayerPrefs keys "OpenChest" (a finished chest is waiting) and
 * "IsQuestHard" (the chest streak). Update turns taps into chest opening, rewarded-video offers
 * and the dismissal of the reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Analytics;
using Facebook.Unity;

public class DailyChest : MonoBehaviour
{
    public GameObject DailyBoard;
    public GameObject skipTag;
    public GameObject skipButton;
    public OverGame gamerOverScript;

    public GameObject button;
    public Sprite sprtbutton, sprtbutton_pressed;
    bool pressed;

    public Text SkipDiamondText;
    public TextMeshProUGUI OnlyXLeftText;

    public TextMeshProUGUI QuestText;
    /// <summary>
    /// Each list is indexed by difficulty tier. QuestMeters needs at least four entries because
    /// tier 3 is used for the very first quest, and every other list needs at least three for tiers
    /// 0 to 2.
    /// </summary>
    public List<int> QuestMeters, QuestEnemy, QuestPots, QuestCoins, QuestReach, QuestGoblin, QuestBlob, QuestWizard, QuestBombs, QuestCoinsSingle, QuestKaktus, QuestEnemiesSingle, QuestPotsSingle, QuestBombsSingle, QuestEnemiesHole;

    public GameObject TriangleTuto;

    /// <summary>
    /// Overwritten by SetChestLimit every time it runs. When both are zero after a chest opens, no
    /// countdown starts and ResetChestNow lets CoStart begin the next quest straight away.
    /// </summary>
    public int HoursBeforeReset, MinutesBeforeReset;

    public GameObject Timer, Filler;
    public GameObject chest;

    /// <summary>
    /// Weekday name in the form DayOfWeek.ToString() gives it, compared by GetTimeRemaining against
    /// coming weekdays to find how many days remain.
    /// </summary>
    string DayOfReset;
    /// <summary>
    /// The reset fields mirror the DataScript copies so the countdown survives a restart; the Left
    /// fields are recomputed on every GetTimeRemaining tick.
    /// </summary>
    int HourOfReset, MinuteOfReset, SecondsOfReset, HoursLeft, DaysLeft, MinutesLeft, SecondsLeft;
    public Text timer;
    public Vector3 Chestscale;
    public GameObject grad;

    public bool dungeon;

    public TextMeshProUGUI tillChest;

    public Image slider;
    /// <summary>
    /// Set by OpenChest so that Update eases the chest toward chestTarget and Chestscale.
    /// </summary>
    bool gothere;

    public GameObject backupChest;
    public GameObject boardChest;
    public GameObject reward;
    /// <summary>
    /// Peak offset and length in seconds of the tap shake in Rumble.
    /// </summary>
    private float magnitude = 0.15f;
    private float duration = 0.15f;
    private Animator animChest;

    /// <summary>
    /// chestReady lets Update count taps after OpenChest; rewardGot turns on at the end of the
    /// opening sequence so the next tap runs GoAway.
    /// </summary>
    bool rewardGot, chestReady;
    /// <summary>
    /// Reset to 0 by OpenChest and raised before each Rumble call, so the first tap sees 1.
    /// </summary>
    int numberRumble;
    public LayerMask uiMask;

    bool moveSide;

    /// <summary>
    /// Set by OpenChest to one unit above the camera and 50 units ahead of it in z.
    /// </summary>
    Vector3 chestTarget;
    Camera cam;
    GameObject eventSyst;
    DataScript data;
    HighScore highscore;

    /// <summary>
    /// The remaining amount currently shown, stepped toward data.dailyChestFillup by ReduceNumber;
    /// it holds whole numbers only, even though it is a float.
    /// </summary>
    float valueNow;
    /// <summary>
    /// Target of the current quest, chosen by SetChestLimit from the lists above.
    /// </summary>
    int chestMaxvalue;
    MenuSounds menuSounds;

    public Text MoneyPrice;
    /// <summary>
    /// prices is the normal prize pool and prices02 the pool for the fourth chest in a streak; one
    /// entry is drawn uniformly at random.
    /// </summary>
    public List<int> prices;
    public List<int> prices02;

    int moneyGot;
    /// <summary>
    /// Makes CoStart start ReduceValue at most once per component when dungeon is set.
    /// </summary>
    bool dungeonDone;

    public bool ContinueUsed;
    public bool dead;
    public bool bannerStart;

    /// <summary>
    /// QuestScore saved by the first ReduceValue of a run. After a continue it is added back: with
    /// 70 left after a first pass of 30, a later score of 50 gives 70 - 50 + 30 = 50.
    /// </summary>
    int questBeforeContinue;

    public List<Sprite> chestSprite;

    bool sendNotif;

    /// <summary>
    /// Blocks banner taps until the counter animation has settled; it starts false when bannerStart
    /// is set.
    /// </summary>
    bool waiting = true;

    /// <summary>
    /// Re-applies the run score when a continue was used and the reset stamp is not later than the
    /// last login. Otherwise, if a cooldown is still pending, it restarts the countdown.
    /// </summary>
    void OnEnable()
    {
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        eventSyst = GameObject.FindGameObjectWithTag("EventSystem");
        // Both stamps use the GetDateAsInt layout, so comparing them as numbers orders them in
        // time.
        if (ContinueUsed && data != null && data.ResetDailyChestDate <= data.LastLogin)
        {
            StartCoroutine("ReduceValue");
        }
        else if (data.ResetDailyChestDate > data.LastLogin)
        {
            StartCoroutine(CheckTime());
        }

        // The skip tag is shown only while a rewarded video can play and no ad has been watched at
        // game over.
        if (!IronSource.Agent.isRewardedVideoAvailable())
        {
            skipTag.SetActive(false);
        }
        if (gamerOverScript.watchedAd)
        {
            skipTag.SetActive(false);
            skipButton.SetActive(false);
        }
    }

    /// <summary>
    /// On resume, CoStart runs again so the login stamp and the timer or quest state are brought up
    /// to date; on pause, the fill-up sound loop stops.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            StartCoroutine(CoStart());
        }

        else if (pause)
        {
            if (menuSounds != null)
                menuSounds.StopLoop();
        }
    }
    /// <summary>
    /// Empties the remaining amount and blocks UI input, then marks a chest as pending before
    /// OpenChest, which clears the mark again.
    /// </summary>
    public void OpenChestNow()
    {
        data.dailyChestFillup = 0;
        eventSyst.SetActive(false);
        data.dailyChestFillup = 0;
        PlayerPrefs.SetInt("OpenChest", 1);
        OpenChest(false);
    }

    /// <summary>
    /// Assigned in Start, so it points at the most recently started instance.
    /// </summary>
    public static DailyChest Instance;

    void StartNotif(System.DateTime date)
    {
    }

    OverGame gameOver;

    /// <summary>
    /// Index 1 is the hard chest sprite, used when the streak counter equals 4. The backup and
    /// board sprites switch at once, but the sprite inside the opening overlay changes only after
    /// grad is hidden, so a chest being opened keeps its look until the overlay closes.
    /// </summary>
    IEnumerator SetChestGraphic()
    {
        yield return new WaitForSeconds(0.01f);
        if (PlayerPrefs.GetInt("IsQuestHard", 0) == 4)
        {
            backupChest.GetComponent<SpriteRenderer>().sprite = chestSprite[1];
            boardChest.GetComponent<SpriteRenderer>().sprite = chestSprite[1];
            while (grad.activeSelf)
            {
                yield return null;
            }
            chest.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = chestSprite[1];
        }
        else
        {
            backupChest.GetComponent<SpriteRenderer>().sprite = chestSprite[0];
            boardChest.GetComponent<SpriteRenderer>().sprite = chestSprite[0];
            while (grad.activeSelf)
            {
                yield return null;
            }
            chest.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = chestSprite[0];
        }
    }

    /// <summary>
    /// Chooses the tier, sets chestMaxvalue and the quest text, and sets the cooldown and quest
    /// pool size. For example, 7 completed quests give tier 1, 8 give tier 0, and 9 with a streak
    /// of 4 give tier 2. Any call after the first following OpenChest finds CurrentQuestCounter at
    /// zero and so sets no cooldown.
    /// </summary>
    void SetChestLimit()
    {
        int difficulty;
        // IsQuestHard is raised by one on every opened chest and cleared when the hard chest
        // opens, so the value 4 marks the fourth chest in a streak.
        if (PlayerPrefs.GetInt("IsQuestHard", 0) == 4 && data.numberOfQuestCompleted > 4)
        {
            difficulty = 2;
        }
        else
        {
            difficulty = data.numberOfQuestCompleted > 4 && data.numberOfQuestCompleted % 2 != 0 ? 1: 0;
        }
        StartCoroutine(SetChestGraphic());

        // If QuestSelected is outside 0 to 14, no branch runs and chestMaxvalue and the text keep
        // their previous values.
        if (data.QuestSelected == 0)
        {
            if (data.numberOfQuestCompleted == 0)
            {
                // Only the very first travel quest uses tier 3.
                difficulty = 3;
            }
            chestMaxvalue = QuestMeters[difficulty];
            QuestText.text = Language.Get("TRAVEL_METERS").Replace("{0}", QuestMeters[difficulty].ToString());
        }
        else if (data.QuestSelected == 1)
        {
            chestMaxvalue = QuestEnemy[difficulty];
            QuestText.text = Language.Get("DEFEAT_ENEMIES").Replace("{0}", QuestEnemy[difficulty].ToString());
        }
        else if (data.QuestSelected == 2)
        {
            chestMaxvalue = QuestPots[difficulty];
            QuestText.text = Language.Get("BREAK_POTS").Replace("{0}", QuestPots[difficulty].ToString());
        }
        else if (data.QuestSelected == 3)
        {
            chestMaxvalue = QuestCoins[difficulty];
            QuestText.text = Language.Get("COLLECT_COINS").Replace("{0}", QuestCoins[difficulty].ToString());
        }
        else if (data.QuestSelected == 4)
        {
            chestMaxvalue = QuestReach[difficulty];
            QuestText.text = Language.Get("REACH_METERS").Replace("{0}", QuestReach[difficulty].ToString());
        }
        else if (data.QuestSelected == 5)
        {
            chestMaxvalue = QuestGoblin[difficulty];
            QuestText.text = Language.Get("DEFEAT_GOBLINS").Replace("{0}", QuestGoblin[difficulty].ToString());
        }
        else if (data.QuestSelected == 6)
        {
            chestMaxvalue = QuestBlob[difficulty];
            QuestText.text = Language.Get("DEFEAT_BLOBS").Replace("{0}", QuestBlob[difficulty].ToString());
        }
        else if (data.QuestSelected == 7)
        {
            chestMaxvalue = QuestWizard[difficulty];
            QuestText.text = Language.Get("DEFEAT_WIZARDS").Replace("{0}", QuestWizard[difficulty].ToString());
        }
        else if (data.QuestSelected == 8)
        {
            chestMaxvalue = QuestBombs[difficulty];
            QuestText.text = Language.Get("DESTROY_BOMBS").Replace("{0}", QuestBombs[difficulty].ToString());
        }
        else if (data.QuestSelected == 9)
        {
            chestMaxvalue = QuestCoinsSingle[difficulty];
            QuestText.text = Language.Get("COLLECT_COINS_SINGLE").Replace("{0}", QuestCoinsSingle[difficulty].ToString());
        }
        else if (data.QuestSelected == 10)
        {
            chestMaxvalue = QuestKaktus[difficulty];
            QuestText.text = Language.Get("DEFEAT_KAKTUS").Replace("{0}", QuestKaktus[difficulty].ToString());
        }
        else if (data.QuestSelected == 11)
        {
            chestMaxvalue = QuestEnemiesSingle[difficulty];
            QuestText.text = Language.Get("DEFEAT_ENEMIES_SINGLE").Replace("{0}", QuestEnemiesSingle[difficulty].ToString());
        }
        else if (data.QuestSelected == 12)
        {
            chestMaxvalue = QuestPotsSingle[difficulty];
            QuestText.text = Language.Get("BREAK_POTS_SINGLE").Replace("{0}", QuestPotsSingle[difficulty].ToString());
        }
        else if (data.QuestSelected == 13)
        {
            chestMaxvalue = QuestBombsSingle[difficulty];
            QuestText.text = Language.Get("DESTROY_BOMBS_SINGLE").Replace("{0}", QuestBombsSingle[difficulty].ToString());
        }
        else if (data.QuestSelected == 14)
        {
            chestMaxvalue = QuestEnemiesHole[difficulty];
            QuestText.text = Language.Get("THROW_HOLE").Replace("{0}", QuestEnemiesHole[difficulty].ToString());
        }



        // Runs only after a chest was opened since the last call, and never for the first chest,
        // because more than one completed quest is needed.
        if (data.CurrentQuestCounter >= 1 && data.numberOfQuestCompleted > 1)
        {
            if(data.level > 1)
            {
                sendNotif = true;

            }

            // The cooldown grows with completed quests: up to 2 gives 30 minutes, 3 gives 2 hours,
            // 4 gives 4 hours and 5 or more give 8 hours.
            if (data.numberOfQuestCompleted <= 2)
            {
                HoursBeforeReset = 0;
                MinutesBeforeReset = 30;
            }
            else if (data.numberOfQuestCompleted <= 3)
            {
                HoursBeforeReset = 2;
                MinutesBeforeReset = 0;
            }
            else if (data.numberOfQuestCompleted <= 4)
            {
                HoursBeforeReset = 4;
                MinutesBeforeReset = 0;
            }
            else
            {
                HoursBeforeReset = 8;
                MinutesBeforeReset = 0;
            }

            // Size of the pool SelectQuest draws from; it takes effect the next time the pool is
            // refilled.
            if (data.numberOfQuestCompleted <= 4)
            {
                data.numberOfQuest = 10;
            }
            else if (data.numberOfQuestCompleted <= 14)
            {
                data.numberOfQuest = 15;
            }
            else
            {
                data.numberOfQuest = 15;
            }

            // Cleared so that later calls in the same opening, such as in GoAway or ResetChest,
            // leave the cooldown at zero.
            data.CurrentQuestCounter = 0;

        }
        else
        {
            HoursBeforeReset = 0;
            MinutesBeforeReset = 0;
        }
    }

    /// <summary>
    /// CoStart is started before cam and animChest are found, but it waits 0.2 s before it uses
    /// anything.
    /// </summary>
    void Start()
    {
        Instance = this;
        if (bannerStart)
        {
            waiting = false;
        }
        menuSounds = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<MenuSounds>();
        StartCoroutine(CoStart());

        eventSyst = GameObject.FindGameObjectWithTag("EventSystem");

        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        animChest = chest.transform.GetChild(0).GetComponent<Animator>();
    }

    IEnumerator CoStart()
    {
        yield return new WaitForSeconds(0.2f);
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        // LastLogin is overwritten just below, so any check against the old stamp has to happen
        // before it.
        int comeBack = (int)(data.LastLogin / (long)Mathf.Pow(10, 6));
        long timeNow = GetDateAsInt(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);
        data.LastLogin = timeNow;
        data.Save();
        SetChestLimit();
        // A player with completed quests but no completedOneQuest mark is moved onto the travel
        // quest, starting from its full target at tier 0 or 1.
        if (!data.completedOneQuest)
        {
            if (data.numberOfQuestCompleted > 0)
            {
                data.QuestSelected = 0;
                data.CurrentQuestCounter = 0;
                data.completedOneQuest = true;
                data.Save();
                int difficulty;
                if(data.numberOfQuestCompleted <= 4 || data.numberOfQuestCompleted % 2 == 0 )
                {
                    difficulty = 0;
                }
                else
                {
                    difficulty = 1;
                }
                data.dailyChestFillup = QuestMeters[difficulty];
            }
        }
        valueNow = data.dailyChestFillup;

        // Fraction already done: with a target of 200 and 50 remaining this is 150 / 200 = 0.75.
        slider.fillAmount = (chestMaxvalue - valueNow) / chestMaxvalue;
        // Quests 4, 9, 11, 12 and 13 track a best result rather than a running total, so they show
        // the best so far instead of progress over target.
        if (data.QuestSelected == 4 || data.QuestSelected == 9 || data.QuestSelected == 11 || data.QuestSelected == 12 || data.QuestSelected == 13)
        {
            tillChest.text = Language.Get("BEST").Replace("{0}", (chestMaxvalue - valueNow).ToString());
        }
        else
        {
            tillChest.text = (chestMaxvalue - valueNow).ToString() + "/" + (chestMaxvalue);
        }
        
        
        // The cooldown is still pending, nothing remains and no chest is waiting, so the countdown
        // is shown in place of the filler and chest, and the coroutine stops here.
        if (data.ResetDailyChestDate > data.LastLogin && data.dailyChestFillup == 0 && PlayerPrefs.GetInt("OpenChest") == 0)
        {
            HourOfReset = data.HourOfReset;
            MinuteOfReset = data.MinuteOfReset;
            SecondsOfReset = data.SecondsOfReset;
            DayOfReset = data.DayOfReset;
            Timer.SetActive(true);
            Filler.SetActive(false);
            chest.SetActive(false);
            if (IronSource.Agent.isRewardedVideoAvailable() && !gamerOverScript.watchedAd)
            {
                skipButton.SetActive(true);
                SendAdPresentedEvent();
            }

            StartCoroutine(CheckTime());
            yield break;
        }
        else if (data.ResetDailyChestDate < data.LastLogin && data.dailyChestFillup == 0 && PlayerPrefs.GetInt("OpenChest") == 0)
        {
            ResetChest();
        }

        // Nothing remains, so the quest shows as completed and the chest's third child is turned
        // on.
        if (valueNow == 0)
        {
            waiting = false;
            tillChest.text = Language.Get("COMPLETED");
            chest.transform.GetChild(2).gameObject.SetActive(true);
        }

        if (dungeon && !dungeonDone)
        {
            dungeonDone = true;
            StartCoroutine("ReduceValue");

        }
    }
    /// <summary>
    /// Placement 3 is the timer skip and placement 4 the quest skip; 4 is chosen under the same
    /// conditions that make Update offer the quest-skip video. The event goes to Unity Analytics,
    /// and to Facebook once the SDK is initialised.
    /// </summary>
    void SendAdPresentedEvent()
    {
            string ad = AdvertScript.GetPlacementName(3);

        if (!Timer.activeSelf && data.dailyChestFillup != 0 && skipTag.activeSelf && !waiting)
            ad = AdvertScript.GetPlacementName(4);
        string eventName = "Ad_offered";
        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("Reward", ad);
        Analytics.CustomEvent(eventName, eventValues);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent(
                eventName,
                null,
                eventValues);
        }
    }

    /// <summary>
    /// Quest_Name joins the quest key and the tier, for example "BREAK_POTS_1".
    /// </summary>
    void SendQuestCompleted(int goldGot, int questCompleted, int difficulty)
    {
        //Send to Analytics
        string eventName = "Quest_completed";

        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("Gold", goldGot);
        eventValues.Add("Quest_Name", (NameOfQuest(questCompleted) + "_" + difficulty.ToString()));
        eventValues.Add("Difficulty", difficulty);
        Analytics.CustomEvent(eventName, eventValues);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent(
                eventName,
                null,
                eventValues);
        }
    }

    void SendQuestSkipped(int goldGot, int questSkipped, int difficulty)
    {
        //Send to Analytics
        string eventName = "Quest_skipped";

        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("Gold", goldGot);
        eventValues.Add("Quest_Name", (NameOfQuest(questSkipped) + "_" + difficulty.ToString()));
        eventValues.Add("Difficulty", difficulty);
        Analytics.CustomEvent(eventName, eventValues);

        if (FB.IsInitialized)
        {
            FB.LogAppEvent(
                eventName,
                null,
                eventValues);
        }
    }

    /// <summary>
    /// Same tier rule as SetChestLimit, with the second argument in place of the streak counter:
    /// (7, 0) gives 1, (8, 2) gives 0 and (9, 4) gives 2.
    /// </summary>
    int GetDifficulty(int QuestCompleted, int CurrentQuest)
    {
        if(CurrentQuest == 4 && QuestCompleted > 4)
        {
            return 2;
        }
        return (QuestCompleted > 4 && QuestCompleted % 2 != 0) ? 1 : 0;
    }
    /// <summary>
    /// Cases follow the QuestSelected order used in SetChestLimit; any other index gives "NOT
    /// FOUND".
    /// </summary>
    string NameOfQuest(int quest)
    {
        switch (quest)
        {
            case 0:
                return "TRAVEL_METERS";
            case 1:
                return "DEFEAT_ENEMIES";
            case 2:
                return "BREAK_POTS";
            case 3:
                return "COLLECT_COINS";
            case 4:
                return "REACH_METERS";
            case 5:
                return "DEFEAT_GOBLINS";
            case 6:
                return "DEFEAT_BLOBS";
            case 7:
                return "DEFEAT_WIZARDS";
            case 8:
                return "DESTROY_BOMBS";
            case 9:
                return "COLLECT_COINS_SINGLE";
            case 10:
                return "DEFEAT_KAKTUS";
            case 11:
                return "DEFEAT_ENEMIES_SINGLE";
            case 12:
                return "BREAK_POTS_SINGLE";
            case 13:
                return "DESTROY_BOMBS_SINGLE";
            case 14:
                return "THROW_HOLES";
            default:
                return "NOT FOUND";
                
        }
    }
    /// <summary>
    /// For best-result quests the remaining amount can only fall: with a target of 500 and 300
    /// left, a score of 350 leaves 150, while a score of 100 leaves 300. Other quests subtract the
    /// score.
    /// </summary>
    IEnumerator ReduceValue()
    {
        highscore = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();
        if (data.QuestSelected == 4 || data.QuestSelected == 9 || data.QuestSelected == 11 || data.QuestSelected == 12 || data.QuestSelected == 13)
        {
            if (data.dailyChestFillup > (chestMaxvalue-highscore.QuestScore))
            {
                data.dailyChestFillup = (chestMaxvalue - highscore.QuestScore);
            }
        }
        else
        {
            if (ContinueUsed)
            {
                data.dailyChestFillup = data.dailyChestFillup - highscore.QuestScore + questBeforeContinue;
            }
            else
            {
                data.dailyChestFillup = data.dailyChestFillup - highscore.QuestScore;
                questBeforeContinue = highscore.QuestScore;
            }
        }
        // Going below zero is clamped, the pending-chest flag is set, and the stored per-run
        // progress is cleared.
        if (data.dailyChestFillup <= 0)
        {
            // Input is blocked only when the player has died; otherwise WaitAndOpen waits for
            // death before opening.
            if (dead)
            {
                eventSyst.SetActive(false);
            }
            data.dailyChestFillup = 0;
            PlayerPrefs.SetInt("OpenChest", 1);

            // Restart Progress/ score (For Next quest)
            PlayerPrefs.SetInt("PreviousDistance", 0);
            PlayerPrefs.SetInt("PreviousCoins", 0);
            PlayerPrefs.SetInt("PreviousEnemies", 0);
            PlayerPrefs.SetInt("PreviousPots", 0);
            PlayerPrefs.SetInt("PreviousBombs", 0);

        }
        data.Save();

        // The counter animation starts one second after the stored value has been saved.
        yield return new WaitForSeconds(1);
        StartCoroutine("ReduceNumber");
    }

    int step = 1;
    /// <summary>
    /// Each call moves valueNow one step down and restarts itself after a fixed update. The step is
    /// always smaller than the gap (80 for a gap over 300, then 20, 10, 3, and 1 for a gap of 30 or
    /// less), so the count lands exactly on the stored value: a gap of 120 drops by 20 to 100, then
    /// by 10 down to 50, and so on.
    /// </summary>
    IEnumerator ReduceNumber()
    {
        if (data.dailyChestFillup < valueNow)
        {
            menuSounds.PlayFillup();
            if (valueNow - data.dailyChestFillup > 300)
            {
                step = 80;
            }
            else if (valueNow - data.dailyChestFillup > 100)
            {
                step = 20;
            }
            else if (valueNow - data.dailyChestFillup > 50)
            {
                step = 10;
            }
            else if (valueNow - data.dailyChestFillup > 30)
            {
                step = 3;
            }
            else
            {
                step = 1;
            }
            valueNow = valueNow - step;

            if (data.QuestSelected == 4 || data.QuestSelected == 9 || data.QuestSelected == 11 || data.QuestSelected == 12 || data.QuestSelected == 13)
            {

                tillChest.text = Language.Get("BEST").Replace("{0}", (chestMaxvalue - valueNow).ToString());
            }
            else
            {
                tillChest.text = (chestMaxvalue - valueNow).ToString() + "/" + (chestMaxvalue);
            }

            slider.fillAmount = (chestMaxvalue - valueNow) / chestMaxvalue;
            yield return new WaitForFixedUpdate();
            StartCoroutine("ReduceNumber");
            yield break;

        }
        else if (data.dailyChestFillup > valueNow)
        {
            valueNow = data.dailyChestFillup;
            if (data.QuestSelected == 4 || data.QuestSelected == 9 || data.QuestSelected == 11 || data.QuestSelected == 12 || data.QuestSelected == 13)
            {

                tillChest.text = Language.Get("BEST").Replace("{0}", (chestMaxvalue - valueNow).ToString());
            }
            else
            {
                tillChest.text = (chestMaxvalue - valueNow).ToString() + "/" + (chestMaxvalue);
            }
        }
        
        waiting = false;
        // Reaching zero marks the quest complete and queues the opening; the tutorial pointer
        // appears only before the first chest has ever opened.
        if (valueNow == 0)
        {
            tillChest.text = Language.Get("COMPLETED");
            chest.transform.GetChild(2).gameObject.SetActive(true);

            StartCoroutine(WaitAndOpen());
            if(!data.FirstDailyChest && TriangleTuto != null) 
            {
                TriangleTuto.SetActive(true);
            }
        }
        menuSounds.StopLoop();
    }

    /// <summary>
    /// The chest opens only after dead becomes true, so a quest finished mid-run waits for the run
    /// to end.
    /// </summary>
    IEnumerator WaitAndOpen()
    {
        skipTag.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        while (!dead)
        {
            yield return null;
        }
        eventSyst.SetActive(false);
        OpenChest(false);
    }
    /// <summary>
    /// Draws without replacement from QuestRemaining, refilling it with 0 to numberOfQuest - 1 when
    /// it is empty. If the current quest is drawn, it stays in the pool and a new draw starts; the
    /// code up to the first yield runs inside StartCoroutine, so QuestSelected is set before the
    /// caller continues.
    /// </summary>
    IEnumerator SelectQuest()
    {
        if(data.QuestRemaining.Count == 0)
        {
            for(int i = 0; i < data.numberOfQuest;i++)
            {
                data.QuestRemaining.Add(i);
            }
        }
        int selection = UnityEngine.Random.Range(0, data.QuestRemaining.Count);
        if(data.QuestRemaining[selection] == data.QuestSelected)
        {
            StartCoroutine(SelectQuest());
            
        }
        else
        {
            data.QuestSelected = data.QuestRemaining[selection];
            data.QuestRemaining.RemoveAt(selection);
            yield return null;
        }
    }
    /// <summary>
    /// Grants the prize, advances the counters, draws the next quest and sets it up, may start a
    /// cooldown, then runs the opening presentation.
    /// </summary>
    public void OpenChest(bool skipped)
    {
        if (!data.FirstDailyChest)
        {
            data.FirstDailyChest = true;
            data.Save();
        }
        skipTag.SetActive(false);
        moneyGot = prices[UnityEngine.Random.Range(0, prices.Count)];
        // The hard pool is checked before the streak is cleared just below, so the fourth chest
        // draws from prices02.
        if(PlayerPrefs.GetInt("IsQuestHard", 0) == 4)
        {
            moneyGot = prices02[UnityEngine.Random.Range(0, prices02.Count)];
        }
        if (PlayerPrefs.GetInt("IsQuestHard", 0) >= 4)
        {
            PlayerPrefs.SetInt("IsQuestHard", 0);
        }
        // The very first chest always gives 1000, whatever the pools hold.
        if (data.numberOfQuestCompleted < 1)
        {
            moneyGot = 1000;
        }
        MoneyPrice.text = "x" + moneyGot.ToString();
        if (TriangleTuto != null)
            TriangleTuto.SetActive(false);
        menuSounds.PlayHalo();
        data.CurrentQuestCounter++;
        data.numberOfQuestCompleted++;

        data.completedOneQuest = true;

        // Raised before SetChestLimit runs below, so the quest after the fourth chest takes the
        // hard tier; the hard chest itself was cleared above once its prize was chosen.
        PlayerPrefs.SetInt("IsQuestHard", PlayerPrefs.GetInt("IsQuestHard", 0) + 1);

        data.Save();
        // The finished quest's tier is read from the counts as they were before this chest
        // raised them.
        if (skipped)
        {
            SendQuestSkipped(moneyGot, data.QuestSelected, GetDifficulty(data.numberOfQuestCompleted - 1, data.CurrentQuestCounter - 1));
            // Cleared before SetChestLimit, so a skipped quest starts no cooldown.
            data.CurrentQuestCounter = 0;
        }
        else
        {
            SendQuestCompleted(moneyGot, data.QuestSelected, GetDifficulty(data.numberOfQuestCompleted - 1, data.CurrentQuestCounter - 1));
        }

        // QuestSelected already holds the new quest when SetChestLimit reads it on the next line.
        StartCoroutine(SelectQuest());
        SetChestLimit();
        if (HoursBeforeReset != 0 || MinutesBeforeReset != 0)
        {
            int daysToAdd = 0;

            // A minute sum of 60 or more carries one hour, so 10:50 plus 0h30 gives 11:20, and an
            // hour sum of 24 or more moves the reset to the next day: 22:45 plus 2h00 gives 00:45,
            // and 23:45 plus 0h30 gives 00:15.
            int carry = (System.DateTime.Now.Minute + MinutesBeforeReset) / 60;
            if (System.DateTime.Now.Hour + HoursBeforeReset + carry >= 24)
            {
                DayOfReset = System.DateTime.Now.AddDays(1.0f).DayOfWeek.ToString();
                HourOfReset = System.DateTime.Now.Hour + HoursBeforeReset + carry - 24;
                MinuteOfReset = System.DateTime.Now.Minute + MinutesBeforeReset - carry * 60;
                daysToAdd = 1;
            }
            else
            {
                DayOfReset = System.DateTime.Now.DayOfWeek.ToString();
                HourOfReset = System.DateTime.Now.Hour + HoursBeforeReset + carry;
                MinuteOfReset = System.DateTime.Now.Minute + MinutesBeforeReset - carry * 60;
                daysToAdd = 0;
            }
            StartCoroutine(CheckTime());
            SecondsOfReset = System.DateTime.Now.Second;
            data.DayOfReset = DayOfReset;
            data.HourOfReset = HourOfReset;
            data.MinuteOfReset = MinuteOfReset;
            data.SecondsOfReset = SecondsOfReset;

            // The stamp uses the date of the reset day, so 00:45 the next day compares later than
            // today's login stamp.
            data.ResetDailyChestDate = GetDateAsInt(System.DateTime.Now.AddDays(daysToAdd).Year, System.DateTime.Now.AddDays(daysToAdd).Month, System.DateTime.Now.AddDays(daysToAdd).Day,
            HourOfReset, MinuteOfReset, SecondsOfReset);
            Timer.SetActive(true);
            Filler.SetActive(false);
            if (IronSource.Agent.isRewardedVideoAvailable() && !gamerOverScript.watchedAd)
            {
                skipButton.SetActive(true);
                SendAdPresentedEvent();
            }
        }
        // The pending chest is taken, so CoStart will not treat it as waiting.
        PlayerPrefs.SetInt("OpenChest", 0);
        data.Save();

        // The menu camera is stopped and input blocked while the chest flies toward chestTarget
        // under the grad overlay.
        if (cam.GetComponent<MenuCamera>() != null)
            cam.GetComponent<MenuCamera>().enabled = false;
        eventSyst.SetActive(false);
        chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y + 1, cam.transform.position.z + 50);
        grad.SetActive(true);
        gothere = true;
        chestReady = true;
        numberRumble = 0;
        StartCoroutine(GiveGold(moneyGot));

        // Runs after the cooldown has been decided above, because it reads HoursBeforeReset and
        // MinutesBeforeReset.
        StartCoroutine(ResetChestNow());
    }
    /// <summary>
    /// With no cooldown, CoStart runs again after a fixed update and, because the reset stamp is
    /// behind its new login stamp, fills the next quest.
    /// </summary>
    IEnumerator ResetChestNow()
    {
        yield return new WaitForFixedUpdate();
        if (HoursBeforeReset == 0 && MinutesBeforeReset == 0)
        {
            StartCoroutine(CoStart());
        }
    }
    /// <summary>
    /// Slides the reward to the right for 0.3 s while grad fades, then hides the overlay and chest
    /// and gives back input and the menu camera.
    /// </summary>
    IEnumerator GoAway()
    {
        SetChestLimit();
        rewardGot = false;
        moveSide = true;
        grad.GetComponent<OpacityUp>().Opa();
        yield return new WaitForSeconds(0.3f);
        grad.SetActive(false);
        moveSide = false;

        eventSyst.SetActive(true);
        chest.SetActive(false);
        if (cam.GetComponent<MenuCamera>() != null)
            cam.GetComponent<MenuCamera>().enabled = true;
        yield return null;
    }
    /// <summary>
    /// Gold is credited and saved at once, but the visible gold counter updates and pulses only
    /// after the overlay closes.
    /// </summary>
    IEnumerator GiveGold(int gold)
    {
        Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
        Animator goldTextAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();
        data.EarnGold(gold);
        data.Save();
        while (grad.activeSelf)
        {
            yield return null;
        }
        goldText.text = data.Gold.ToString();
        goldTextAnim.SetTrigger("Pulse");
    }
    /// <summary>
    /// Ends the cooldown by moving the reset stamp to now and filling a new quest. An open continue
    /// panel is dismissed first.
    /// </summary>
    public void SkipTimer()
    {
        if (GameObject.FindGameObjectWithTag("GameOver").transform.GetChild(0).gameObject.activeSelf)
        {
            GameObject.FindGameObjectWithTag("GameOver")
                                .GetComponent<OverGame>().MoveContinueAway();
        }
        data.ResetDailyChestDate = GetDateAsInt(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day,
            System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);
        ResetChest();
    }
    /// <summary>
    /// Restores normal time scale and completes the current quest as skipped, which gives the prize
    /// but starts no cooldown.
    /// </summary>
    public void SkipQuest()
    {
        if (GameObject.FindGameObjectWithTag("GameOver").transform.GetChild(0).gameObject.activeSelf)
        {
            GameObject.FindGameObjectWithTag("GameOver")
                                .GetComponent<OverGame>().MoveContinueAway();
        }

        Time.timeScale = 1;
        eventSyst.SetActive(false);
        chest.transform.GetChild(2).gameObject.SetActive(true);
        skipTag.SetActive(false);

        menuSounds.PlayUnlockSound();

        data.dailyChestFillup = 0;
        OpenChest(true);
    }

    IEnumerator BuyOpenChest()
    {
        yield return null;
    }

    /// <summary>
    /// Plays the cancel sound, hides the board after 0.07 s, and gives back input 0.1 s later.
    /// </summary>
    IEnumerator CloseBoard()
    {
        menuSounds.PlayCancelSound();
        yield return new WaitForSeconds(0.07f);
        DailyBoard.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        eventSyst.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // A release is tested with a 0.1-unit raycast on uiMask. A finished chest in banner mode
        // opens, a quest in progress with the skip tag offers the quest-skip video, and a running
        // countdown with the skip button offers the timer-skip video.
        if (data != null && Input.GetMouseButtonUp(0) && eventSyst.activeSelf)
        {
            RaycastHit2D cliced = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);
            if (bannerStart && cliced && cliced.transform.GetComponent<DailyChest>() != null && !Timer.activeSelf && data.dailyChestFillup == 0 && !waiting)
            {
                print("This IS WEIRD");
                if (cliced.collider.tag == "Banner")
                {
                    OpenChest(false);
                }
            }
            else if (cliced && cliced.transform.GetComponent<DailyChest>() != null && !Timer.activeSelf && data.dailyChestFillup != 0 && skipTag.activeSelf && !waiting)
            {
                if (cliced.collider.tag == "Banner")
                {
                    GameObject.FindGameObjectWithTag("AdvertScript")
                        .GetComponent<AdvertScript>().PlayRewardedVideo(4);
                }
            }
            else if (cliced && cliced.transform.GetComponent<DailyChest>() != null && Timer.activeSelf && skipButton.activeSelf)
            {
                GameObject.FindGameObjectWithTag("AdvertScript")
                    .GetComponent<AdvertScript>().PlayRewardedVideo(3);
                skipTag.SetActive(false);
            }
        }
        // Once the reward is shown, any tap dismisses it.
        if (Input.GetMouseButtonDown(0) && rewardGot)
        {
            StartCoroutine(GoAway());
        }

        // Eases scale and position 10 percent of the remaining gap each frame.
        if (chest.transform.position != chestTarget && transform.localScale != Chestscale && gothere)
        {
            chest.transform.localScale = Vector3.Lerp(chest.transform.localScale, Chestscale, 0.1f);
            chest.transform.position = Vector3.Lerp(chest.transform.position, chestTarget, 0.1f);
        }

        // Only the first tap after OpenChest reaches the opening branch of Rumble. Later taps up
        // to seven fall into the empty branch and do nothing.
        if (Input.GetMouseButtonDown(0) && chestReady && numberRumble <= 6)
        {
            numberRumble++;
            StartCoroutine(Rumble());
        }
        if(moveSide)
        {
            reward.transform.position = Vector3.Lerp(reward.transform.position, reward.transform.position + (Vector3.right*5), 0.1f);
        }
    }

    /// <summary>
    /// At a count of 1 it plays the opening sequence: the open animation, a 0.5 s wait, the inner
    /// children swapped, a camera shake, the reward shown 0.1 s later, and dismissal enabled after
    /// a further 0.3 s.
    /// </summary>
    IEnumerator Rumble()
    {
        if (numberRumble == 1)
        {
            menuSounds.PlayOpenSound();
            menuSounds.StopLoop();
            animChest.SetTrigger("Open");
            yield return new WaitForSeconds(0.5f);
            chest.transform.GetChild(1).gameObject.SetActive(true);
            chest.transform.GetChild(2).gameObject.SetActive(false);
            if (cam.GetComponent<MenuCamera>() != null)
            {
                cam.GetComponent<MenuCamera>().StartScreenShake(0.1f, 0.1f);
            }
            else
            {
                cam.GetComponent<CamFollow>().StartScreenShake(0.1f, 0.1f);
            }
            yield return new WaitForSeconds(0.1f);
            reward.SetActive(true);
            menuSounds.PlayRewardSound(2);
            yield return new WaitForSeconds(0.3f);
            rewardGot = true;
        }
        else if (numberRumble > 1)
        {

        }
        else
        {
            menuSounds.PlayTapSound();
            float elapsed = 0.0f;

            Vector3 shakeCentre = chestTarget;

            while (elapsed < duration)
            {

                elapsed += Time.deltaTime;

                float percentComplete = elapsed / duration;
                // damper stays at 1 for the first 75 percent of the shake and then falls linearly
                // to 0; at 87.5 percent it is 1 - 0.5 = 0.5.
                float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

                // map value to [-1, 1]
                float x = Random.value * 2.0f - 1.0f;
                float y = Random.value * 2.0f - 1.0f;
                x *= magnitude * damper;
                y *= magnitude * damper;

                chest.transform.position = new Vector3(shakeCentre.x + x, shakeCentre.y + y, shakeCentre.z);

                yield return null;
            }
            yield return new WaitForSeconds(0.3f);
            chest.transform.position = chestTarget;
        }
    }

    /// <summary>
    /// Updates the display at once and then checks again one second later.
    /// </summary>
    IEnumerator CheckTime()
    {
        GetTimeRemaining();
        yield return new WaitForSeconds(1);
        // Restarts itself every second while the countdown shows, and stops once ResetChest has
        // hidden it. It is also started from OnEnable, CoStart and OpenChest, so more than one
        // loop can run while the countdown shows.
        if (Timer.activeSelf)
            StartCoroutine("CheckTime");
    }
    /// <summary>
    /// DaysLeft is the weekday offset minus one, so today gives -1 and tomorrow gives 0. For a
    /// reset at 00:45 tomorrow checked at 22:45, sec is 2700 - 81900 = -79200; adding one day gives
    /// 7200, which shows as 02:00:00.
    /// </summary>
    void GetTimeRemaining()
    {
        for (int i = 0; i < 7; i++)
        {
            if (System.DateTime.Now.AddDays(i).DayOfWeek.ToString() == DayOfReset)
            {
                DaysLeft = i - 1;
            }
        }
        int seconds_final = HourOfReset * 3600 + MinuteOfReset * 60 + SecondsOfReset;
        int seconds_now = System.DateTime.Now.Hour * 3600
                            + System.DateTime.Now.Minute * 60
                            + System.DateTime.Now.Second;
        int sec = seconds_final - seconds_now;

        // A negative difference means the reset time of day has already passed today: a target
        // later in the week gets one day of seconds added, and a same-weekday target has run out,
        // so the countdown ends even when the second of the reset was never sampled.
        if (sec < 0)
        {
            if (DaysLeft == -1)
            {
                sec = 0;
            }
            else
            {
                sec += 24 * 3600;
            }
        }

        // A same-day reset is shown like one less than a day away.
        if (DaysLeft == -1)
        {
            DaysLeft = 0;
        }

        // Splits the seconds, for example 3725 into 1 hour, 2 minutes and 5 seconds.
        HoursLeft = sec / 3600;
        MinutesLeft = (sec / 60) - HoursLeft * 60;
        SecondsLeft = sec - HoursLeft * 3600 - MinutesLeft * 60;

        // With whole days left, seconds are dropped and the text reads days, hours and minutes.
        if (DaysLeft > 0)
        {
            timer.text = DaysLeft.ToString("0") + ":"
                         + HoursLeft.ToString("00") + ":"
                         + MinutesLeft.ToString("00");
        }
        else
        {
            timer.text = HoursLeft.ToString("00") + ":"
                         + MinutesLeft.ToString("00") + ":"
                         + SecondsLeft.ToString("00");
        }

        // ResetChest hides Timer, which also stops the CheckTime loop.
        if (DaysLeft + HoursLeft + MinutesLeft + SecondsLeft <= 0)
        {
            ResetChest();
        }
    }
    /// <summary>
    /// Starts a fresh quest: the remaining amount is set to the full target and saved, and the
    /// countdown is swapped for the filler.
    /// </summary>
    void ResetChest()
    {
        SetChestLimit();
        data.dailyChestFillup = chestMaxvalue;
        data.Save();
        Timer.SetActive(false);
        Filler.SetActive(true);
        valueNow = data.dailyChestFillup;
        slider.fillAmount = (chestMaxvalue - valueNow) / chestMaxvalue;
        backupChest.SetActive(true);
        if (data.QuestSelected == 4 || data.QuestSelected == 9 || data.QuestSelected == 11 || data.QuestSelected == 12 || data.QuestSelected == 13)
        {
            tillChest.text = Language.Get("BEST").Replace("{0}", (chestMaxvalue - valueNow).ToString());
        }
        else
        {
            tillChest.text = (chestMaxvalue - valueNow).ToString() + "/" + (chestMaxvalue);
        }
    }

    /// <summary>
    /// Packs the fields as the decimal digits yyyyMMddHHmmss in a long; for example 11:20:05 fills
    /// the last six digits with 112005. Each field fits its two-digit slot, so numeric order
    /// matches time order, and the float powers up to 10^10 are exact.
    /// </summary>
    private long GetDateAsInt(int year, int month, int day, int hour, int minute, int second)
    {
        return year * (long)Mathf.Pow(10, 10) + month * (long)Mathf.Pow(10, 8) +
                    day * (long)Mathf.Pow(10, 6) + hour * (long)Mathf.Pow(10, 4) + minute * 100L + second;
    }
}
