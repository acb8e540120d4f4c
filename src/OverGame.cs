/*
 * Drives the death and game-over screen. Unity runs OnEnable before Start, and OnEnable reads the
 * score and decides through contend whether a continue is offered. If no continue is offered,
 * YouDead runs at once. Otherwise Start launches the Continue coroutine, which shows the continue
 * banner and a countdown that ticks every 1.5 s and drops by one on each tap. When the countdown
 * reaches zero, YouDead saves records, reports scores and analytics and shows the results panel.
 * OneMoreTry, called from the continue buttons or the tutorial, stops the countdown and revives
 * the player through CoOneMoreTry. Update animates the panels and handles taps and Escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class OverGame : MonoBehaviour
{
    public bool levelCompleted;
    public bool infiniteMode;
    public SpriteRenderer IphoneXHide;
    public float IphoneXFix;
    public int hideScore;
    public GameObject moneyScore;
    public GameObject banner;
    public Button continueButton;
    public GameObject reviveAnim;
    public GameObject movingPit;
    public HealthScript healthPlayer;
    private GameObject exit;
    public OpacityUp opa;
    public Text Timer;
    public GameObject newBest;
    public GameObject dailyBestStars;
    public Animator bestAnim;
    public TextMeshProUGUI bestscore;
    public TextMeshProUGUI bestscoreChild;
    public TextMeshProUGUI scoreTxt;
    /// <summary>
    /// True while the countdown is running and taps may shorten it; StopContinue clears it.
    /// </summary>
    private bool cont;
    /// <summary>
    /// True once no continue is offered or the offer has ended; Start, OnEnable and Update all read
    /// it.
    /// </summary>
    private bool contend;
    private int score;
    private int distance;
    private int best;
    private int bestWeekly;
    /// <summary>
    /// ReduceTimer subtracts before it displays, so the first number shown is 5.
    /// </summary>
    private int timerTime = 6;
    private bool dead;
    /// <summary>
    /// YouDead waits until this is set, by ShowScreen after 1.5 s, by a tap in Update, or by
    /// Continue.
    /// </summary>
    private bool showscreen;
    private int continueUsedAnalytics;
    private bool continueUsed;
    private AudioAmbiance music;
    private ClockScript clockScript;
    private DataScript data;
    public LeaderboardScript leaderboardScript;
    public GameObject DiamondContinueButton;
    public GameObject AdContinueButton;
    public OpenGoldChestAd openAdChestScript;
    public RecordingScript record;
    public GameObject menuButtons;
    public bool tuto;
    public GameObject tutoArrowObj;
    private int ScoreTower;
    private int ScoreFloor;
    private int medalMinus;
    public bool watchedAd;
    public GameObject UnlockBoardprefab;
    /// <summary>
    /// Created from the prefab on the first call to GetUnlockBoard, then only shown again on later
    /// calls.
    /// </summary>
    GameObject UnlockBoard;
    public bool AllCharaWeaponAreBought;
    public GameObject completedBanner;
    

    public void OpenGoldChest()
    {
        openAdChestScript.OpenChest();
    }




    public void GetUnlockBoard()
    {
        if(UnlockBoard==null)
        {
            UnlockBoard = Instantiate(UnlockBoardprefab,Vector3.zero,Quaternion.identity);
            // The board is parented to the root of this hierarchy and placed 100 units deep
            // locally.
            UnlockBoard.transform.parent = transform.root;
            UnlockBoard.transform.localPosition = new Vector3(0,0,100);
        }
        else
        {
            if(UnlockBoard.transform.GetChild(0).gameObject.activeSelf==false)
            {
                // UI input is disabled while the board's first child is shown.
                GameObject.FindGameObjectWithTag("EventSystem").SetActive(false);

                UnlockBoard.transform.GetChild(0).gameObject.SetActive(true);
            }
        }
    }

    public void HideAdRewardButton()
    {
        if(openAdChestScript.transform.parent!=null)
        {
            openAdChestScript.transform.parent.gameObject.SetActive(false);
        }
    }

    IEnumerator CheckAvailability()
    {
        for (int i = 0; i < 36; i++)
        {
            if (data.CharactersUnlocked[i] == false || data.WeaponUnlocked[i] == false)
            {
                yield break;
            }
        }
        AllCharaWeaponAreBought = true;
    }

    void Start()
    {
        if ((Screen.height) / Screen.width < 1.7)
        {
            IphoneXFix = 0;
        }

        // Float copies are used so the ratios keep their fraction: 2436/1125 ≈ 2.17 gives 278,
        // 2048/1536 ≈ 1.33 gives −304, and 1920/1080 ≈ 1.78 keeps the previous value.
        float height = Screen.height;
        float width = Screen.width;
        if (height / width <= 1.601f)
        {
            IphoneXFix = -304f;
        }
        else if (height / width >= 2)
        {
            IphoneXFix = 278;
        }


        clockScript = GameObject.FindGameObjectWithTag("Clock").GetComponent<ClockScript>();
        if (contend == false)
        {
            // Started by name so that StopCoroutine("Continue") in CoOneMoreTry and StopContinue
            // can stop it.
            StartCoroutine("Continue");
        }
        StartCoroutine(CheckAvailability());
    }

    /// <summary>
    /// Updates the best-score labels and stored records. A higher score saves a new best for the
    /// current mode; a lower one shows the stored best; an equal one leaves the labels unchanged.
    /// For example, best 120 and score 150 store 150 and show the new-best label.
    /// </summary>
    void SendScore()
    {
        GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>().SetQuestScore(false);
        if (best < score)
        { 
            bestscore.text = Language.Get("NEW_BEST");
            bestscoreChild.text = Language.Get("NEW_BEST");
            best = score;
            if (infiniteMode==true) { data.BestScore = best; }
            else { data.BestScoreLevel = best; }
            
            data.DailyBestScore = score;

            // The leaderboard ids are passed through as given.
            leaderboardScript.ReportScore(best, "YOUR_LEADERBOARD_BEST_SCORE_ID");

            data.Save();
            bestAnim.transform.parent.position = new Vector3(0, bestAnim.transform.parent.position.y, bestAnim.transform.parent.position.z);
            bestAnim.enabled = true;
            if (levelCompleted==false)
            {
                dailyBestStars.SetActive(true);
                newBest.SetActive(true);
            }

        }
        else if (best != score)
        {
            bestscore.text = Language.Get("BEST_SCORE").Replace("{0}", best.ToString());
            bestscoreChild.text = Language.Get("BEST_SCORE").Replace("{0}", best.ToString());
        }

        // Distance records are kept only in infinite mode.
        if (data.BestDistance < distance&&infiniteMode==true)
        {
            data.BestDistance = distance;
            leaderboardScript.ReportScore(distance, "YOUR_LEADERBOARD_BEST_DISTANCE_ID");

            data.Save();
        }
        scoreTxt.text = score.ToString();
        scoreTxt.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = score.ToString();
    }

    void GetScore()
    {
        // data is assigned here, and OnEnable calls this before Start runs, so CheckAvailability
        // in Start finds data set.
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        if (infiniteMode==true) { best = data.BestScore; }
        else { best = data.BestScoreLevel; }
        GameObject generation = GameObject.FindGameObjectWithTag("Generation");
        score = generation.GetComponent<HighScore>().scoreDisplay;
        distance = generation.GetComponent<HighScore>().distance;
    }

    private void OnEnable()
    {
        GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerScript>().touchControl.SetActive(false);
        music = GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioAmbiance>();

        // In the tutorial, a death below height 32 revives the player at once; any other death
        // ends tutorial mode.
        if (tuto==true && GameObject.FindGameObjectWithTag("Player").transform.position.y < 32)
        {
            OneMoreTry();
        }
        else
        {
            tuto = false;
        }
        GetScore();
        if(tuto==false&&levelCompleted==false)
        {
            music.VolDown(0.01f, 0.001f);
        }

        // A continue already used in this run, FirstDailyChest still false, or a completed level
        // each rule out the continue offer.
        if (PlayerPrefs.GetInt("Continue") > 0||data.FirstDailyChest==false||levelCompleted==true)
        {
            contend = true;
        }

        if(IronSource.Agent.isRewardedVideoAvailable() == false|| watchedAd == true)
        {
            contend = true;
        }
        else if (contend == false)
        {
            // Reported only when the continue offer is still on.
            SendAdPresentedEvent(1);
        }


        // The first continue is free with the diamond button, and this re-opens the offer even if
        // the checks above closed it.
        if (data.FirstContinueUsed==false && data.FirstDailyChest==true && levelCompleted==false)
        {
            DiamondContinueButton.SetActive(true);
            AdContinueButton.SetActive(false);
            contend = false;
        }

        

        // With no offer, the results follow directly without the countdown.
        if (contend == true&&tuto==false)
        {
            StartCoroutine(YouDead());
        }
    }


    public void ContinueWithDiamonds()
    {

        // The first continue costs nothing; after that it costs 250 gold, so 300 gold leaves 50.
        // With less than 250 gold nothing happens.
        if (data.FirstContinueUsed == false)
        {
            data.FirstContinueUsed = true;
            data.Save();
            OneMoreTry();
        }
        else if (data.Gold >= 250)
        {
            data.SpendGold(250);
            data.Save();
            Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
            Animator anim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();
            goldText.text = data.Gold.ToString();
            anim.SetTrigger("Pulse");


            OneMoreTry();

        }
    }

    IEnumerator ShowScreen()
    {
        yield return new WaitForSeconds(1.5f);

        showscreen = true;
    }

    /// <summary>
    /// Finishes the run: grants an unlock when its conditions hold, waits for showscreen, records
    /// and reports the score, then shows the results panel and the chest offer.
    /// </summary>
    IEnumerator YouDead()
    {
        HighScore highscore = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();
        highscore.SetQuestScore(true);
        if (highscore.EnemyDefeated == 0)
        {
            // Needs no enemies defeated and either more than 1000 distance or a completed level
            // with data.level above 4.
            if (highscore.distance > 1000 || (data.level > 4 && levelCompleted == true))
            {
                if (data.CharactersUnlocked[37] == false && data.FirstDailyChest == true)
                {
                    data.CharactersUnlocked[37] = true;

                    PlayerPrefs.SetInt("CharaRandom", 0);

                    PlayerPrefs.SetInt("CharaCount", 37);
                }
            }
        }

        
        if(banner.activeSelf==true && continueUsed == true)
        {
            banner.SetActive(false);
        }

        banner.GetComponent<DailyChest>().dead = true;
        if (levelCompleted == false)
        {
            music.VolDown(0, 0.001f);
        }
        dead = true;
        StartCoroutine(ShowScreen());
        while (!showscreen)
        {
            yield return null;
        }
        // Recording stops only after showscreen is set, so the clip covers the delay before the
        // results.
        RecordingScript.Instance.StopRecord();
        // Scores are read again because a revive may have changed them since OnEnable.
        GetScore();
        
        yield return new WaitForFixedUpdate();
        // After an earlier SendScore has saved the new best, best equals score here and the
        // new-best text stays as it was.
        SendScore();


        opa.gameObject.SetActive(true);
        transform.GetChild(1).gameObject.SetActive(true);
        if (data.FirstDailyChest==true)
        {
            // The miniature flag is true when the score matches the stored best.
            if (best == score)
            {
                GameObject.FindGameObjectWithTag("Recording").GetComponent<RecordingScript>().ShowMiniature(true);
            }
            else
            {
                GameObject.FindGameObjectWithTag("Recording").GetComponent<RecordingScript>().ShowMiniature(false);
            }
        }
        
        banner.SetActive(true);

        if (IronSource.Agent.isRewardedVideoAvailable() == true&&data.FirstDailyChest==true && watchedAd==false)
        {
            ShowAdButton();

        }


        // A failed run clears the carried-over counters to 0, while a completed level stores this
        // run's counts under the same keys.
        if (levelCompleted==false)
        {
            data.CurrentScore = 0;
            PlayerPrefs.SetInt("PreviousDistance", 0);
            PlayerPrefs.SetInt("PreviousCoins", 0);
            PlayerPrefs.SetInt("PreviousEnemies", 0);
            PlayerPrefs.SetInt("PreviousPots", 0);
            PlayerPrefs.SetInt("PreviousBombs", 0);
            AnalyticDeath();
        }
        else
        {
            completedBanner.SetActive(true);
            bestAnim.transform.parent.gameObject.SetActive(false);
            PlayerPrefs.SetInt("PreviousDistance", highscore.MetersTraveled);
            PlayerPrefs.SetInt("PreviousCoins", highscore.CoinsCollected);
            PlayerPrefs.SetInt("PreviousEnemies", highscore.EnemyDefeated);
            PlayerPrefs.SetInt("PreviousPots", highscore.PotsDestroyed);
            PlayerPrefs.SetInt("PreviousBombs", highscore.BombBroken);
        }

        data.Save();
    }

    public void ShowAdButton()
    {
        // The same three conditions as in YouDead are checked again because this method is public.
        if (IronSource.Agent.isRewardedVideoAvailable() == true && data.FirstDailyChest == true && watchedAd == false)
        {
            openAdChestScript.transform.parent.gameObject.SetActive(true);
            SendAdPresentedEvent(2);
        }
    }

    /// <summary>
    /// Logs an "Ad_offered" event with the placement name to Unity Analytics, and to Facebook when
    /// its SDK is initialized. OnEnable passes index 1 for the continue offer and ShowAdButton
    /// passes index 2 for the chest.
    /// </summary>
    void SendAdPresentedEvent(int rewardIndex)
    {
        string value = AdvertScript.GetPlacementName(rewardIndex);



        string analyticName = "Ad_offered";
        Dictionary<string, object> eventParams = new Dictionary<string, object>()
        {
            { "Reward", value }
        };
        Analytics.CustomEvent(analyticName, eventParams);

        if (Facebook.Unity.FB.IsInitialized)
        {
            var fbParams = new Dictionary<string, object>()
            {
                { "Reward", value }
            };
            Facebook.Unity.FB.LogAppEvent("Ad_offered", parameters: fbParams);
        }
    }



    public void TutorialShowButtons()
    {
        transform.GetChild(1).GetChild(0).gameObject.SetActive(true);
        // The y offset moves twice the ratio adjustment: with IphoneXFix 278, 251 − 556 gives
        // −305.
        transform.GetChild(1).GetChild(0).localPosition = new Vector3(-20000, 251 - IphoneXFix*2, 0);


        data.FirstCharaChest = true;
        data.Save();

    }

    void AnalyticDeath()
    {

        
        // The flag reads 100 once a continue has been used in the run; otherwise it stays at its
        // default of 0.
        if (PlayerPrefs.GetInt("Continue") > 0)
        {
            continueUsedAnalytics = 100;
        }



        string analyticName = "Game_over";
        Dictionary<string, object> eventParams = new Dictionary<string, object>()
        {
            {"BestScore",best },
            {"Score",score },
            {"TimeScore",clockScript.timeTotal },
            {"Continue_Used",continueUsedAnalytics}

        };
        Analytics.CustomEvent(analyticName, eventParams);
        if (Facebook.Unity.FB.IsInitialized)
        {
            var fbParams = new Dictionary<string, object>()
            {
                {"BestScore",best },
                {"Score",score },
                {"TimeScore",clockScript.timeTotal },
                {"Continue_Used",continueUsedAnalytics}
            };
            Facebook.Unity.FB.LogAppEvent("Game_over", parameters: fbParams);
        }
    }

    public void OneMoreTry()
    {
        StartCoroutine(CoOneMoreTry());
    }

    /// <summary>
    /// Revives the player: stops the countdown, moves the pit below the camera, resets health,
    /// animation and fall state, restarts the clock and finally disables this component, which also
    /// stops Update.
    /// </summary>
    IEnumerator CoOneMoreTry()
    {
        if(tuto==true)
        {
            yield return new WaitForSeconds(0.3f);
        }
        else
        {
            music.VolUp(0.1f, 0.001f);
            banner.GetComponent<DailyChest>().ContinueUsed = true;
        }
        StopCoroutine("Continue");
        contend = true;

        continueUsed = true;

        // The saved flag makes OnEnable withhold the continue offer on the next death.
        PlayerPrefs.SetInt("Continue", 1);

        if (opa.gameObject.activeSelf)
            opa.Opa();

        GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
        
        if (tuto==false)
        {
            movingPit.GetComponent<followPit>().revive = true;
            GameObject.FindGameObjectWithTag("Pit").GetComponent<MovingPIT>().enabled = false;
            // The pit goes one band of 10 below the camera's band: camera y 47.3 gives floor(4.73)
            // × 10 − 10 = 30.
            GameObject.FindGameObjectWithTag("Pit").transform.position = new Vector3(0, Mathf.Floor((cam.transform.position.y) / 10)*10-10, GameObject.FindGameObjectWithTag("Pit").transform.position.z);
        }

        yield return new WaitForSeconds(1);
        RecordingScript.Instance.ResumeRecord();

        cam.GetComponent<CamFollow>().enabled = true;

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        PlayerScript playerscript = player.GetComponent<PlayerScript>();
        // Health is restored before the death animator flags are cleared.
        playerscript.health = playerscript.healthStart;

        Animator anim = player.transform.parent.GetChild(0).GetChild(0).GetChild(0).GetComponent<Animator>();
        anim.SetBool("Dead", false);
        anim.SetBool("Falling", false);
        anim.SetBool("Stunned", false);
        anim.SetBool("Squish", false);
        anim.SetTrigger("Restart");
        healthPlayer.ResetHearts();
        // Only a player who fell, was squished or is in the tutorial is repositioned and has
        // physics reset.
        if (playerscript.fall == true||playerscript.squish==true||tuto==true)
        {
            if (playerscript.enabled == false)
            {
                playerscript.enabled = true;
            }
            player.transform.parent.GetChild(0).GetComponent<followBall>().fall = false;
            playerscript.fall = false;
            player.GetComponent<CircleCollider2D>().enabled = true;
            player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            float camy = Mathf.Floor((cam.transform.position.y) / 10) * 10;
            // Camera y −3 gives floor(−0.3) × 10 = −10, which this clamps to 0.
            if (camy <=0)
            {
                camy = 0;
            }

            player.transform.position = new Vector3(0,camy,0);
            playerscript.fallspeed = 0;
            player.transform.parent.GetChild(0).GetChild(1).GetComponent<Falling>().done = false;
            player.transform.parent.GetChild(0).GetChild(2).GetComponent<Falling>().done = false;
        }

        yield return new WaitForFixedUpdate();

        if (tuto == false)
        {
            // The pit moves again only after a physics step has run with the player in the new
            // position.
            GameObject.FindGameObjectWithTag("Pit").GetComponent<MovingPIT>().enabled = true;
            movingPit.GetComponent<followPit>().revive = false;
        }
        GameObject rev = Instantiate(reviveAnim, new Vector3(player.transform.position.x, player.transform.position.y, player.transform.position.z - 5), Quaternion.identity);

        GameObject revSound = GameObject.FindGameObjectWithTag("PlayerAudio");
        revSound.GetComponent<PlayerAudioScript>().PlaySound(revSound.GetComponent<PlayerAudioScript>().soundAudioLaunch, revSound.GetComponent<PlayerAudioScript>().Revive, 1f, 1f);


        // PreTime keeps the time already played and timeStart restarts from now, so the clock
        // resumes rather than resetting.
        clockScript.PreTime = clockScript.timeTotal;
        clockScript.timeStart = Time.time;

        clockScript.timerRun = true;

        opa.gameObject.SetActive(false);
        yield return null;

        yield return new WaitForSeconds(0.7f);

        banner.SetActive(false);
        transform.GetChild(0).gameObject.SetActive(false);
        rev.SetActive(false);
        this.enabled = false;
    }

    /// <summary>
    /// Stops the countdown and freezes the game by setting the time scale to 0.
    /// </summary>
    public void StopContinue()
    {
        StopCoroutine("Continue");
        cont = false;
        Time.timeScale = 0;
    }

    /// <summary>
    /// Ticks once and restarts itself every 1.5 s while time remains, so the countdown from 6 shows
    /// 5 down to 0 over about 7.5 s unless taps shorten it.
    /// </summary>
    IEnumerator ReduceTimer()
    {
        timerTime = timerTime-1;
        Timer.text = timerTime.ToString();
        if (timerTime > 0)
        {
            yield return new WaitForSeconds(1.5f);

            StartCoroutine(ReduceTimer());
        }
        else
        {
            Timer.text = "0";
        }
    }

    /// <summary>
    /// Setting the timer to 0 ends the wait loop in Continue and with it the offer.
    /// </summary>
    public void MoveContinueAway()
    {
        timerTime = 0;
        Timer.text = timerTime.ToString();
    }


    /// <summary>
    /// Shows the continue offer and waits for the countdown to reach 0. It then closes the offer,
    /// sets showscreen so YouDead does not wait another 1.5 s, disables the continue button and
    /// starts YouDead.
    /// </summary>
    IEnumerator Continue()
    {
        SendScore();
        
        cont = true;
        yield return new WaitForSeconds(1);
        RecordingScript.Instance.PauseRecord();


        opa.gameObject.SetActive(true);

        
        banner.SetActive(true);
        transform.GetChild(0).gameObject.SetActive(true);

        StartCoroutine(ReduceTimer());
        while (timerTime >0)
        {
            yield return null;
        }
        // Taps and Escape can drive the value below 0; it is pulled back to 0 here.
        if (timerTime < 0)
        {
            timerTime = 0;
        }
        yield return new WaitForSeconds(0.2f);
        print("contend IS HERE");
        contend = true;
        showscreen = true;

        continueButton.interactable = false;
        yield return new WaitForSeconds(0.2f);
        StartCoroutine(YouDead());
    }



    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && showscreen == false && dead == true)
        {
            showscreen = true;
        }

        if(moneyScore.transform.localPosition!=new Vector3(-812,hideScore+IphoneXFix,0) && dead == true&&levelCompleted==false)
        {
            // Moves the score panel at most 50 local units per frame toward y hideScore +
            // IphoneXFix, while the overlay sprite gains 0.1 alpha each frame.
            moneyScore.transform.localPosition = Vector3.MoveTowards(moneyScore.transform.localPosition, new Vector3(moneyScore.transform.localPosition.x, hideScore+IphoneXFix, 0), 50);
            IphoneXHide.color = IphoneXHide.color + new Color(0, 0, 0, 0.1f);
        }
        // Each tap during the countdown removes one second from the display.
        if (cont == true && Input.GetMouseButtonDown(0) && timerTime > 0)
        {
            timerTime = timerTime - 1;
            Timer.text = timerTime.ToString(); 
        }
        else if (timerTime < 0)
        {
            timerTime = 0;
        }

        // The continue panel accelerates right: x grows by 0.2 + x/10 per frame, so 0 becomes 0.2,
        // then 0.42, then 0.662, until x reaches 10.
        if (transform.GetChild(0).position.x < 10 && contend == true)
        {
            transform.GetChild(0).position = new Vector3(transform.GetChild(0).position.x + 0.2f + transform.GetChild(0).position.x / 10, transform.GetChild(0).position.y, transform.GetChild(0).position.z);
        }

        if (continueUsed == true && dead == false&&tuto==false)
        {
            banner.transform.position = banner.transform.position + new Vector3(0.2f + banner.transform.position.x / 10, 0, 0);
        }

        //EXIT THE GAME OVER MENU
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape first ends the countdown; once the results panel is showing, it calls
            // BackToBottom.
            if (timerTime > 0)
            {
                timerTime = 0;
            }
            else if (transform.GetChild(1).gameObject.activeSelf)
            {
                GameObject.FindGameObjectWithTag("Respawn").GetComponent<reset>().BackToBottom();

            }
        }
    }



}
