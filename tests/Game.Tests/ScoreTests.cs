/*
 * xUnit tests that build the Infinite_Dungeon scene through a registered scene builder, wait for
 * the player to start, and then drive positions, enemy deaths, triggers, taps and timed runs. They
 * check the score and quest counters, gold pickup, ribbons and medals, tutorial hints, the
 * tap-to-start banner and secret character and weapon unlocks. The shared fields are reassigned
 * each time Dungeon's builder runs, so a test reads them only after calling Dungeon, Tracker or
 * TapToStart. The one exception is the ActivateMedal test, which loads SettingsMenu and reads its
 * own DataScript. Enemy, Ribbon, Coins and Popup find or create scene objects so that each test
 * can assert on them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J14-J17: score and quest counters, ribbons and medals, tutorial and tap-to-start, secret unlocks.</summary>
public class ScoreTests : GameTest
{
    /// <summary>
    /// These fields are set inside the scene builder when Host.LoadScene runs it. They stay null
    /// until Dungeon has loaded the scene, and each new load replaces them.
    /// </summary>
    DataScript data;
    HighScore score;
    PlayerScript player;
    Text goldText, scoreText;
    GameObject lootList, coin, popup, eventSystem;
    OverGame over;
    AudioAmbiance ambiance;
    AudioSource music;
    MovingPIT pit;
    ClockScript clock;
    MedalTracker tracker;

    /// <summary>
    /// Fills each of the ten PlayerSounds slots with one blank clip. The upgrade sheet below gets
    /// one of these per character and per sword.
    /// </summary>
    static PlayerSounds Sounds() => new PlayerSounds
    {
        LaunchLow = Blanks<AudioClip>(1), LaunchMedium = Blanks<AudioClip>(1), LaunchHigh = Blanks<AudioClip>(1),
        GetHit = Blanks<AudioClip>(1), Fall = Blanks<AudioClip>(1), Death = Blanks<AudioClip>(1), Bounce = Blanks<AudioClip>(1),
        PrepLaunch = Blanks<AudioClip>(1), Weapon = Blanks<AudioClip>(1), WeaponParticle = Blanks<AudioClip>(1)
    };

    /// <summary>The Infinite_Dungeon scene with what these jobs look up; extra adds scene objects of one test.</summary>
    void Dungeon(System.Action extra = null)
    {
        // Only registers the builder. The assignments inside run later, when LoadScene at the end
        // of Dungeon loads the scene.
        Host.SceneBuilders["Infinite_Dungeon"] = () =>
        {
            data = Add<DataScript>("GameData", "gameData"); // unlock lists left to DataScript's padding
            UpgradeScript sheet = Add<UpgradeScript>("UpgradeSheet", "UpgradeSheet");
            // Thirty-nine entries give indexes 0 through 38, which reach the highest character and
            // weapon numbers these tests unlock (36, 37 and 38).
            for (int i = 0; i < 39; i++) { sheet.CharacterSounds.Add(Sounds()); sheet.SwordSounds.Add(Sounds()); }

            GameObject camGo = Make("Main Camera", "MainCamera");
            camGo.AddComponent<Camera>();
            CamFollow follow = camGo.AddComponent<CamFollow>();
            follow.enabled = false;
            follow.Infinite = true;
            follow.camShake = Add<Camera>("Shake", null, camGo.transform);
            follow.camDestination = Make("CamDestination");
            eventSystem = Make("EventSystem", "EventSystem");

            // The gold text sits under an Animator panel. The coin test reads that parent's
            // "Pulse" bool after a pickup.
            goldText = Add<Text>("Gold", "Gold", Add<Animator>("GoldPanel").transform);
            scoreText = Add<Text>("Score", "Score");
            Add<Text>("TowerScore", "TowerScore");
            lootList = Make("LootList", "LootList");
            Make("PointsList", "PointsList");
            score = Add<HighScore>("Generation", "Generation");
            // With MaxNumber 100 the distance cap is far out of reach. DistanceOnlyRises lowers it
            // to 2 and expects a cap of 200.
            score.infinite = true;
            score.MaxNumber = 100;

            pit = Add<MovingPIT>("Pit", "Pit");
            pit.maxpos = 100;
            clock = Add<ClockScript>("Clock", "Clock");
            clock.pit = pit.gameObject;
            clock.timer = Make("Timer");
            // The clock gets three digit texts under its timer object.
            for (int i = 0; i < 3; i++) Add<Text>("Digits", null, clock.timer.transform);

            Make("Flash", null, Make("DamageScreen", "DamageScreen").transform);
            PlayerAudioScript pas = Add<PlayerAudioScript>("PlayerAudio", "PlayerAudio");
            // One AudioSource serves all four PlayerAudioScript fields.
            pas.soundAudioBounce = pas.soundAudioLaunch = pas.soundAudioAttack = pas.soundAudioAttackParticle = pas.gameObject.AddComponent<AudioSource>();
            pas.LaunchBasic = Blanks<AudioClip>(3);
            GameObject control = Make("Control", null, Make("TouchControl", "TouchControl").transform);
            Make("Start", null, control.transform);
            Make("End", null, control.transform);
            Add<LineRenderer>("Line", null, control.transform);
            HealthScript hearts = Add<HealthScript>("Hearts", "HeartPlayer");
            hearts.enabled = false;
            hearts.heart = Host.Asset(() => Make("Heart"));
            hearts.heartBroken = Host.Asset(() => Make("HeartBroken"));

            GameObject root = Make("PlayerRoot");
            Add<Animator>("Sprite", null, Make("Scale", null, root.transform).transform);
            // The player is a sibling of Scale, and Scale holds the sprite Animator. Both sit
            // under PlayerRoot.
            player = Add<PlayerScript>("Player", "Player", root.transform);
            Rigidbody2D body = player.gameObject.AddComponent<Rigidbody2D>();
            body.mass = 1000; // the opening hop barely lifts it
            body.drag = 50;
            player.gameObject.AddComponent<CircleCollider2D>();
            player.anim = player.gameObject.AddComponent<Animator>();
            player.traj = Make("Trajectory");

            // GameOver starts disabled. Tests enable it to end a floor or a run.
            over = Add<OverGame>("GameOver", "GameOver");
            over.enabled = false;
            Make("ContinuePanel", null, over.transform);
            // ContinuePanel is child 0 and ScorePanel is child 1. The end-of-run tests wait for
            // GetChild(1) to become active.
            Make("ScorePanel", null, over.transform).SetActive(false);
            over.moneyScore = Make("Money");
            over.IphoneXHide = Add<SpriteRenderer>("Notch");
            over.banner = Make("DailyBanner");
            over.banner.AddComponent<DailyChest>().enabled = false; // the daily quest (J23) is not followed here
            over.banner.SetActive(false);
            over.opa = Add<OpacityUp>("Backdrop");
            over.opa.gameObject.AddComponent<SpriteRenderer>();
            over.opa.gameObject.SetActive(false);
            over.leaderboardScript = Add<LeaderboardScript>("Leaderboard");
            over.bestscore = Add<TextMeshProUGUI>("Best");
            over.bestscoreChild = Add<TextMeshProUGUI>("BestShadow");
            over.scoreTxt = Add<TextMeshProUGUI>("ScoreTotal");
            Add<TextMeshProUGUI>("ScoreShadow", null, over.scoreTxt.transform);
            over.bestAnim = Add<Animator>("BestAnim", null, Make("BestPanel").transform);
            over.dailyBestStars = Make("Stars");
            over.newBest = Make("NewBest");
            over.completedBanner = Make("Completed");
            over.completedBanner.SetActive(false);
            over.DiamondContinueButton = Make("DiamondContinue");
            over.AdContinueButton = Make("AdContinue");
            over.continueButton = Add<Button>("ContinueButton");
            over.Timer = Add<Text>("ContinueTimer");
            Add<RecordingScript>("Recording", "Recording");

            ambiance = Add<AudioAmbiance>("Music", "AudioAmbiance");
            music = ambiance.gameObject.AddComponent<AudioSource>();
            // Four dungeon clips. The tutorial and banner tests expect the music clip to be
            // element 0.
            ambiance.dungeonMusic = Blanks<AudioClip>(4);
            ambiance.MenuMusic = Blanks<AudioClip>(1);
            ambiance.MusicMultiplier = 1;

            // Child 0 of the coin is "Sprite" and child 1 is "Gold", which holds a GoldScript
            // worth 5. Tests take GetChild(1) as the coin body that flies and is triggered.
            coin = Host.Asset(() =>
            {
                GameObject c = Make("Coin");
                Make("Sprite", null, c.transform);
                GoldScript gold = Add<GoldScript>("Gold", null, c.transform);
                gold.value = 5;
                gold.anim = gold.gameObject.AddComponent<Animator>();
                gold.gameObject.AddComponent<CircleCollider2D>();
                gold.gameObject.AddComponent<AudioSource>();
                return c;
            });
            // Popup hierarchy: Points > Label (Text) > Combo (TMP) > ComboShadow, plus Label >
            // Shadow > LabelShadow. So GetChild(0) is the label and GetChild(0).GetChild(0) is the
            // combo text.
            popup = Host.Asset(() =>
            {
                GameObject p = Make("Points");
                Text label = Add<Text>("Label", null, p.transform);
                Add<TextMeshProUGUI>("ComboShadow", null, Add<TextMeshProUGUI>("Combo", null, label.transform).transform);
                Add<Text>("LabelShadow", null, Make("Shadow", null, label.transform).transform);
                return p;
            });
            // The extra action runs last, so per-test objects can refer to clock, over and the
            // other objects built above.
            extra?.Invoke();
        };
        Host.LoadScene("Infinite_Dungeon");
    }

    /// <summary>
    /// Fails with every logged error joined on separate lines, so one assertion reports them all.
    /// </summary>
    static void NoErrors() => Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors));

    /// <summary>
    /// Runs up to 5 seconds until the player reports started; the opening hop must finish first.
    /// </summary>
    void Started() => Assert.True(Host.RunUntil(() => player.started, 5));

    /// <summary>
    /// Builds a goblin worth 10 points that drops one coin and shows the shared popup for its
    /// points. The single step lets it initialize before the test kills it.
    /// </summary>
    DropLoot Enemy(Vector3 pos)
    {
        DropLoot loot = Add<DropLoot>("Goblin");
        loot.transform.position = pos;
        loot.Goblin = true;
        loot.points = 10;
        loot.numberToDrop = 1;
        loot.Loot = new List<GameObject> { coin };
        loot.PointDrop = popup;
        Host.Step();
        return loot;
    }

    /// <summary>
    /// Lists every child of LootList, active or not. The reuse check relies on a collected coin
    /// staying in the list while inactive.
    /// </summary>
    List<GameObject> Coins() => Enumerable.Range(0, lootList.transform.childCount).Select(i => lootList.transform.GetChild(i).gameObject).ToList();

    /// <summary>
    /// The first child of PointsList, which holds the popup from the first scoring kill.
    /// </summary>
    static Transform Popup() => GameObject.FindGameObjectWithTag("PointsList").transform.GetChild(0);

    // ---- J14 ----

    [Fact]
    public void HeightAndAComboKillScoreAndTheCoinFliesToThePlayerAndPays()
    {
        Dungeon();
        Started();
        // Height 12.34 shows as "123": height times ten, with the fraction dropped. A height of 15
        // gives 150 in later tests in the same way.
        player.transform.position = new Vector3(0, 12.34f, 0);
        Host.Step();
        Assert.Equal("123", scoreText.text);

        DropLoot goblin = Enemy(new Vector3(1, 12.34f, 0));
        goblin.combo = 3; // raised by the enemies it knocked into
        goblin.DropDeath();
        Host.Run(0.1f);
        // 10 points times combo 3 gives 30. The shown score is 123 distance plus 30 points, which
        // makes 153.
        Assert.Equal(30, score.pointScore);
        Assert.Equal("153", scoreText.text);
        Assert.Equal(1, score.GoblinDefeated);
        Assert.Equal("+30", Popup().GetChild(0).GetComponent<Text>().text);
        Assert.Equal("Combo x3", Popup().GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text);

        GameObject gold = Assert.Single(Coins());
        Transform body = gold.transform.GetChild(1);
        // The coin body has up to one second to reach within 0.01 of the player before the pickup
        // is triggered.
        Assert.True(Host.RunUntil(() => Vector2.Distance(body.position, player.transform.position) < 0.01f, 1));
        Host.Trigger(body.gameObject, player.gameObject);
        Assert.Equal(5, data.Gold);
        Assert.Equal("5", goldText.text);
        Assert.Equal(5, score.CoinsCollected);
        Assert.True(goldText.transform.parent.GetComponent<Animator>().GetBool("Pulse"));
        // 0.3 seconds after pickup the coin object is inactive but still under LootList.
        Host.Run(0.3f);
        Assert.False(gold.activeSelf);

        // The next kill far above reuses the collected coin: it waits there until the player comes near.
        Enemy(new Vector3(0, 20, 0)).DropDeath();
        // The player stays at 12.34 while this coin lands near y 20. After 0.6 seconds the body
        // still sits there (20.2 expected) instead of flying to the player.
        Host.Run(0.6f);
        Assert.Same(gold, Assert.Single(Coins()));
        Assert.True(gold.activeSelf);
        Assert.Equal(20.2f, body.position.y, 2);
        Host.Trigger(body.gameObject, player.gameObject);
        // The second pickup adds another 5, making 10.
        Assert.Equal(10, data.Gold);
        NoErrors();
    }

    [Fact]
    public void DistanceOnlyRisesAndStopsAtTheTowerTop()
    {
        Dungeon();
        Started();
        // Lowering MaxNumber to 2 caps distance at 200.
        score.MaxNumber = 2;
        player.transform.position = new Vector3(0, 15, 0);
        Host.Step();
        player.transform.position = new Vector3(0, 4, 0);
        Host.Step();
        // Height 15 sets 150. Dropping to 4 does not lower it.
        Assert.Equal(150, score.distance);
        player.transform.position = new Vector3(0, 30, 0);
        Host.Step();
        // Height 30 would give 300 but is clamped to 200, and the shown score matches because no
        // points were earned.
        Assert.Equal(200, score.distance);
        Assert.Equal("200", scoreText.text);
    }

    [Fact]
    public void HoleFallPaysTheBonusAPitFallOnlyDropsAndNothingPaysTwice()
    {
        Dungeon();
        Started();
        DropLoot hole = Enemy(new Vector3(0, 30, 0));
        // A fall into a hole followed by death scores like a combo of 3: 10 times 3 is 30. It
        // counts once as a goblin defeated and once as a fall, and leaves two coins.
        hole.DropFall();
        hole.DropDeath();
        Host.Run(0.2f);
        Assert.Equal(30, score.pointScore);
        Assert.Equal((1, 1), (score.GoblinDefeated, score.EnemiesFall));
        Assert.Equal("Combo x3", Popup().GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(2, Coins().Count);

        DropLoot pitFall = Enemy(new Vector3(0, 40, 0));
        // A pit fall adds no points and no counters, but two more coins appear, making four.
        pitFall.Pit = true;
        pitFall.DropFall();
        Host.Run(0.2f);
        Assert.Equal(30, score.pointScore);
        Assert.Equal((1, 1), (score.GoblinDefeated, score.EnemiesFall));
        Assert.Equal(4, Coins().Count);

        DropLoot bomb = Enemy(new Vector3(0, 50, 0));
        // Squishing a bomb adds no points, and two more coins make six.
        bomb.Goblin = false;
        bomb.Bomb = true;
        bomb.DropSquish();
        Host.Run(0.2f);
        Assert.Equal(30, score.pointScore);
        Assert.Equal(6, Coins().Count);
        NoErrors();
    }

    [Theory]
    [InlineData(4, "PreviousDistance", 300, 450)]
    [InlineData(9, "PreviousCoins", 5, 8)]
    [InlineData(13, "PreviousBombs", 2, 3)]
    [InlineData(11, "PreviousEnemies", 2, 2)]
    public void FloorEndCarriesTheEarlierFloorsOnce(int quest, string pref, int before, int after)
    {
        // Each case names a quest index, the preference it carries across floors, and the stored
        // value before and after. Distance goes 300 + 150 = 450, coins 5 + 3 = 8 and bombs 2 + 1 =
        // 3. Enemies stay at 2 because this floor has no kills.
        Dungeon();
        Started();
        PlayerPrefs.SetInt(pref, before);
        data.QuestSelected = quest;
        player.transform.position = new Vector3(0, 15, 0);
        Host.Step();
        // Set after the step so these become this floor's counts when the floor ends.
        score.CoinsCollected = 3;
        score.BombBroken = 1;

        over.levelCompleted = true; // as EndLevel ends the floor
        over.enabled = true;
        // Waits up to 5 seconds for the completed banner, which marks the end of the floor.
        Assert.True(Host.RunUntil(() => over.completedBanner.activeSelf, 5));
        // The extra 0.1 seconds shows the value is carried once and is not added again while the
        // banner is up.
        Host.Run(0.1f);
        Assert.Equal(after, PlayerPrefs.GetInt(pref));
        Assert.Equal(after, score.QuestScore);
        Assert.Equal(150, data.metersTraveled);
        Assert.Equal((3, 0), (data.coinsCollected, data.killTotal)); // this floor's counts only
        NoErrors();
    }

    // ---- J15 ----

    BreakRibbon Ribbon(float y, int medal, bool mini = false, bool best = false)
    {
        BreakRibbon ribbon = null;
        Host.Build(() =>
        {
            ribbon = Add<BreakRibbon>("Ribbon");
            ribbon.transform.position = new Vector3(0, y, 0);
            ribbon.medalNumb = medal;
            ribbon.Mini = mini;
            ribbon.PlayerScore = best;
            ribbon.distance = Add<Text>("Distance", null, ribbon.transform);
            Add<Text>("Shadow", null, ribbon.distance.transform);
            ribbon.MaxDistance = Add<TextMeshProUGUI>("Max", null, ribbon.transform);
            Add<TextMeshProUGUI>("Shadow", null, ribbon.MaxDistance.transform);
            ribbon.medal = Make("Medal", null, ribbon.transform);
            ribbon.ribbon = Make("Band", null, ribbon.transform);
            ribbon.ribbonBroken = Make("Broken", null, ribbon.transform);
            ribbon.ribbonBroken.SetActive(false);
            ribbon.audioClips = Blanks<AudioClip>(2);
            ribbon.gameObject.AddComponent<AudioSource>();
            ribbon.gameObject.AddComponent<BoxCollider2D>();
            DropLoot loot = ribbon.gameObject.AddComponent<DropLoot>();
            loot.PointDrop = popup;
        });
        Host.Step();
        return ribbon;
    }

    /// <summary>
    /// The dungeon plus a MedalTracker with three medals, three mini medals and a best marker.
    /// </summary>
    void Tracker() => Dungeon(() =>
    {
        tracker = Add<MedalTracker>("MedalTracker", "MedalTracker");
        for (int i = 0; i < 3; i++) tracker.Medals.Add(Make("Medal", null, tracker.transform));
        for (int i = 0; i < 3; i++) tracker.MiniMedals.Add(Make("Mini", null, tracker.transform));
        tracker.best = Make("BestMarker", null, tracker.transform);
    });

    /// <summary>
    /// Reads the achievements file from the persistent data path, or returns "" when the file is
    /// absent.
    /// </summary>
    string Achievements() => File.Exists(Application.persistentDataPath + "/social_achievements.txt")
        ? File.ReadAllText(Application.persistentDataPath + "/social_achievements.txt") : "";

    [Fact]
    public void GoldRibbonStopsTimeScoresRaisesTheMedalAndUnlocksWeapon38()
    {
        Tracker();
        Started();
        // A ribbon at 21.5 with medal number 2 labels itself "200m".
        BreakRibbon ribbon = Ribbon(21.5f, 2);
        Assert.Equal("200m", ribbon.distance.text);
        // Medal starts at 1. Afterwards it is 3, and no tracker medal is lit yet.
        data.Medal = 1;
        Assert.False(tracker.Medals[0].activeSelf);

        Host.Trigger(ribbon.gameObject, player.gameObject);
        // Breaking the ribbon stops time at once. After 0.12 seconds time runs again and 1000
        // points are added.
        Assert.Equal(0, Time.timeScale);
        Host.Run(0.12f);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(1000, score.pointScore);
        // Medal number 2 raises the count to 3. All three medals light up, the gold-medal
        // achievement is written, and weapon 38 is unlocked and equipped with SwordCount 38 and
        // WeaponRandom 0.
        Assert.Equal(3, data.Medal);
        Assert.True(tracker.Medals.TrueForAll(m => m.activeSelf));
        Assert.Contains("YOUR_GOLD_MEDAL_ACHIEVEMENT_ID=100", Achievements());
        Assert.True(data.WeaponUnlocked[38]);
        Assert.Equal(38, PlayerPrefs.GetInt("SwordCount"));
        Assert.Equal(0, PlayerPrefs.GetInt("WeaponRandom"));
        Assert.True(ribbon.ribbonBroken.activeSelf && !ribbon.ribbon.activeSelf);
        // After 1.5 seconds the medal is reparented to the main camera at a local height of about
        // 4.
        Host.Run(1.5f);
        Assert.Same(GameObject.FindGameObjectWithTag("MainCamera").transform, ribbon.medal.transform.parent);
        Assert.InRange(ribbon.medal.transform.localPosition.y, 3.9f, 4.1f);

        // A second touch pays nothing more. After 2.7 seconds the ribbon and its medal are
        // inactive.
        Host.Trigger(ribbon.gameObject, player.gameObject);
        Host.Run(2.7f);
        Assert.Equal(1000, score.pointScore);
        Assert.False(ribbon.gameObject.activeSelf || ribbon.medal.activeSelf);
        NoErrors();
    }

    [Fact]
    public void MiniRibbonRaisesOnlyTheMiniMedalAndABestRibbonOnlyDropsTheMarker()
    {
        Tracker();
        Started();
        // MiniMedal starts at 2, so the medal-0 mini ribbon below leaves it at 2. The count is
        // only raised, never lowered.
        data.MiniMedal = 2;
        Host.Trigger(Ribbon(11.5f, 0, mini: true).gameObject, player.gameObject);
        Host.Run(0.2f);
        // A mini ribbon pays 500 points.
        Assert.Equal(500, score.pointScore);
        Assert.Equal((2, 0), (data.MiniMedal, data.Medal));

        // A mini ribbon with medal number 2 raises MiniMedal to 3 and lights all mini medals. It
        // leaves the big medals, weapon 38 and the achievements untouched.
        Host.Trigger(Ribbon(31.5f, 2, mini: true).gameObject, player.gameObject);
        Host.Run(0.2f);
        Assert.Equal(3, data.MiniMedal);
        Assert.True(tracker.MiniMedals.TrueForAll(m => m.activeSelf));
        Assert.False(tracker.Medals[0].activeSelf);
        Assert.False(data.WeaponUnlocked[38]);
        Assert.DoesNotContain("MEDAL", Achievements());

        // A best ribbon hides the tracker's best marker and adds no points, so the score stays at
        // 500 + 500 = 1000. It is gone after 2 seconds.
        BreakRibbon best = Ribbon(41.5f, 0, best: true);
        Host.Trigger(best.gameObject, player.gameObject);
        Host.Run(0.2f);
        Assert.False(tracker.best.activeSelf);
        Assert.Equal(1000, score.pointScore);
        Host.Run(2);
        Assert.False(best.gameObject.activeSelf);
        NoErrors();
    }

    [Theory]
    [InlineData(1, 1, null)]
    [InlineData(6, 3, "4")]
    public void ActivateMedalShowsTheMedalReached(int medal, int shown, string counter)
    {
        // This test uses the SettingsMenu scene and its own DataScript, so none of the dungeon
        // fields are set here.
        Host.LoadScene("SettingsMenu");
        DataScript d = GameData();
        d.Medal = medal;
        ActivateMedal show = null;
        Host.Build(() =>
        {
            show = Add<ActivateMedal>("Medals");
            for (int i = 0; i < 4; i++) show.Medals.Add(Make("Medal", null, show.transform));
            // The badge text sits two levels under the fourth medal, which is why the counter is
            // read through GetChild(0).GetChild(0).
            Add<Text>("Count", null, Make("Badge", null, show.Medals[3].transform).transform);
            show.Medals.ForEach(m => m.SetActive(false));
        });
        Host.Run(0.2f);
        Assert.Equal(shown, show.Medals.FindIndex(m => m.activeSelf));
        Assert.Single(show.Medals.FindAll(m => m.activeSelf));
        if (counter != null) Assert.Equal(counter, show.Medals[3].transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
        NoErrors();
    }

    // ---- J16 ----

    static readonly Vector2 Centre = new Vector2(540, 960);

    [Fact]
    public void TutorialFloorShowsTheHintsStopsThePitAndStartsTheMusicHigher()
    {
        TutorialScript tutorial = null;
        Animator hint = null;
        Dungeon(() =>
        {
            tutorial = Add<TutorialScript>("Tutorial");
            tutorial.menuButtons = Make("MenuButtons");
            tutorial.bannerStart = Make("TapToStart");
            tutorial.settings = Make("Settings");
            hint = Add<Animator>("Hint", null, Make("Hints", "Tutorial").transform);
            hint.gameObject.SetActive(false);
            tutorial.tutoBlocks = Host.Asset(() => { GameObject b = Make("TutoBlocks"); Make("Arrow", null, b.transform); return b; });
            tutorial.bigArrow = Make("BigArrow");
            Add<Animator>("ArrowAnim", null, tutorial.bigArrow.transform);
            tutorial.bigArrow.SetActive(false);
            // Set to 1 before the load, so the later 0 shows that the tutorial stopped the pit.
            clock.pitSpeed = 1;
        });
        // After one step: music plays, the menu, start banner and settings are hidden, the pit is
        // off, GameOver is in tutorial mode, and the hint and big arrow are shown.
        Host.Step();
        Assert.True(music.isPlaying);
        Assert.False(tutorial.menuButtons.activeSelf || tutorial.bannerStart.activeSelf || tutorial.settings.activeSelf);
        Assert.Equal(0, clock.pitSpeed);
        Assert.False(pit.enabled);
        Assert.True(over.tuto);
        Assert.True(hint.gameObject.activeSelf && tutorial.bigArrow.activeSelf);
        // GameOver takes the Arrow child of the TutoBlocks asset as its tutorial arrow.
        Assert.Equal("Arrow", over.tutoArrowObj.name);
        Started();

        // Pressing hides the hint. After release and 1.1 seconds it returns without the "Side"
        // flag.
        Host.Press(Centre);
        Host.Step();
        Assert.False(hint.gameObject.activeSelf);
        Host.Release(Centre);
        Host.Run(1.1f);
        Assert.True(hint.gameObject.activeSelf);
        Assert.False(hint.GetBool("Side"));

        // At height 3 a tap brings the hint back with "Side" set.
        player.transform.position = new Vector3(0, 3, 0);
        Host.Tap(Centre);
        Host.Run(1.1f);
        Assert.True(hint.gameObject.activeSelf && hint.GetBool("Side"));

        // At height 26 the big arrow's animator gets "Stop", and the first dungeon clip plays with
        // a volume above 0.
        player.transform.position = new Vector3(0, 26, 0);
        Host.Run(0.5f);
        Assert.True(tutorial.bigArrow.transform.GetChild(0).GetComponent<Animator>().GetBool("Stop"));
        Assert.Same(ambiance.dungeonMusic[0], music.clip);
        Assert.True(music.volume > 0);
        NoErrors();
    }

    /// <summary>
    /// Builds the tap-to-start banner at local x -300, moving 50 on x. Its UI mask is layer 5 only,
    /// and its gradient, chest and hand start hidden.
    /// </summary>
    MoveText TapToStart()
    {
        MoveText banner = null;
        Dungeon(() =>
        {
            banner = Add<MoveText>("TapToStart");
            banner.transform.localPosition = new Vector3(-300, 0, 0);
            banner.banner = true;
            banner.minDist = 1;
            banner.moveSpeed = new Vector3(50, 0, 0);
            banner.uiMask = 1 << 5;
            banner.grad = Make("Gradient");
            banner.chest = Make("Chest");
            banner.grad.SetActive(false);
            banner.chest.SetActive(false);
            banner.tutoHand = Make("Hand");
            banner.tutoHand.SetActive(false);
        });
        return banner;
    }

    [Fact]
    public void FirstTapAfterTheHopSendsTheBannerAwayAndStartsTheMusic()
    {
        MoveText banner = TapToStart();
        // A tap before the opening hop finishes does not send the banner away.
        Host.Tap(Centre);
        Assert.False(banner.moveAway);
        Started();
        Host.Run(0.5f);
        // Once started, 0.5 seconds brings the banner to between -1 and 0 on x.
        Assert.InRange(banner.transform.localPosition.x, -1, 0);

        // The first tap after start sends the banner away and starts the first dungeon clip.
        Host.Tap(Centre);
        Assert.True(banner.moveAway);
        Assert.True(music.isPlaying);
        Assert.Same(ambiance.dungeonMusic[0], music.clip);
        Host.Run(1.1f);
        // After 1.1 seconds the banner is inactive and back at -300. After 8 more seconds the hand
        // is hidden.
        Assert.False(banner.gameObject.activeSelf);
        Assert.Equal(-300, banner.transform.localPosition.x);
        Host.Run(8);
        Assert.False(banner.tutoHand.activeSelf);
        NoErrors();
    }

    [Theory]
    [InlineData("ui")]
    [InlineData("chest")]
    [InlineData("input")]
    public void BannerIgnoresTapsOnTheUiUnderTheChestOrWithInputOff(string block)
    {
        MoveText banner = TapToStart();
        Started();
        if (block == "ui")
        {
            BoxCollider2D button = Add<BoxCollider2D>("Button");
            button.gameObject.layer = 5;
            button.size = new Vector2(100, 100);
        }
        if (block == "chest") { banner.grad.SetActive(true); banner.chest.SetActive(true); }
        if (block == "input") eventSystem.SetActive(false);
        Host.Tap(Centre);
        Host.Run(1.1f);
        // Either way the banner stays up in banner mode and no music starts.
        Assert.True(banner.gameObject.activeSelf && banner.banner);
        Assert.False(music.isPlaying);
    }

    // ---- J17 ----

    [Fact]
    public void TouchingTheGhostUnlocksAndEquipsCharacter36()
    {
        Dungeon();
        Started();
        GhostScript ghost = Add<GhostScript>("Ghost");
        ghost.anim = ghost.gameObject.AddComponent<Animator>();
        ghost.gameObject.AddComponent<CircleCollider2D>();
        Host.Step();
        // Touching the ghost sets its "Dead" bool, then unlocks character 36 and equips it with
        // CharaCount 36 and CharaRandom 0.
        Host.Trigger(ghost.gameObject, player.gameObject);
        Assert.True(ghost.anim.GetBool("Dead"));
        Assert.True(data.CharactersUnlocked[36]);
        Assert.Equal((36, 0), (PlayerPrefs.GetInt("CharaCount"), PlayerPrefs.GetInt("CharaRandom")));
        // The saved data holds the unlock array as JSON booleans. Joining the bools gives
        // "True,False", which becomes "true,false" once lowercased.
        Assert.Contains("\"CharactersUnlocked\":[" + string.Join(",", data.CharactersUnlocked).ToLower() + "]",
            File.ReadAllText(Application.persistentDataPath + "/gameData.dat"));
        NoErrors();
    }

    [Fact]
    public void GoldenCactusUnlocksWeapon36OnceAndStillDropsItsCoins()
    {
        Dungeon();
        Started();
        DropLoot cactus = Enemy(new Vector3(0, 30, 0));
        cactus.Goblin = false;
        // A golden cactus unlocks and equips weapon 36, counts one cactus defeated, and still
        // drops its one coin.
        cactus.Kaktus = cactus.GoldenKaktus = true;
        cactus.DropDeath();
        Host.Run(0.1f);
        Assert.True(data.WeaponUnlocked[36]);
        Assert.Equal((36, 0), (PlayerPrefs.GetInt("SwordCount"), PlayerPrefs.GetInt("WeaponRandom")));
        Assert.Equal(1, score.KaktusDefeated);
        Assert.Single(Coins());

        // SwordCount is changed to 4 before a second golden kill. It stays 4, which shows the
        // unlock equips only the first time.
        PlayerPrefs.SetInt("SwordCount", 4);
        DropLoot second = Enemy(new Vector3(0, 40, 0));
        second.GoldenKaktus = true;
        second.DropDeath();
        Assert.Equal(4, PlayerPrefs.GetInt("SwordCount"));
        NoErrors();
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void EightBallInAHoleUnlocksWeapon37AndComesBack(bool pitFall, bool unlocked)
    {
        Dungeon();
        Started();
        DropLoot ball = Enemy(new Vector3(0, 30, 0));
        ball.Goblin = false;
        ball.EightBall = true;
        // A fall into a hole unlocks and equips weapon 37 and drops one coin. A pit fall does
        // neither.
        ball.Pit = pitFall;
        ball.DropFall();
        Host.Run(0.1f);
        Assert.Equal(unlocked, data.WeaponUnlocked[37]);
        Assert.Equal(unlocked ? 37 : 0, PlayerPrefs.GetInt("SwordCount"));
        Assert.Equal(unlocked ? 1 : 0, Coins().Count);
        NoErrors();
    }

    [Theory]
    [InlineData(21, true)]
    [InlineData(20, false)]
    public void SquishedAsCharacter21UnlocksCharacter38AndEndsTheRun(int chara, bool unlocked)
    {
        // Set before the scene loads, so the player is built as this character.
        PlayerPrefs.SetInt("CharaCount", chara);
        Dungeon();
        Started();
        // Squished as character 21, the player unlocks and equips 38. Character 20 changes
        // nothing. In both cases GameOver is enabled and the score panel appears within 5 seconds.
        player.Squish();
        Assert.Equal(unlocked, data.CharactersUnlocked[38]);
        Assert.Equal(unlocked ? 38 : chara, PlayerPrefs.GetInt("CharaCount"));
        Assert.True(over.enabled);
        Assert.True(Host.RunUntil(() => over.transform.GetChild(1).gameObject.activeSelf, 5));
        NoErrors();
    }

    [Theory]
    [InlineData(101, 0, true)]
    [InlineData(101, 1, false)]
    [InlineData(99, 0, false)]
    public void NoKillRunPast1000UnlocksCharacter37(float height, int kills, bool unlocked)
    {
        Dungeon();
        Started();
        data.FirstDailyChest = data.FirstContinueUsed = true;
        // Height 101 gives distance 1010, past 1000. Height 99 gives 990 and does not qualify.
        player.transform.position = new Vector3(0, height, 0);
        Host.Step();
        // Set after the step. One wizard kill is enough to block the unlock.
        score.WizardDefeated = kills;
        over.enabled = true; // as PlayerScript ends the run
        Assert.True(Host.RunUntil(() => over.transform.GetChild(1).gameObject.activeSelf, 5));
        Assert.Equal(unlocked, data.CharactersUnlocked[37]);
        Assert.Equal(unlocked ? 37 : 0, PlayerPrefs.GetInt("CharaCount"));
        NoErrors();
    }
}
