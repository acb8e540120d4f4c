/*
 * Runs three reward flows in a scripted host: the game-over quest chest, the shop's daily reward
 * and the level gold chest. Each scene helper first calls Boot to pass through the splash scene
 * and get the shared save object. It then registers or runs a builder that creates and wires the
 * scene's objects, and returns a small holder of what the tests check. Tests drive frames with
 * Host.Step, Host.Run and Host.RunUntil, and tap screen points computed from the camera. They
 * toggle IronSource.Agent.RewardedVideoReady to decide whether a rewarded ad completes, and every
 * test ends by asserting that Host.Errors is empty.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J23 daily quest chest, J26 shop daily reward, J27 gold chest reveal, joined as the scenes join them.</summary>
public class RewardTests : GameTest
{
    // ---- shared scene parts ----

    /// <summary>Boots through the splash scene into the menu, then into scene when given; the save object stays.</summary>
    static DataScript Boot(string scene = null)
    {
        // Set by the splash builder when that scene loads, so it stays null until LoadScene runs
        // the builder; the caller gets this save object and keeps using it in later scenes.
        DataScript data = null;
        // Builders are stored by scene name, so registering one replaces any builder a previous
        // helper left under the same name.
        Host.SceneBuilders["SplashScene"] = () =>
        {
            // The progress bar image and text are handed to the save object inside the splash
            // builder, so they belong to the splash scene.
            data = GameData();
            data.progressBarImg = Add<Image>("ProgressBar");
            data.progresstxt = Add<Text>("ProgressText");
        };
        // An empty menu builder: Boot only waits for the menu scene to become active, and
        // ShopScene later registers its own builder under this name.
        Host.SceneBuilders["SettingsMenu"] = () => { };
        Host.LoadScene("SplashScene");
        // The assertion fails the test if the menu scene never becomes active within the limit
        // passed to RunUntil.
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "SettingsMenu", 10));
        // With no scene name the caller stays in the menu, which ShopScene relies on before it
        // reloads the menu with its own builder.
        if (scene != null)
        {
            // The target scene gets an empty builder so that it can load; QuestBanner and
            // ChestScene add their objects afterwards through Host.Build.
            Host.SceneBuilders[scene] = () => { };
            Host.LoadScene(scene);
        }
        return data;
    }

    static void Sounds()
    {
        // One audio source sits on the object itself and two on child objects, and the script gets
        // three reward clips from Blanks.
        MenuSounds s = Add<MenuSounds>("MenuSounds", "MenuSounds");
        s.gameObject.AddComponent<AudioSource>();
        Make("Src1", null, s.transform).AddComponent<AudioSource>();
        Make("Src2", null, s.transform).AddComponent<AudioSource>();
        s.reward = Blanks<AudioClip>(3);
    }

    static Text GoldText()
    {
        // The gold text sits under a panel with an Animator; tests read it to see the shown gold
        // after a payout, for example "300" once the quest chest pays.
        GameObject panel = Make("GoldPanel");
        panel.AddComponent<Animator>();
        return Add<Text>("Gold", "Gold", panel.transform);
    }

    static GameObject Inactive(string name, Transform parent = null)
    {
        // Creates the object and switches it off at once, for parts the tests later expect to
        // appear, such as rewards, timers and boards.
        GameObject go = Make(name, null, parent);
        go.SetActive(false);
        return go;
    }

    /// <summary>Chest layout: child 0 sprite (its child 1 the shop reward), child 1 and 2 effects.</summary>
    static GameObject Chest(string name)
    {
        // The body sprite is child 0 and has the Animator whose Open flag the quest test reads;
        // Glow is its child 0 and the inactive Reward its child 1.
        GameObject chest = Make(name);
        GameObject sprite = Make("Sprite", null, chest.transform);
        sprite.AddComponent<SpriteRenderer>();
        sprite.AddComponent<Animator>();
        Make("Glow", null, sprite.transform);
        Inactive("Reward", sprite.transform);
        // Open and Idle become the chest's children 1 and 2; creation order fixes these indexes,
        // so reordering these lines changes the layout.
        Inactive("Open", chest.transform);
        Inactive("Idle", chest.transform);
        return chest;
    }

    static GameObject Grad()
    {
        // The gradient starts inactive, with an OpacityUp set to black.
        GameObject grad = Inactive("Gradient");
        grad.AddComponent<SpriteRenderer>();
        grad.AddComponent<OpacityUp>().col = Color.black;
        return grad;
    }

    static Camera RunCamera()
    {
        // The MainCamera tag makes Unity's Camera.main report this camera, and z = -10 keeps it in
        // front of the boxes at z = 0 for the world-to-screen conversions used by the taps.
        Camera cam = Add<Camera>("Camera", "MainCamera");
        cam.transform.position = new Vector3(0, 0, -10);
        // CamFollow gets the camera as its shake target but stays disabled, so the camera holds
        // still and screen points computed from it stay valid between taps.
        CamFollow follow = cam.gameObject.AddComponent<CamFollow>();
        follow.camShake = cam;
        follow.enabled = false;
        return cam;
    }

    static GameObject UiBox(string name, string tag, Vector3 at)
    {
        // Layer 5 is Unity's built-in UI layer; the helpers set uiMask to 1 << 5, which is 32, the
        // bit for that layer, so these boxes fall inside the mask.
        GameObject go = Make(name, tag);
        go.layer = 5;
        go.transform.position = at;
        go.AddComponent<SpriteRenderer>();
        // The 2 by 1 collider is what a tap hits; On aims the tap at the box's centre.
        go.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
        return go;
    }

    /// <summary>
    /// Converts the object's world position to a screen point through the given camera; Tap and
    /// Daily call it on every read, so the point matches the camera as it is at tap time.
    /// </summary>
    static Vector2 On(Camera cam, GameObject go) => cam.WorldToScreenPoint(go.transform.position);
    /// <summary>
    /// The screen point tapped when a tap should hit no box, used to close boards and to step
    /// through a chest reveal.
    /// </summary>
    static readonly Vector2 Empty = new Vector2(100, 1800);

    /// <summary>
    /// Packs local time as the digits yyyyMMddHHmmss, so the time of day fills the last six digits:
    /// 13:05:09 ends in 130509. Adding 1000000 raises the day digits by one.
    /// </summary>
    static long Pack(DateTime t) => long.Parse(t.ToString("yyyyMMddHHmmss"));

    // ---- J23 daily quest chest ----

    sealed class Quest
    {
        /// <summary>
        /// Holder for what QuestBanner builds; tests use it to reach the save object, the banner,
        /// the game-over parts and the gold text.
        /// </summary>
        public DataScript data;
        public DailyChest banner;
        public HighScore score;
        public OverGame over;
        public Camera cam;
        public Text gold;
        public GameObject events;
        /// <summary>
        /// Recomputed on every read from the camera and the banner's current position.
        /// </summary>
        public Vector2 Tap => On(cam, banner.gameObject);
    }

    /// <summary>The quest banner of the game-over screen; every quest list has the goals 20, 30, 40, 50.</summary>
    static Quest QuestBanner(Action<DataScript> save, Action<DailyChest> setup = null)
    {
        var s = new Quest();
        // Boots into the Dungeon scene, then builds the game-over screen there.
        s.data = Boot("Dungeon");
        Host.Build(() =>
        {
            // Defaults every quest test starts from; the save hook runs right after them, so a
            // test's values take precedence.
            s.data.numberOfQuest = 10;
            s.data.completedOneQuest = true;
            s.data.QuestRemaining = new List<int> { 1, 2 };
            save(s.data);
            Sounds();
            s.gold = GoldText();
            s.events = Make("EventSystem", "EventSystem");
            Add<AdvertScript>("Advert", "AdvertScript");
            s.cam = RunCamera();
            // HighScore and OverGame are added disabled; tests only set QuestScore on one and read
            // watchedAd from the other.
            s.score = Add<HighScore>("Generation", "Generation");
            s.score.enabled = false;
            s.over = Add<OverGame>("GameOver", "GameOver");
            s.over.enabled = false;
            Inactive("Panel", s.over.transform);

            DailyChest d = s.banner = UiBox("Banner", "Banner", Vector3.zero).AddComponent<DailyChest>();
            // Matches layer 5, which UiBox gives the banner.
            d.uiMask = 1 << 5;
            d.gamerOverScript = s.over;
            d.skipTag = Make("SkipTag", null, d.transform);
            d.skipButton = Inactive("SkipButton", d.transform);
            d.QuestText = Add<TextMeshProUGUI>("Quest", null, d.transform);
            d.tillChest = Add<TextMeshProUGUI>("Till", null, d.transform);
            d.slider = Add<Image>("Slider", null, d.transform);
            d.timer = Add<Text>("TimerText", null, d.transform);
            d.Timer = Inactive("Timer", d.transform);
            d.Filler = Make("Filler", null, d.transform);
            d.chest = Chest("Chest");
            d.backupChest = Make("Backup", null, d.transform);
            d.backupChest.AddComponent<SpriteRenderer>();
            d.boardChest = Make("BoardChest");
            d.boardChest.AddComponent<SpriteRenderer>();
            d.grad = Grad();
            d.reward = Inactive("Reward");
            d.MoneyPrice = Add<Text>("Money");
            d.chestSprite = Blanks<Sprite>(2);
            d.Chestscale = Vector3.one;
            // A chained assignment, so every quest field refers to the same list object. Whichever
            // field the banner reads, the goals are 20, 30, 40 and 50, and a change made through
            // one field shows in all of them.
            d.QuestMeters = d.QuestEnemy = d.QuestPots = d.QuestCoins = d.QuestReach = d.QuestGoblin = d.QuestBlob = d.QuestWizard =
                d.QuestBombs = d.QuestCoinsSingle = d.QuestKaktus = d.QuestEnemiesSingle = d.QuestPotsSingle = d.QuestBombsSingle =
                d.QuestEnemiesHole = new List<int> { 20, 30, 40, 50 };
            // The normal chest in these tests pays 300 from prices; the hard-quest test expects
            // 900 from prices02 on top of its own 100.
            d.prices = new List<int> { 300 };
            d.prices02 = new List<int> { 900 };
            // Runs after every banner field is wired, so a test can set flags such as dungeon,
            // dead or bannerStart, or replace prices.
            setup?.Invoke(d);
        });
        return s;
    }

    [Fact]
    public void RunProgressMeetingTheGoalOpensTheChestPaysGoldAndStartsTheCooldown()
    {
        // Fillup 5 against a QuestScore of 8 meets the goal, so this run should open the chest.
        Quest s = QuestBanner(d => { d.QuestSelected = 1; d.numberOfQuestCompleted = 2; d.dailyChestFillup = 5; },
            b => { b.dungeon = true; b.dead = true; });
        // QuestScore is set after the build and before the first frame.
        s.score.QuestScore = 8;
        Host.Step();
        // With no ad offered, the skip tag stays hidden.
        Assert.False(s.banner.skipTag.activeSelf);

        // The cooldown Timer appearing marks the chest as handled: the gold is paid (300, the only
        // entry of prices) and the completed count goes from 2 to 3.
        Assert.True(Host.RunUntil(() => s.banner.Timer.activeSelf, 5));
        Assert.Equal(300, s.data.Gold);
        Assert.Equal("x300", s.banner.MoneyPrice.text);
        Assert.Equal(3, s.data.numberOfQuestCompleted);
        // OpenChest in PlayerPrefs is back at 0 once the chest has paid.
        Assert.Equal(0, PlayerPrefs.GetInt("OpenChest"));
        Assert.True(s.data.ResetDailyChestDate > s.data.LastLogin);
        // The reset hour is two hours ahead, wrapped past midnight: with the clock at 23 and a
        // reset hour of 1, (1 - 23 + 24) % 24 is 2.
        Assert.Equal(2, (s.data.HourOfReset - DateTime.Now.Hour + 24) % 24);
        Assert.False(s.banner.Filler.activeSelf);
        // The event system is off while the chest is on screen, so Unity UI input is blocked until
        // the reveal ends.
        Assert.False(s.events.activeSelf);

        // The first tap opens the chest: the reward shows and the sprite's Animator gets Open. The
        // second tap hands input back to the UI, and the gold label shows 300.
        Host.Tap(s.Tap);
        Host.Run(1);
        Assert.True(s.banner.reward.activeSelf);
        Assert.True(s.banner.chest.transform.GetChild(0).GetComponent<Animator>().GetBool("Open"));
        Host.Tap(s.Tap);
        Host.Run(0.5f);
        Assert.True(s.events.activeSelf);
        Assert.Equal("300", s.gold.text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AContinuedRunTakesOffOnlyTheProgressMadeSinceTheContinue()
    {
        // Fillup 15 against a goal of 20 means 5 points are already done.
        Quest s = QuestBanner(d => { d.QuestSelected = 1; d.numberOfQuestCompleted = 2; d.dailyChestFillup = 15; }, b => b.dungeon = true);
        s.score.QuestScore = 4;
        Host.Run(1.5f);
        // After the first run 15 - 4 = 11 points remain, shown as 20 - 11 = 9 done of 20.
        Assert.Equal(11, s.data.dailyChestFillup);
        Assert.Equal("9/20", s.banner.tillChest.text);

        // Turning the banner off and on replays it as a fresh game-over; ContinueUsed is set while
        // it is off.
        s.banner.gameObject.SetActive(false);
        s.banner.ContinueUsed = true;
        s.score.QuestScore = 10;
        s.banner.gameObject.SetActive(true);
        Host.Run(1.5f);
        // Only the 6 points scored since the continue (10 - 4) come off: 11 - 6 = 5, shown as
        // 15/20. Taking off the full 10 again would have left 1.
        Assert.Equal(5, s.data.dailyChestFillup);
        Assert.Equal("15/20", s.banner.tillChest.text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SingleRunQuestKeepsTheBestRunOnly()
    {
        // QuestSelected 4 is treated as a single-run quest: fillup 8 means the best run so far is
        // 20 - 8 = 12.
        Quest s = QuestBanner(d => { d.QuestSelected = 4; d.numberOfQuestCompleted = 2; d.dailyChestFillup = 8; }, b => b.dungeon = true);
        s.score.QuestScore = 10;
        Host.Run(1.5f);
        // A run of 10 is below the best of 12, so fillup stays at 8 and the text still names 12.
        Assert.Equal(8, s.data.dailyChestFillup);
        Assert.Equal(Language.Get("BEST").Replace("{0}", "12"), s.banner.tillChest.text);

        s.banner.gameObject.SetActive(false);
        s.banner.ContinueUsed = true;
        s.score.QuestScore = 15;
        s.banner.gameObject.SetActive(true);
        Host.Run(1.5f);
        // A run of 15 beats 12, so fillup becomes 20 - 15 = 5 and the text names 15; unlike the
        // previous test, the continue does not reduce this score.
        Assert.Equal(5, s.data.dailyChestFillup);
        Assert.Equal(Language.Get("BEST").Replace("{0}", "15"), s.banner.tillChest.text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BannerTapSkipsTheQuestOnlyAfterACompletedAd()
    {
        // With bannerStart set and an ad ready, the skip tag offers to finish the quest for an ad.
        IronSource.Agent.RewardedVideoReady = true;
        Quest s = QuestBanner(d => { d.QuestSelected = 1; d.numberOfQuestCompleted = 2; d.dailyChestFillup = 10; }, b => b.bannerStart = true);
        Host.Run(0.5f);
        Assert.True(s.banner.skipTag.activeSelf);

        // With no ad ready the tap changes nothing: fillup, gold and watchedAd stay as they were.
        IronSource.Agent.RewardedVideoReady = false;
        Host.Tap(s.Tap);
        Assert.Equal(10, s.data.dailyChestFillup);
        Assert.Equal(0, s.data.Gold);
        Assert.False(s.over.watchedAd);

        // With the ad ready the tap completes the quest at once: 300 gold, completed count 3 and
        // watchedAd set.
        IronSource.Agent.RewardedVideoReady = true;
        Host.Tap(s.Tap);
        Assert.Equal(300, s.data.Gold);
        Assert.Equal(3, s.data.numberOfQuestCompleted);
        Assert.True(s.over.watchedAd);
        // Half a second later no cooldown is running, and the next quest starts from its full goal
        // of 20, shown as 0/20.
        Host.Run(0.5f);
        Assert.False(s.banner.Timer.activeSelf);
        Assert.Equal(20, s.data.dailyChestFillup);
        Assert.Equal("0/20", s.banner.tillChest.text);
        Assert.Empty(Host.Errors);
    }

    /// <summary>The banner after the third quest's chest, its cooldown ending at end; the next goal is 20.</summary>
    static Quest Cooldown(DateTime end) => QuestBanner(d =>
    {
        // Completed count 3 with an empty fillup is the state right after the third chest; the
        // reset time is stored packed and also as day name, hour, minute and second.
        d.QuestSelected = 1; d.numberOfQuestCompleted = 3; d.dailyChestFillup = 0; d.ResetDailyChestDate = Pack(end);
        d.DayOfReset = end.DayOfWeek.ToString(); d.HourOfReset = end.Hour; d.MinuteOfReset = end.Minute; d.SecondsOfReset = end.Second;
    });

    [Fact]
    public void BannerTapEndsTheCooldownOnlyAfterACompletedAd()
    {
        IronSource.Agent.RewardedVideoReady = true;
        // Ninety minutes ahead, so the timer text starts with "01:".
        DateTime end = DateTime.Now.AddMinutes(90);
        Quest s = Cooldown(end);
        Host.Run(0.5f);
        Assert.True(s.banner.Timer.activeSelf);
        // The skip button shows while the cooldown runs.
        Assert.True(s.banner.skipButton.activeSelf);
        Assert.StartsWith("01:", s.banner.timer.text);

        // A tap with no ad leaves the timer running and the stored reset time unchanged.
        IronSource.Agent.RewardedVideoReady = false;
        Host.Tap(s.Tap);
        Assert.True(s.banner.Timer.activeSelf);
        Assert.Equal(Pack(end), s.data.ResetDailyChestDate);

        // A tap after a completed ad ends the cooldown: Filler shows, the next goal of 20 is
        // loaded and the reset time moves to now or earlier.
        IronSource.Agent.RewardedVideoReady = true;
        Host.Tap(s.Tap);
        Assert.False(s.banner.Timer.activeSelf);
        Assert.True(s.banner.Filler.activeSelf);
        Assert.Equal(20, s.data.dailyChestFillup);
        Assert.True(s.data.ResetDailyChestDate <= Pack(DateTime.Now));
        Assert.True(s.over.watchedAd);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CooldownEndsOnTheFirstCheckAfterItsSecondEvenWhenThatSecondWasSkipped()
    {
        // A cooldown that ends two seconds from now.
        DateTime end = DateTime.Now.AddSeconds(2);
        Quest s = Cooldown(end);
        Host.Run(0.5f);
        Assert.True(s.banner.Timer.activeSelf);
        while (DateTime.Now < end.AddSeconds(1.1)) System.Threading.Thread.Sleep(100);
        // One more second of frames ends the cooldown and loads the next goal of 20.
        Host.Run(1);
        Assert.False(s.banner.Timer.activeSelf);
        Assert.Equal(20, s.data.dailyChestFillup);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void QuestAfterTheFourthChestIsHardAndItsChestPaysTheHardPrize()
    {
        // IsQuestHard 3 and OpenChest 1 are set in PlayerPrefs, and five completed quests put the
        // banner past the fourth chest.
        PlayerPrefs.SetInt("IsQuestHard", 3);
        PlayerPrefs.SetInt("OpenChest", 1);
        // prices is set to 100 in setup so that the first payout of the hard chest can be told
        // apart from the usual 300.
        Quest s = QuestBanner(d => { d.QuestSelected = 1; d.numberOfQuestCompleted = 5; d.dailyChestFillup = 0; },
            b => { b.bannerStart = true; b.prices = new List<int> { 100 }; });
        Host.Run(0.5f);
        // A finished quest shows COMPLETED instead of a count.
        Assert.Equal(Language.Get("COMPLETED"), s.banner.tillChest.text);

        Host.Tap(s.Tap);
        Host.Run(1);
        // The first chest pays 100, IsQuestHard rises to 4 and the backup chest shows
        // chestSprite[1].
        Assert.Equal(100, s.data.Gold);
        Assert.Equal(4, PlayerPrefs.GetInt("IsQuestHard"));
        Assert.Same(s.banner.chestSprite[1], s.banner.backupChest.GetComponent<SpriteRenderer>().sprite);
        // The taps and waits step through this chest's opening and reward.
        Host.Tap(s.Tap);
        Host.Run(1);
        Host.Tap(s.Tap);
        Host.Run(0.5f);

        IronSource.Agent.RewardedVideoReady = true;
        AdvertScript ads = GameObject.FindGameObjectWithTag("AdvertScript").GetComponent<AdvertScript>();
        // Rewarded video 3 sets fillup to 40, the third goal.
        ads.PlayRewardedVideo(3);
        Assert.Equal(40, s.data.dailyChestFillup);
        // Rewarded video 4 pays 900 from prices02 on top of the earlier 100, puts IsQuestHard back
        // to 1 and returns the backup chest to chestSprite[0].
        ads.PlayRewardedVideo(4);
        Assert.Equal(1000, s.data.Gold);
        Assert.Equal(1, PlayerPrefs.GetInt("IsQuestHard"));
        Host.Run(0.5f);
        Assert.Same(s.banner.chestSprite[0], s.banner.backupChest.GetComponent<SpriteRenderer>().sprite);
        Host.Tap(s.Tap);   // this second chest opens and goes away on taps too
        Host.Run(1);
        Host.Tap(s.Tap);
        Host.Run(0.5f);
        Assert.True(s.events.activeSelf);
        Assert.Empty(Host.Errors);
    }

    // ---- J26 shop daily reward ----

    sealed class Shop
    {
        /// <summary>
        /// Holder for what ShopScene builds in the menu scene.
        /// </summary>
        public DataScript data;
        public ShopScript shop;
        public Camera cam;
        public Text gold;
        public GameObject events;
        /// <summary>
        /// Screen point of the daily button, recomputed on each read.
        /// </summary>
        public Vector2 Daily => On(cam, shop.dailyButton);
    }

    static Shop ShopScene(Action<DataScript> save)
    {
        var s = new Shop();
        // Boot with no scene stays in the menu; the 2000 gold is earned before the menu is
        // rebuilt, so the shop tests start from 2000.
        s.data = Boot();
        s.data.EarnGold(2000);
        // Replaces the empty menu builder left by Boot; the LoadScene call below reloads the menu
        // so that this builder runs.
        Host.SceneBuilders["SettingsMenu"] = () =>
        {
            // Six daily rewards; the tests expect numberOfDailyRewardGot to pick the entry
            // offered, and the last one, 300, to repeat past the sixth day.
            s.data.ListOfDailyRewards = new List<int> { 50, 100, 150, 200, 250, 300 };
            save(s.data);
            Sounds();
            s.gold = GoldText();
            s.events = Make("EventSystem", "EventSystem");
            Add<Purchaser>("Purchaser", "Purchaser");
            Inactive("Overlay", Make("Loading", "LoadingPurchase").transform);
            s.cam = Add<Camera>("Camera", "MainCamera");
            s.cam.transform.position = new Vector3(0, 0, -10);
            // ScreenPosList[0] is the start screen at the camera's position and [1] is the shop
            // screen 20 units to the right, which the score-screen test expects as the camera's
            // destination.
            MenuCamera menu = s.cam.gameObject.AddComponent<MenuCamera>();
            menu.ScreenLeftpos = Make("Left");
            menu.ScreenLeftpos.transform.position = s.cam.transform.position;
            menu.SelectChara = Make("SelectChara");
            menu.SelectShop = Make("SelectShop");
            menu.ScreenPosList = new List<GameObject> { menu.ScreenLeftpos, Make("ShopScreen") };
            menu.ScreenPosList[1].transform.position = new Vector3(20, 0, -10);
            menu.settingsScreen = Inactive("Settings");
            menu.tutoTriangle = Inactive("TutoTriangle");
            menu.tutoGradient = Inactive("TutoGradient");

            ShopScript shop = s.shop = menu.shopScript = Add<ShopScript>("Shop");
            shop.advertScript = Add<AdvertScript>("Advert", "AdvertScript");
            shop.uiMask = 1 << 5;
            shop.Chests = new List<GameObject>();
            shop.BoardInfo = new List<GameObject>();
            // Thirteen chests and info rows, each info object with a Row child that holds a Price
            // text; shop.chest points at the first chest.
            for (int i = 0; i < 13; i++)
            {
                shop.Chests.Add(Chest("Chest" + i));
                GameObject info = Make("Info" + i);
                Add<Text>("Price", null, Make("Row", null, info.transform).transform);
                shop.BoardInfo.Add(info);
            }
            shop.chest = shop.Chests[0];
            shop.board = Make("Board");
            Make("Front", null, shop.board.transform);
            shop.board.SetActive(false);
            shop.dailyBoard = Inactive("DailyBoard");
            shop.GradientChestOpening = Inactive("ChestGradient");
            shop.gradientAchievement = Inactive("AchievementGradient");
            shop.EquipButton = Inactive("Equip");
            shop.TriangleTuto = Inactive("Triangle");
            // Buy and Daily sit at y = -1 and y = -3, so their 1-high colliders span -1.5 to -0.5
            // and -3.5 to -2.5 and never overlap.
            shop.button = UiBox("Buy", "Button", new Vector3(0, -1, 0));
            shop.button.AddComponent<Pulsate>();
            shop.dailyButton = UiBox("Daily", "Button", new Vector3(0, -3, 0));
            // The daily button is entry 0 of GemChestButton; entry 3, Ready, is the marker the
            // sixth-day test checks.
            shop.GemChestButton = new List<GameObject> { shop.dailyButton, Make("Gem1"), Make("Gem2"), Make("Ready") };
            shop.GemChestButton[1].AddComponent<SpriteRenderer>();
            shop.GemChestButton[2].AddComponent<SpriteRenderer>();
            shop.RewardGot = new List<GameObject>();
            shop.RewardDay = new List<TextMeshProUGUI>();
            // Six day slots, each with a shadow text, one per daily reward.
            for (int i = 0; i < 6; i++)
            {
                shop.RewardGot.Add(Make("Got" + i));
                shop.RewardDay.Add(Add<TextMeshProUGUI>("Day" + i));
                Add<TextMeshProUGUI>("Shadow", null, shop.RewardDay[i].transform);
            }
            shop.CountdownReward = Add<TextMeshProUGUI>("Countdown");
            shop.CountdownReward02 = Add<TextMeshProUGUI>("Countdown02");
            shop.RewardSelected = Make("Selected");
            shop.RewardTextButton = Add<Text>("RewardButton");
            Add<Text>("Shadow", null, shop.RewardTextButton.transform);
            shop.RewardTextChest = Add<Text>("RewardChest");
            shop.AdsTokens = new List<GameObject>();
            shop.buttonTuto = new List<Button>();
        };
        Host.LoadScene("SettingsMenu");
        return s;
    }

    /// <summary>
    /// The daily button's alpha is 0.5 while no ad is ready; it turns fully white once an ad is
    /// ready.
    /// </summary>
    static float Alpha(GameObject go) => go.GetComponent<SpriteRenderer>().color.a;

    [Fact]
    public void DailyRewardPaysTheDaysGoldOnlyAfterACompletedAd()
    {
        // One reward is already taken, so today's offer is entry 1, which is 100; slot 1 reads
        // TODAY and slot 2 TOMORROW.
        Shop s = ShopScene(d => d.numberOfDailyRewardGot = 1);
        Host.Step();
        Assert.Equal("100", s.shop.RewardTextButton.text);
        Assert.Equal(Language.Get("TODAY"), s.shop.RewardDay[1].text);
        Assert.Equal(Language.Get("TOMORROW"), s.shop.RewardDay[2].text);
        Assert.Equal(0.5f, Alpha(s.shop.dailyButton));

        // A gold-chest board opened and closed first leaves its price type behind.
        Assert.True(Host.Click(() => s.shop.OpenBoardFirstChest()));
        Host.Run(0.1f);
        Assert.True(s.shop.board.activeSelf);
        Host.Tap(Empty);
        Host.Run(0.3f);

        // Without an ad the daily tap only opens the daily board; gold and the count stay
        // unchanged.
        Assert.True(Host.Click(() => s.shop.ActivateDaily()));
        Host.Tap(s.Daily);
        Host.Run(0.1f);
        Assert.Equal(2000, s.data.Gold);
        Assert.Equal(1, s.data.numberOfDailyRewardGot);
        Assert.True(s.shop.dailyBoard.activeSelf);

        // With an ad ready, closing the board refreshes the button to white and the countdown to
        // READY.
        IronSource.Agent.RewardedVideoReady = true;
        Host.Tap(Empty);
        Host.Run(0.3f);
        Assert.Equal(Color.white, s.shop.dailyButton.GetComponent<SpriteRenderer>().color);
        Assert.Equal(Language.Get("READY"), s.shop.CountdownReward.text);
        Assert.True(Host.Click(() => s.shop.ActivateDaily()));
        Host.Tap(s.Daily);
        Host.Run(0.1f);
        // 2000 + 100 = 2100 and the count becomes 2; the next reward is due at the start of
        // tomorrow, stored as today's packed midnight plus 1000000.
        Assert.Equal(2100, s.data.Gold);
        Assert.Equal(2, s.data.numberOfDailyRewardGot);
        Assert.Equal(Pack(DateTime.Now.Date) + 1000000, s.data.nextDailyReward);
        Assert.False(s.shop.dailyBoard.activeSelf);

        // Two taps on Empty with waits step through the chest shown for the reward.
        Host.Tap(Empty);
        Host.Run(1);
        Host.Tap(Empty);
        Host.Run(0.5f);
        Assert.False(s.shop.board.activeSelf);
        Assert.True(s.events.activeSelf);
        Assert.Equal("2100", s.gold.text);
        // The button now offers entry 2, which is 150, and dims again.
        Assert.Equal("150", s.shop.RewardTextButton.text);
        Assert.Equal(0.5f, Alpha(s.shop.dailyButton));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AfterTheSixthDayTheLastRewardRepeatsAndTheNextWaitsForTomorrow()
    {
        IronSource.Agent.RewardedVideoReady = true;
        // Seven rewards taken is past the six entries, so the offer is the last one, 300, and the
        // Ready marker shows.
        Shop s = ShopScene(d => d.numberOfDailyRewardGot = 7);
        Host.Step();
        Assert.Equal("300", s.shop.RewardTextButton.text);
        Assert.True(s.shop.GemChestButton[3].activeSelf);

        Assert.True(Host.Click(() => s.shop.ActivateDaily()));
        Host.Tap(s.Daily);
        Host.Run(0.1f);
        // 2000 + 300.
        Assert.Equal(2300, s.data.Gold);
        Host.Tap(Empty);
        Host.Run(1);
        Host.Tap(Empty);
        Host.Run(0.5f);

        // After this claim the last slot reads TOMORROW, the countdown shows hours, minutes and
        // seconds, and Ready is hidden; a further tap pays nothing, although the count reads 8.
        Assert.Equal(Language.Get("TOMORROW"), s.shop.RewardDay[5].text);
        Assert.Matches(@"^\d\d:\d\d:\d\d$", s.shop.CountdownReward.text);
        Assert.False(s.shop.GemChestButton[3].activeSelf);
        Assert.True(Host.Click(() => s.shop.ActivateDaily()));
        Host.Tap(s.Daily);
        Host.Run(0.1f);
        Assert.Equal(2300, s.data.Gold);
        Assert.Equal(8, s.data.numberOfDailyRewardGot);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ScoreScreenLeavesForTheMenuScreenItNamesAndOneHundredOpensTheFirstChestBoard()
    {
        // The shop scene with no save changes; the Dungeon builder adds only an event system and a
        // reset object tagged Respawn.
        Shop s = ShopScene(d => { });
        reset leave = null;
        Host.SceneBuilders["Dungeon"] = () =>
        {
            Make("EventSystem", "EventSystem");
            leave = Add<reset>("Reset", "Respawn");
        };
        // BackToMenu(1) and BackToMenu(100) both send the menu camera to the shop screen and clear
        // goToShop. Only 100 opens the gold-chest board and the tutorial triangle, and only with 1
        // has the camera already arrived after 0.1.
        foreach (int screen in new[] { 1, 100 })
        {
            Host.LoadScene("Dungeon");
            Host.Step();
            Assert.True(Host.Click(() => leave.BackToMenu(screen)));
            Host.Step();
            Assert.Equal("SettingsMenu", SceneManager.GetActiveScene().name);
            Host.Run(0.1f);
            MenuCamera menu = s.cam.GetComponent<MenuCamera>();
            Assert.Equal(menu.ScreenPosList[1].transform.position, menu.destination);
            Assert.Equal(0, s.data.goToShop);
            Assert.Equal(screen == 100, s.shop.board.activeSelf);
            Assert.Equal(screen == 100, menu.tutoTriangle.activeSelf);
            if (screen == 1) Assert.Equal(menu.destination, s.cam.transform.position);
        }
        // After the 100 round the shop's price reads 1000.
        Assert.Equal(1000, s.shop.Price);
        Assert.Empty(Host.Errors);
    }

    // ---- J27 gold chest reveal ----

    sealed class Level
    {
        /// <summary>
        /// Holder for what ChestScene builds in the Dungeon scene.
        /// </summary>
        public DataScript data;
        public DailyRewardBoard board;
        public OpenGoldChestAd chest;
        public Camera cam;
        public Text gold;
        public GameObject events;
    }

    /// <summary>Level scene part: the daily board, its gold chest (inactive until used) and the player.</summary>
    static Level ChestScene(Action<DataScript> save, Action<Level> more = null)
    {
        var s = new Level();
        PlayerScript player = null;
        // Boots into Dungeon; the player created below is disabled, and the tests only watch its
        // enabled switch.
        s.data = Boot("Dungeon");
        Host.Build(() =>
        {
            save(s.data);
            Sounds();
            s.gold = GoldText();
            s.events = Make("EventSystem", "EventSystem");
            Add<AdvertScript>("Advert", "AdvertScript");
            s.cam = RunCamera();
            player = Add<PlayerScript>("Player", "Player");
            player.enabled = false;

            // The gold chest starts inactive, with a Button child and its own chest body, reward
            // and gradient.
            s.chest = Inactive("GoldChest").AddComponent<OpenGoldChestAd>();
            Make("Button", null, s.chest.transform);
            s.chest.chest = Chest("ChestBody");
            s.chest.reward = Inactive("Reward");
            s.chest.grad = Grad();
            s.chest.Chestscale = Vector3.one;

            DailyRewardBoard b = s.board = Add<DailyRewardBoard>("DailyBoard");
            // Wait lengths in minutes; the tests expect 120 after the second claim and 240, the
            // last entry, for every later claim.
            b.waitTime = new List<int> { 60, 120, 240 };
            b.notif = Inactive("Notif");
            b.RewardTextChest = Add<Text>("RewardText");
            b.CountdownReward = Add<TextMeshProUGUI>("Countdown");
            b.CountdownReward02 = Add<TextMeshProUGUI>("Countdown02");
            // The board gets the chest both as a game object and as its script.
            b.DailyRewardChest = s.chest.gameObject;
            b.openDailyChestScript = s.chest;
            // Runs last, so a test can add parts or rewire the chest after the defaults.
            more?.Invoke(s);
        });
        // The player stays out of play while the reward shows; only its switch is used here.
        player.gameObject.SetActive(false);
        return s;
    }

    /// <summary>The two taps of a reveal: open, then take the reward.</summary>
    static void Reveal(Level s)
    {
        Host.Tap(Empty);
        Host.Run(1);
        // One second after the opening tap, the reward must be showing.
        Assert.True(s.chest.reward.activeSelf);
        Host.Tap(Empty);
        Host.Run(0.5f);
    }

    [Fact]
    public void ReadyDailyBoardOpensAChestThatPaysOnTapAndStoresTheNextWait()
    {
        // One claim taken and no wait stored, so the board shows its notification and READY.
        Level s = ChestScene(d => d.numberOfDailyRewardGot = 1);
        Host.Step();
        Assert.True(s.board.notif.activeSelf);
        Assert.Equal(Language.Get("READY"), s.board.CountdownReward.text);

        Assert.True(Host.Click(() => s.board.OpenDailyRewardChest()));
        Host.Run(0.2f);
        // The chest's payout lies between 400 and 500; the test keeps the value to check the text,
        // the stored gold and the gold label.
        int paid = s.chest.GoldToGive;
        Assert.InRange(paid, 400, 500);
        Assert.Equal("x" + paid, s.board.RewardTextChest.text);
        Assert.False(s.board.notif.activeSelf);
        Assert.False(s.events.activeSelf);
        // While the chest shows, the notification is hidden, UI input and the player are off, and
        // the count rises to 2.
        Assert.False(PlayerScript.Instance.enabled);
        Assert.Equal(2, s.data.numberOfDailyRewardGot);
        // Here nextDailyReward is read as a tick count and compared with UTC now: 119 to 120
        // minutes, matching the waitTime entry 120 and the 01:59 countdown.
        Assert.InRange((new DateTime(s.data.nextDailyReward) - DateTime.UtcNow).TotalMinutes, 119, 120);
        Assert.StartsWith("01:59:", s.board.CountdownReward.text);
        // No gold is paid before the reveal.
        Assert.Equal(0, s.data.Gold);

        Reveal(s);
        // The reveal pays the chosen amount, turns the player and UI input back on and hides the
        // chest.
        Assert.Equal(paid, s.data.Gold);
        Assert.Equal(paid.ToString(), s.gold.text);
        Assert.True(PlayerScript.Instance.enabled);
        Assert.True(s.events.activeSelf);
        Assert.False(s.chest.gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LaterClaimsWaitTheLastEntryAndAWaitingBoardOpensNothing()
    {
        // Five claims taken, so this claim waits 240 minutes, the last waitTime entry.
        Level s = ChestScene(d => d.numberOfDailyRewardGot = 5);
        Host.Step();
        Assert.True(Host.Click(() => s.board.OpenDailyRewardChest()));
        Host.Run(0.2f);
        Reveal(s);
        Assert.InRange((new DateTime(s.data.nextDailyReward) - DateTime.UtcNow).TotalMinutes, 239, 240);
        int gold = s.data.Gold;

        // A second open during the wait shows no chest, pays nothing and leaves the count at 6,
        // with 03:59 on the countdown.
        Assert.True(Host.Click(() => s.board.OpenDailyRewardChest()));
        Host.Run(0.5f);
        Assert.False(s.chest.gameObject.activeSelf);
        Assert.Equal(gold, s.data.Gold);
        Assert.Equal(6, s.data.numberOfDailyRewardGot);
        Assert.StartsWith("03:59:", s.board.CountdownReward.text);
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GameOverGoldChestOpensOnlyAfterACompletedAd(bool watched)
    {
        OverGame over = null;
        // The chest moves under an active AdReward object and gets a fixed payout of 75, which
        // sets it apart from a daily payout.
        Level s = ChestScene(d => { }, l =>
        {
            over = Add<OverGame>("GameOver", "GameOver");
            over.enabled = false;
            over.openAdChestScript = l.chest;
            l.chest.transform.SetParent(Make("AdReward").transform);
            l.chest.gameObject.SetActive(true);
            l.chest.GoldToGive = 75;
        });
        Host.Step();
        // Decides whether the rewarded ad completes.
        IronSource.Agent.RewardedVideoReady = watched;
        Assert.True(Host.Click(() => s.chest.WatchAdGoldChest()));
        Host.Run(0.2f);
        if (!watched)
        {
            // With no completed ad, the whole AdReward parent is switched off and nothing is paid.
            Assert.False(s.chest.transform.parent.gameObject.activeSelf);
            Assert.Equal(0, s.data.Gold);
        }
        else
        {
            // With a completed ad, OverGame records it, the reveal pays 75 and the daily claim
            // count stays at 0.
            Assert.True(over.watchedAd);
            Reveal(s);
            Assert.Equal(75, s.data.Gold);
            Assert.Equal(0, s.data.numberOfDailyRewardGot);
        }
        Assert.Empty(Host.Errors);
    }

    /// <summary>The in-level select screen with the shop panel and its ad button.</summary>
    static ShopLevel ShopPanel(Level l)
    {
        // Both counts are stored in PlayerPrefs as 0 before the select screen is built.
        PlayerPrefs.SetInt("CharaCount", 0);
        PlayerPrefs.SetInt("SwordCount", 0);
        Add<Purchaser>("Purchaser", "Purchaser");
        GameObject screen = Make("SelectScreen");
        for (int i = 0; i < 3; i++) Make("Part" + i, null, screen.transform);
        SelectCharacterLevel select = screen.AddComponent<SelectCharacterLevel>();
        select.notifChara = Make("NotifChara");
        select.notifWeapon = Make("NotifWeapon");
        select.panelToMove = Make("Pages");
        select.selectionBorder = new List<GameObject> { Make("Border0"), Make("Border1") };
        select.characterPrice = new List<int> { 0 };
        select.weaponPrice = new List<int> { 0 };
        // One character and one weapon, each laid out by Item and priced 0.
        select.Characters = new List<GameObject> { Item("Chara", 3) };
        select.Weapons = new List<GameObject> { Item("Weapon", 4) };
        // Tint, with its SpriteRenderer and StartingColor, goes under the character's Look,
        // reached as child 0 (Body) and then its child 0 (Look).
        Make("Tint", null, select.Characters[0].transform.GetChild(0).GetChild(0)).AddComponent<SpriteRenderer>().gameObject.AddComponent<StartingColor>();
        // The weapon's Body, child 0, gets the SpriteRenderer and Animator.
        select.Weapons[0].transform.GetChild(0).gameObject.AddComponent<SpriteRenderer>();
        select.Weapons[0].transform.GetChild(0).gameObject.AddComponent<Animator>();

        // The ad panel shares its object with the select script, which is how the test finds that
        // script through the panel.
        ShopLevel panel = screen.AddComponent<ShopLevel>();
        panel.PriceList = new List<Text> { Add<Text>("Price0") };
        panel.loadScreen = Inactive("LoadScreen");
        // One ad button with an Image, one icon and one text; the test reads index 0 of each.
        panel.buttons = new List<Button> { Add<Button>("AdButton") };
        panel.buttons[0].gameObject.AddComponent<Image>();
        panel.sprites = new List<SpriteRenderer> { Add<SpriteRenderer>("AdIcon") };
        panel.texts = new List<TextMeshProUGUI> { Add<TextMeshProUGUI>("AdText") };
        return panel;
    }

    static GameObject Item(string name, int effects)
    {
        // Body comes first at index 0 with Look under it, then Effect1 to EffectN at indexes 1 to
        // N.
        GameObject item = Make(name);
        item.AddComponent<Button>();
        item.AddComponent<Image>();
        item.AddComponent<StartingColor>();
        Make("Look", null, Make("Body", null, item.transform).transform);
        for (int i = 1; i <= effects; i++) Make("Effect" + i, null, item.transform);
        return item;
    }

    [Fact]
    public void LevelShopAdButtonFollowsTheAdAndItsChestPaysTheGivenGold()
    {
        ShopLevel panel = null;
        Level s = ChestScene(d => { }, l => panel = ShopPanel(l));
        Host.Run(0.2f);
        Button adButton = panel.buttons[0];
        SelectCharacterLevel select = panel.GetComponent<SelectCharacterLevel>();
        // Before any ad is ready, the button is not interactable, its text has alpha 0.5 and a
        // click through it fails.
        Assert.False(adButton.interactable);
        Assert.Equal(0.5f, panel.texts[0].color.a);
        Assert.False(Host.Click(() => panel.WatchAdForGoldShop(), adButton));

        IronSource.Agent.RewardedVideoReady = true;
        // Switching the panel off and on makes it check ad readiness again; after that the button
        // is interactable and the icon opaque.
        panel.gameObject.SetActive(false);
        panel.gameObject.SetActive(true);
        Host.Run(0.1f);
        Assert.True(adButton.interactable);
        Assert.Equal(1f, panel.sprites[0].color.a);

        IronSource.Agent.RewardedVideoReady = false;
        // A click with no completed ad leaves the select screen enabled, and no chest appears.
        Assert.True(Host.Click(() => panel.WatchAdForGoldShop(), adButton));
        Assert.True(select.enabled);
        Host.Run(0.2f);
        Assert.False(s.chest.gameObject.activeSelf);

        IronSource.Agent.RewardedVideoReady = true;
        // A completed ad disables the select screen and opens the gold chest showing x100; the
        // reveal pays 100, turns selection back on and leaves the daily count and nextDailyReward
        // at 0.
        Assert.True(Host.Click(() => panel.WatchAdForGoldShop(), adButton));
        Assert.False(select.enabled);
        Host.Run(0.2f);
        Assert.Equal("x100", s.board.RewardTextChest.text);
        Reveal(s);
        Assert.Equal(100, s.data.Gold);
        Assert.True(select.enabled);
        Assert.Equal(0, s.data.numberOfDailyRewardGot);
        Assert.Equal(0, s.data.nextDailyReward);
        Assert.Empty(Host.Errors);
    }
}
