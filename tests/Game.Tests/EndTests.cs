/*
 * End-of-run tests drive a built dungeon scene through death, continues, floor and tower chests,
 * the score screen and leaving the run. Play adds the music and upgrade sheet that the menu leaves
 * behind and registers Dungeon as the builder for the "Dungeon" scene. Every load of that scene,
 * including the reloads caused by Escape or SwitchDungeon, refills the same Level holder with new
 * objects, while references taken earlier turn null. Data loads the scene once before Play
 * registers the builder, then makes the save object. The tests then act through host calls such as
 * Die, Collide, Tap, Click and Key, and check the save, PlayerPrefs, the scene objects and the
 * files the Social API writes. Most tests end by asserting that the host logged no errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J18-J22: floor-end chest, game over and score screen, continue, end-of-tower chest, leaving the run.</summary>
public class EndTests : GameTest
{
    /// <summary>The dungeon scene's objects the tests drive or read; a reload refills it.</summary>
    class Level
    {
        public PlayerScript player;
        public GameObject footL, footR, hole, pit, cam, scorePanel, continuePanel, adChest, finalUI;
        public OverGame over; public HighScore hs; public ClockScript clock; public HealthScript hearts;
        public reset reset; public SelectDungeon select; public AdvertScript advert; public Text gold;
    }

    /// <summary>
    /// The tap point used for taps that should land away from the UI. One test puts a UI button
    /// under another point, (540, 300), instead.
    /// </summary>
    static readonly Vector2 Centre = new Vector2(540, 960);

    /// <summary>
    /// Each call gives a fresh list holding one empty clip, so every sound slot on the sheet has
    /// exactly one clip.
    /// </summary>
    static List<AudioClip> Clips() => new List<AudioClip> { new AudioClip() };

    static GameObject Off(string name, Transform parent = null)
    {
        GameObject go = Make(name, null, parent);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Children keep the order of the names given. Tests rely on this when they read children by
    /// index.
    /// </summary>
    static List<GameObject> Offs(Transform parent, params string[] names) => names.Select(n => Off(n, parent)).ToList();

    /// <summary>The save as the splash scene leaves it, once the game has left the splash scene.</summary>
    static DataScript Data(int gold = 0)
    {
        // The scene is loaded before GameData runs, and Play has not yet registered its builder at
        // this point.
        Host.LoadScene("Dungeon");
        return GameData(gold);
    }

    /// <summary>Music and sound sheet as the menu leaves them, then the dungeon scene, run past the opening hop.</summary>
    static Level Play(bool infinite = true)
    {
        Level l = new Level();
        Host.Build(() =>
        {
            AudioAmbiance music = Add<AudioSource>("Music", "AudioAmbiance").gameObject.AddComponent<AudioAmbiance>();
            music.MusicMultiplier = 1;
            music.Interlude = Clips();
            PlayerSounds sounds = new PlayerSounds { LaunchLow = Clips(), LaunchMedium = Clips(), LaunchHigh = Clips(), GetHit = Clips(), Fall = Clips(), Death = Clips(), Bounce = Clips(), PrepLaunch = Clips(), Weapon = Clips(), WeaponParticle = Clips() };
            UpgradeScript sheet = Add<UpgradeScript>("UpgradeSheet", "UpgradeSheet");
            sheet.CharacterSounds = new List<PlayerSounds> { sounds };
            sheet.SwordSounds = new List<PlayerSounds> { sounds };
        });
        // The builder captures l. Each later reload therefore overwrites l's fields, which is how
        // a test can still read the new OverGame or SelectDungeon after a reload.
        Host.SceneBuilders["Dungeon"] = () => Dungeon(l, infinite);
        Host.LoadScene("Dungeon");
        Host.Run(1.5f);
        return l;
    }

    static void Dungeon(Level l, bool infinite)
    {
        Make("EventSystem", "EventSystem");
        l.cam = Make("Camera", "MainCamera");
        l.cam.transform.position = new Vector3(0, 0, -10);
        l.cam.AddComponent<Camera>();
        CamFollow follow = l.cam.AddComponent<CamFollow>();
        follow.camShake = Add<Camera>("ShakeCam", null, l.cam.transform);
        follow.camDestination = Make("CamTarget");
        follow.enabled = false;

        l.hs = Add<HighScore>("Generation", "Generation");
        // With infinite false the run is played floor by floor, which is the mode the floor-chest
        // tests use.
        l.hs.MaxNumber = 5;
        l.hs.infinite = infinite;
        l.gold = Add<Text>("Gold", "Gold", Add<Animator>("GoldPanel").transform);
        Add<Text>("Score", "Score");
        Add<Text>("TowerScore", "TowerScore");

        l.pit = Make("Pit", "Pit");
        l.pit.transform.position = new Vector3(0, -5, 0);
        l.pit.AddComponent<MovingPIT>().maxpos = 100;
        followPit front = Add<followPit>("PitFront");
        front.PIT = l.pit;
        l.clock = Add<ClockScript>("Clock", "Clock");
        l.clock.pit = l.pit;
        l.clock.timer = Make("Timer");
        for (int i = 0; i < 3; i++) Add<Text>("Digits", null, l.clock.timer.transform);
        RecordingScript record = Add<RecordingScript>("Recording", "Recording");
        l.reset = Add<reset>("Reset", "Respawn");
        l.advert = Add<AdvertScript>("Advert", "AdvertScript");
        Make("Flash", null, Make("DamageScreen", "DamageScreen").transform);
        GameObject touch = Make("Touch", null, Make("TouchControl", "TouchControl").transform);
        Make("Knob", null, touch.transform);
        Make("Aim", null, touch.transform);
        Add<LineRenderer>("Line", null, touch.transform);
        PlayerAudioScript audio = Add<PlayerAudioScript>("PlayerAudio", "PlayerAudio");
        // One AudioSource serves all four sound slots.
        audio.soundAudioBounce = audio.soundAudioLaunch = audio.soundAudioAttack = audio.soundAudioAttackParticle = audio.gameObject.AddComponent<AudioSource>();
        audio.Revive = new AudioClip();
        l.hearts = Add<HealthScript>("Hearts", "HeartPlayer", Make("HeartBar").transform);
        l.hearts.heart = Host.Asset(() => Make("Heart"));
        l.hearts.heartBroken = Host.Asset(() => Make("BrokenHeart"));
        l.hearts.heartTemp = Host.Asset(() => Make("TempHeart"));
        l.hearts.enabled = false;

        GameObject root = Make("PlayerGroup");
        GameObject sprite = Make("Sprite", "Character", root.transform);
        Animator body = Add<Animator>("Body", null, Make("Scale", null, sprite.transform).transform);
        l.footL = Make("FootL", null, sprite.transform);
        l.footR = Make("FootR", null, sprite.transform);
        GameObject p = Make("Player", "Player", root.transform);
        p.AddComponent<Rigidbody2D>().drag = 5;
        p.AddComponent<CircleCollider2D>();
        l.player = p.AddComponent<PlayerScript>();
        l.player.anim = body;
        l.player.traj = Make("Trajectory");
        sprite.AddComponent<followBall>().ball = p;
        l.hole = Make("Hole", "Hole");
        foreach (GameObject go in new[] { l.footL, l.footR, l.hole }) go.AddComponent<BoxCollider2D>();
        // Each foot's Falling component points at the other foot; Die triggers both feet against
        // the hole.
        l.footL.AddComponent<Falling>().other = l.footR;
        l.footR.AddComponent<Falling>().other = l.footL;

        GameObject gameOver = Make("GameOver", "GameOver");
        l.continuePanel = Off("ContinuePanel", gameOver.transform);
        // ContinuePanel is child 0 and ScorePanel is child 1 of GameOver. Both start inactive, and
        // the tests wait for them to turn active.
        l.scorePanel = Off("ScorePanel", gameOver.transform);
        OverGame over = l.over = gameOver.AddComponent<OverGame>();
        // OverGame starts disabled; the tests expect a death or a finished floor to enable it.
        over.enabled = false;
        over.continueButton = Add<Button>("Countdown", null, l.continuePanel.transform);
        over.DiamondContinueButton = Add<Button>("PayContinue", null, l.continuePanel.transform).gameObject;
        over.AdContinueButton = Add<Button>("AdContinue", null, l.continuePanel.transform).gameObject;
        over.Timer = Add<Text>("Timer", null, l.continuePanel.transform);
        over.banner = Off("Banner");
        over.banner.AddComponent<DailyChest>().enabled = false;
        over.reviveAnim = Host.Asset(() => Make("Revive"));
        over.movingPit = front.gameObject;
        over.healthPlayer = l.hearts;
        GameObject fade = Off("Fade");
        fade.AddComponent<SpriteRenderer>();
        over.opa = fade.AddComponent<OpacityUp>();
        over.opa.col = new Color(0, 0, 0, 0.8f);
        over.moneyScore = Make("Money");
        over.IphoneXHide = Add<SpriteRenderer>("Notch");
        over.newBest = Off("NewBest");
        over.dailyBestStars = Off("Stars");
        over.completedBanner = Off("Completed");
        over.bestAnim = Add<Animator>("BestAnim", null, Make("BestPanel").transform);
        over.bestAnim.enabled = false;
        over.bestscore = Add<TextMeshProUGUI>("Best");
        over.bestscoreChild = Add<TextMeshProUGUI>("BestShadow");
        over.scoreTxt = Add<TextMeshProUGUI>("ScoreText");
        Add<TextMeshProUGUI>("ScoreShadow", null, over.scoreTxt.transform);
        over.leaderboardScript = Add<LeaderboardScript>("Leaderboard");
        l.adChest = Off("AdChest");
        over.openAdChestScript = Add<OpenGoldChestAd>("ChestAd", null, l.adChest.transform);
        over.record = record;

        GameObject modes = Make("DungeonSwitch");
        // Chests is child 0 and Medals is child 1 of DungeonSwitch. The switch test expects child
        // 0 active before the switch and child 1 active after it.
        Offs(modes.transform, "Chests", "Medals");
        l.select = modes.AddComponent<SelectDungeon>();
        l.select.resetScript = l.reset;
        l.select.indicator = Make("Indicator");
        l.select.chestIcon = Add<SpriteRenderer>("ChestIcon").gameObject;
        Add<SpriteRenderer>("ChestShine", null, l.select.chestIcon.transform);
        l.select.medalIcon = Add<SpriteRenderer>("MedalIcon").gameObject;
        Offs(l.select.medalIcon.transform, "MedalA", "MedalB");

        l.finalUI = Make("FinalLevelUI", "FinalLevelUI");
        // Panel is child 0 of FinalLevelUI, with Share, GoldButton and DiamondButton at indices 0,
        // 1 and 2, and CloudExtra is child 1. Because of this, GetChild(0).GetChild(2).GetChild(0)
        // reaches the diamond price text.
        GameObject panel = Off("Panel", l.finalUI.transform);
        Make("Share", null, panel.transform);
        Make("GoldButton", null, panel.transform);
        GameObject diamond = Make("DiamondButton", null, panel.transform);
        Add<Text>("Price", null, diamond.transform);
        Make("DiamondIcon", null, diamond.transform);
        Off("CloudExtra", l.finalUI.transform);
    }

    /// <summary>Both hole sensors step onto a hole: the player falls, and PlayerScript opens the game over.</summary>
    static void Die(Level l)
    {
        // For each phase, both feet get their trigger, Exit first and then Enter. One frame is run
        // afterwards.
        foreach (string phase in new[] { "Exit", "Enter" })
        {
            Host.Trigger(l.footL, l.hole, phase);
            Host.Trigger(l.footR, l.hole, phase);
        }
        Host.Step();
    }

    static EndLevel FloorChest(out Animator floor)
    {
        EndLevel end = null;
        Animator piece = null;
        Host.Build(() =>
        {
            piece = Add<Animator>("FloorEnd");
            GameObject chest = Make("Chest", null, piece.transform);
            chest.transform.position = new Vector3(0, 12, 0);
            Add<SpriteRenderer>("Lid", null, chest.transform).gameObject.AddComponent<Animator>();
            // The chest's children end up as Lid (0), Shine (1), Opened (2) and Reward (3). The
            // floor test reads index 0 for the lid animator and index 3 for the shown reward.
            Offs(chest.transform, "Shine", "Opened", "Reward");
            chest.AddComponent<AudioSource>();
            chest.AddComponent<CircleCollider2D>();
            end = chest.AddComponent<EndLevel>();
            end.collide = end.tap = end.Open = end.Spring = new AudioClip();
            end.RewardValueText = Add<Text>("RewardValue");
            end.playerSpot = Make("PlayerSpot");
            end.hole = Make("ExitHole");
            end.hole.AddComponent<PolygonCollider2D>().enabled = false;
            end.grad = Off("Grad");
            end.grad.AddComponent<SpriteRenderer>();
            end.grad.AddComponent<OpacityUp>().col = new Color(0, 0, 0, 0.8f);
        });
        // One frame runs after the chest is built, before the test reads it.
        Host.Step();
        floor = piece;
        return end;
    }

    static FinalChest TowerChest()
    {
        FinalChest chest = null;
        Host.Build(() =>
        {
            GameObject go = Make("FinalChest");
            Add<SpriteRenderer>("Lid", null, go.transform).gameObject.AddComponent<Animator>();
            Make("Body", null, go.transform);
            Off("Opened", go.transform);
            go.AddComponent<AudioSource>();
            chest = go.AddComponent<FinalChest>();
            // The tower test expects this level to be passed on as reset.level, which is 7.
            chest.level = 7;
            chest.collide = chest.tap = chest.Open = chest.Spring = new AudioClip();
            chest.RewardValueText = Add<Text>("RewardValue");
            // Rewards[0] is the gold reward and Rewards[1] is the diamond reward; the tower tests
            // check which of the two is active.
            chest.Rewards = Offs(null, "GoldReward", "DiamondReward");
            chest.GoldIcon = Make("GoldIcon");
            chest.DiamondIcon = Make("DiamondIcon");
            chest.GoldrewardValues = new List<int> { 100, 200, 500 };
            chest.DiamondrewardValues = new List<int> { 5, 10, 20 };
            chest.GoldObj = Offs(null, "G0", "G1", "G2");
            chest.DiamondObj = Offs(null, "D0", "D1", "D2");
            chest.reward = Off("Reward");
            chest.grad = Off("Grad");
            List<GameObject> glows = Offs(go.transform, "Glow1", "Glow2", "Glow3");
            (chest.glow01, chest.glow02, chest.glow03) = (glows[0], glows[1], glows[2]);
        });
        Host.Step();
        return chest;
    }

    /// <summary>Escape on the score screen (the first may only end the countdown); true once the old score screen is gone with the reload.</summary>
    static bool LeaveWithEscape(OverGame old)
    {
        // There are at most two presses, each followed by two frames. The loop stops as soon as
        // the scene reload destroys the old OverGame and old compares equal to null.
        for (int i = 0; i < 2 && old != null; i++)
        {
            Host.Key(KeyCode.Escape);
            Host.Step();
            Host.Step();
        }
        return old == null;
    }

    static string Reported(string file)
    {
        string path = Path.Combine(Application.persistentDataPath, file);
        // A board or achievement that was never reported leaves no file, and gives an empty
        // string.
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }
    [Fact]
    public void FloorChestFreezesThePlayerPaysOnTapCountsTheLevelAndOpensTheScoreScreen()
    {
        DataScript data = Data();
        Level l = Play(infinite: false);
        EndLevel chest = FloorChest(out Animator floor);
        // These counts are expected back later in PlayerPrefs, as PreviousCoins 7 and PreviousPots
        // 2.
        l.hs.CoinsCollected = 7;
        l.hs.PotBroken = 2;
        float pitY = l.pit.transform.position.y;

        Host.Collide(l.player.gameObject, chest.gameObject);
        // The player's group is moved under the chest's PlayerSpot, so the player's grandparent is
        // PlayerSpot.
        Assert.Same(chest.playerSpot.transform, l.player.transform.parent.parent);
        Assert.True(l.player.GetComponent<Rigidbody2D>().isKinematic);
        Assert.False(l.player.enabled);
        Assert.False(l.pit.GetComponent<MovingPIT>().enabled);
        // Touching the chest drops the pit by 10 units, for example from -5 to -15.
        Assert.Equal(pitY - 10, l.pit.transform.position.y, 3);
        Assert.False(l.clock.enabled);

        Host.Run(1.2f);
        Assert.True(chest.transform.GetChild(0).GetComponent<Animator>().GetBool("Open"));
        Assert.True(chest.transform.GetChild(3).gameObject.activeSelf);
        // The text has one leading character before the number, and Substring(1) strips it before
        // parsing.
        int reward = int.Parse(chest.RewardValueText.text.Substring(1));
        Assert.InRange(reward, 30, 59);
        Assert.Equal(0, data.Gold);

        // Nothing is paid until this tap. The tap then pays the reward and updates the gold label
        // in the same call.
        Host.Tap(Centre);
        Assert.Equal(reward, data.Gold);
        Assert.Equal(reward.ToString(), l.gold.text);
        Host.Run(0.4f);
        Assert.Equal(1, data.level);
        Assert.Equal(1, PlayerPrefs.GetInt("Level"));
        Assert.Equal(l.hs.scoreDisplay, data.CurrentScore);
        Assert.Contains("\"level\":1", File.ReadAllText(Application.persistentDataPath + "/gameData.dat"));
        Assert.True(floor.GetBool("Bounce"));
        Assert.True(chest.hole.GetComponent<PolygonCollider2D>().enabled);
        Assert.True(l.over.enabled && l.over.levelCompleted);

        Assert.True(Host.RunUntil(() => l.scorePanel.activeSelf, 2));
        Assert.True(l.over.completedBanner.activeSelf);
        Assert.False(l.over.newBest.activeSelf);
        Assert.Equal(data.CurrentScore, data.BestScoreLevel);
        Assert.Equal(7, PlayerPrefs.GetInt("PreviousCoins"));
        Assert.Equal(2, PlayerPrefs.GetInt("PreviousPots"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FloorChestPaysOnlyForATapOffTheUiOnceTheRewardShows()
    {
        DataScript data = Data();
        Level l = Play(infinite: false);
        EndLevel chest = FloorChest(out _);
        // 1 << 5 is 32, a mask that selects only layer 5, the layer the button is put on.
        chest.uiMask = 1 << 5;
        Vector2 onUi = new Vector2(540, 300);
        GameObject button = Make("UiButton");
        button.layer = 5;
        button.AddComponent<BoxCollider2D>();

        Host.Collide(l.player.gameObject, chest.gameObject);
        // This tap comes before the reward shows, so it must pay nothing.
        Host.Tap(Centre);
        Host.Run(1.2f);
        Assert.Equal(0, data.Gold);
        Assert.False(l.over.enabled);

        Vector3 at = l.cam.GetComponent<Camera>().ScreenToWorldPoint(onUi);
        // The button is placed at the world point under onUi, so the next tap lands on it.
        button.transform.position = new Vector3(at.x, at.y, 0);
        Host.Tap(onUi);
        Host.Run(0.4f);
        Assert.Equal(0, data.Gold);
        // A tap on the UI pays nothing and does not count the level either.
        Assert.Equal(0, data.level);

        Host.Tap(Centre);
        Assert.InRange(data.Gold, 30, 59);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DeathOffersAContinueWhoseCountdownTapsShortenThenSavesAndReportsTheNewBest()
    {
        DataScript data = Data();
        data.FirstDailyChest = true;
        // A best of 1 makes any score above 1 a new best.
        data.BestScore = 1;
        PlayerPrefs.SetInt("PreviousCoins", 9);
        Level l = Play();

        Die(l);
        Assert.True(l.over.enabled);
        Host.Run(1.1f);
        Assert.True(l.continuePanel.activeSelf);
        Assert.Equal("5", l.over.Timer.text);
        // The countdown shows 5, and each tap takes one off it, so five taps bring it to 0.
        for (int i = 0; i < 5; i++) Host.Tap(Centre);
        Assert.Equal("0", l.over.Timer.text);
        Assert.True(Host.RunUntil(() => l.scorePanel.activeSelf, 1));

        int score = l.hs.scoreDisplay;
        Assert.True(score > 1);
        Assert.Equal(score, data.BestScore);
        Assert.Equal(l.hs.distance, data.BestDistance);
        Assert.Equal(Language.Get("NEW_BEST"), l.over.bestscore.text);
        Assert.True(l.over.newBest.activeSelf);
        string reported = Reported("social_scores.txt");
        // The Social API stores each best as board=value in this file, so these lines hold the new
        // best score and distance.
        Assert.Contains("YOUR_LEADERBOARD_BEST_SCORE_ID=" + score, reported);
        Assert.Contains("YOUR_LEADERBOARD_BEST_DISTANCE_ID=" + l.hs.distance, reported);
        // The 9 seeded above is expected to be cleared by the game over.
        Assert.Equal(0, PlayerPrefs.GetInt("PreviousCoins"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FloorDeathWithoutABestShowsTheOldBestAfterATapAndDropsTheCarriedScore()
    {
        DataScript data = Data();
        // A best this high cannot be beaten, so the old best shows and the floor best keeps its
        // value.
        data.BestScoreLevel = 100000;
        data.CurrentScore = 40;
        Level l = Play(infinite: false);

        Die(l);
        Host.Run(0.3f);
        Assert.False(l.continuePanel.activeSelf);
        Assert.False(l.scorePanel.activeSelf);
        Host.Tap(Centre);
        Assert.True(Host.RunUntil(() => l.scorePanel.activeSelf, 0.2f));

        // The carried 40 is added to this floor's distance in the shown score. After the score
        // screen, the carried score is set back to 0.
        Assert.Equal(40 + l.hs.distance, int.Parse(l.over.scoreTxt.text));
        Assert.Equal(Language.Get("BEST_SCORE").Replace("{0}", "100000"), l.over.bestscore.text);
        Assert.False(l.over.newBest.activeSelf);
        Assert.Equal(100000, data.BestScoreLevel);
        Assert.Equal(0, data.BestDistance);
        Assert.Equal(0, data.CurrentScore);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FirstContinueIsFreeAndRevivesThePlayerAboveTheLoweredPit()
    {
        DataScript data = Data();
        data.FirstDailyChest = true;
        Level l = Play();
        Die(l);
        Host.Run(1.1f);
        Assert.True(l.over.DiamondContinueButton.activeSelf);
        Assert.False(l.over.AdContinueButton.activeSelf);
        Assert.False(l.clock.timerRun);
        // The camera height is rounded down to a multiple of 10. For example, a camera at y 23
        // gives 20: the pit drops to 10 and the player comes back at (0, 20, 0). A camera at y -3
        // gives -10, and Max keeps the player at y 0.
        float floor = Mathf.Floor(l.cam.transform.position.y / 10) * 10;

        // FirstContinueUsed is false, so this continue costs nothing and marks the free continue
        // as used.
        Assert.True(Host.Click(() => l.over.ContinueWithDiamonds(), l.over.DiamondContinueButton.GetComponent<Button>()));
        Assert.True(data.FirstContinueUsed);
        Assert.Equal(0, data.Gold);
        Assert.Equal(1, PlayerPrefs.GetInt("Continue"));
        Assert.Equal(floor - 10, l.pit.transform.position.y);
        Host.Run(1.1f);
        Assert.False(l.player.fall);
        Assert.True(l.player.enabled);
        Assert.Equal(new Vector3(0, Mathf.Max(floor, 0), 0), l.player.transform.position);
        Assert.Equal(l.player.healthStart, l.player.health);
        Assert.All(l.hearts.AllHearts, h => Assert.True(h.activeSelf));
        Assert.True(l.clock.timerRun);
        Host.Run(1);
        Assert.False(l.over.enabled);
        Assert.False(l.continuePanel.activeSelf);
        Assert.False(l.scorePanel.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LaterContinueCosts250GoldAndIsRefusedWithoutIt()
    {
        DataScript data = Data(100);
        data.FirstDailyChest = true;
        data.FirstContinueUsed = true;
        IronSource.Agent.RewardedVideoReady = true;
        Level l = Play();
        Die(l);
        Host.Run(1.1f);
        Button pay = l.over.DiamondContinueButton.GetComponent<Button>();

        // With 100 gold the 250 price is refused: gold stays 100, Continue stays 0 and the player
        // keeps falling.
        Assert.True(Host.Click(() => l.over.ContinueWithDiamonds(), pay));
        Host.Run(1.1f);
        Assert.True(l.player.fall);
        Assert.Equal(100, data.Gold);
        Assert.Equal(0, PlayerPrefs.GetInt("Continue"));

        data.EarnGold(200);
        // After earning 200 the player holds 300, and paying 250 leaves 50, which the label shows
        // too.
        Assert.True(Host.Click(() => l.over.ContinueWithDiamonds(), pay));
        Assert.Equal(50, data.Gold);
        Assert.Equal("50", l.gold.text);
        Host.Run(2);
        Assert.False(l.player.fall);
        Assert.False(l.over.enabled);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void WatchedAdContinuesAndWithdrawsTheScoreScreenAdOffer()
    {
        DataScript data = Data();
        data.FirstDailyChest = true;
        data.FirstContinueUsed = true;
        IronSource.Agent.RewardedVideoReady = true;
        Level l = Play();
        Die(l);
        Host.Run(1.1f);
        Assert.True(l.continuePanel.activeSelf);
        Button ad = l.over.AdContinueButton.GetComponent<Button>();

        IronSource.Agent.RewardedVideoReady = false;
        // No ad is ready, so the IronSource agent raises a show failure and nothing continues.
        Assert.True(Host.Click(() => l.advert.PlayRewardedVideo(1), ad));
        Host.Run(0.2f);
        Assert.True(l.player.fall);
        Assert.False(l.over.watchedAd);

        IronSource.Agent.RewardedVideoReady = true;
        // A ready ad is rewarded inside the click, so watchedAd is already set when the click
        // returns.
        Assert.True(Host.Click(() => l.advert.PlayRewardedVideo(1), ad));
        Assert.True(l.over.watchedAd);
        Assert.Equal(1, PlayerPrefs.GetInt("Continue"));
        Host.Run(2);
        Assert.False(l.player.fall);
        Assert.False(l.over.enabled);
        Assert.Equal(0, data.Gold);

        Die(l);
        // After an ad continue, the next death goes straight to the score screen, with neither a
        // continue nor the ad chest offered.
        Assert.True(Host.RunUntil(() => l.scorePanel.activeSelf, 2));
        Assert.False(l.continuePanel.activeSelf);
        Assert.False(l.adChest.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TutorialDeathLowRevivesAtOnceButHighEndsTheRun()
    {
        Data();
        Level l = Play();
        l.over.tuto = true;
        Die(l);
        Host.Run(2.5f);
        Assert.False(l.player.fall);
        Assert.False(l.over.enabled);
        Assert.False(l.scorePanel.activeSelf);

        // At this height a tutorial death is expected to end the run and clear tuto, where the
        // earlier, lower death revived the player.
        l.player.transform.position = new Vector3(0, 40, 0);
        l.over.tuto = true;
        Host.Step();
        Die(l);
        Assert.False(l.over.tuto);
        Assert.True(Host.RunUntil(() => l.scorePanel.activeSelf, 2));
        Assert.True(l.player.fall);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EscapeOnTheScoreScreenRestartsFromTheBottomWithTheContinueBack()
    {
        DataScript data = Data();
        data.FirstDailyChest = true;
        PlayerPrefs.SetInt("Level", 3);
        PlayerPrefs.SetInt("Health", 2);
        Level l = Play();
        Die(l);
        Host.Run(1.1f);
        // FirstDailyChest is set and FirstContinueUsed is not, so this continue is the free one
        // and uses it up.
        Host.Click(() => l.over.ContinueWithDiamonds());
        Host.Run(2);
        Die(l);
        Assert.True(Host.RunUntil(() => l.scorePanel.activeSelf, 2));
        Assert.True(LeaveWithEscape(l.over));
        // l.over now refers to the OverGame made by the reload.
        Assert.True(l.over != null);
        Assert.Equal(0, PlayerPrefs.GetInt("Level"));
        Assert.Equal(0, PlayerPrefs.GetInt("Health"));
        // Leaving the score screen after a death resets the level, the carried health and the used
        // continue to 0.
        Assert.Equal(0, PlayerPrefs.GetInt("Continue"));

        IronSource.Agent.RewardedVideoReady = true;
        Host.Run(1.5f);
        Die(l);
        Host.Run(1.1f);
        // With the continue back and an ad ready, the next death offers the continue panel again.
        Assert.True(l.continuePanel.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EscapeAfterACompletedFloorBuildsTheNextFloorWithTheCarriedHealthScoreAndUsedContinue()
    {
        DataScript data = Data();
        data.CurrentScore = 40;
        PlayerPrefs.SetInt("Health", 3);
        Level l = Play(infinite: false);
        // This value is set after the scene has loaded, and the test expects it to survive into
        // the next floor.
        PlayerPrefs.SetInt("Continue", 1);
        EndLevel chest = FloorChest(out _);
        Host.Collide(l.player.gameObject, chest.gameObject);
        Host.Run(1.2f);
        Host.Tap(Centre);
        Assert.True(Host.RunUntil(() => l.scorePanel.activeSelf, 3));
        int score = data.CurrentScore;
        Assert.True(score >= 40);

        Assert.True(LeaveWithEscape(l.over));
        Host.Run(1.5f);
        Assert.Equal(1, PlayerPrefs.GetInt("Level"));
        Assert.Equal(1, PlayerPrefs.GetInt("Continue"));
        Assert.Equal(3, l.player.health);
        // The next floor starts with the score carried from this one and with the health of 3 set
        // above.
        Assert.Equal(score, l.hs.pointScore);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EscapeDuringTheCountdownEndsItAndStaysOnTheScoreScreen()
    {
        DataScript data = Data();
        data.FirstDailyChest = true;
        Level l = Play();
        Die(l);
        Host.Run(1.1f);
        OverGame over = l.over;

        Host.Key(KeyCode.Escape);
        Host.Step();
        Assert.True(Host.RunUntil(() => l.scorePanel.activeSelf, 1));
        Host.Run(0.5f);
        // No reload happens: the same OverGame stays, and the player is still falling.
        Assert.True(over != null && over == l.over);
        Assert.True(l.player.fall);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SwitchDungeonFlipsTheModeOnceAndRestartsFromTheBottom()
    {
        Data();
        PlayerPrefs.SetInt("Level", 2);
        Level l = Play();
        SelectDungeon old = l.select;
        Assert.True(old.transform.GetChild(0).gameObject.activeSelf);

        Assert.True(Host.Click(() => old.SwitchDungeon()));
        // A second call comes straight after the first, yet the mode ends at 1, so the mode is
        // flipped only once.
        Assert.True(Host.Click(() => old.SwitchDungeon()));
        Assert.Equal(1, PlayerPrefs.GetInt("DungeonSelected"));
        Host.Run(0.3f);
        // After 0.3 the reload has destroyed the old switch, and the Level holder points at the
        // new one.
        Assert.True(old == null);
        Assert.True(l.select.transform.GetChild(1).gameObject.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("Level"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TowerChestStopsTheRunPricesByMedalAndPaysGoldOnTheThirdTap()
    {
        DataScript data = Data();
        data.Medal = 1;
        data.FirstCompletedTower = true;
        PlayerPrefs.SetInt("Tower", 2);
        Level l = Play();
        // The seed is set before the chest is built, so the chosen gold reward is the same on
        // every run.
        Random.InitState(2);
        FinalChest chest = TowerChest();

        Assert.False(l.pit.GetComponent<MovingPIT>().enabled);
        Assert.Equal(-9, l.pit.transform.position.y);
        Assert.False(l.clock.enabled);
        AudioSource music = GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioSource>();
        Assert.Same(music.GetComponent<AudioAmbiance>().Interlude[0], music.clip);
        Assert.True(music.isPlaying && !music.loop);
        // With medal 1 the tower price is 50; the price text holds it, and reset.DiamondValue
        // holds it too.
        Assert.Equal("50", l.finalUI.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text);
        Assert.Equal(50, l.reset.DiamondValue);
        Assert.Equal(7, l.reset.level);
        // Tower 2 reports this achievement, and the Social API writes its progress to the
        // achievements file.
        Assert.Contains("Desert_Tower_Completed", Reported("social_achievements.txt"));
        Assert.True(chest.Rewards[0].activeSelf);
        int gold = chest.GoldrewardValues[chest.rewardchosen];

        Host.Collide(l.player.gameObject, chest.gameObject);
        Assert.False(l.player.enabled);
        Host.Run(0.6f);
        Host.Tap(Centre);
        Host.Tap(Centre);
        Host.Run(1.7f);
        Assert.Equal(0, data.Gold);
        // Two taps do not open the chest and pay nothing; the third tap opens it and pays the
        // chosen gold.
        Assert.False(chest.transform.GetChild(0).GetComponent<Animator>().GetBool("Open"));
        Host.Tap(Centre);
        Host.Run(1.7f);
        Assert.True(chest.transform.GetChild(0).GetComponent<Animator>().GetBool("Open"));
        Assert.Equal(gold, data.Gold);
        Assert.Equal(gold.ToString(), l.gold.text);
        Assert.True(l.finalUI.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(l.finalUI.transform.GetChild(1).gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FirstTowerGivesUnpaidDiamondsAndThePriceIsTenHundredOrFreeOnTowerFour()
    {
        DataScript data = Data();
        Level l = Play();
        // With no medal and no earlier completed tower, the price is 10 and the reward shown is
        // diamonds. The test expects that reward to leave gold at 0.
        FinalChest first = TowerChest();
        Assert.Equal(10, l.reset.DiamondValue);
        Assert.True(first.Rewards[1].activeSelf);
        Assert.True(data.FirstCompletedTower);
        Assert.Contains("Prairie_Tower_Completed", Reported("social_achievements.txt"));
        Host.Collide(l.player.gameObject, first.gameObject);
        Host.Run(0.6f);
        for (int i = 0; i < 3; i++) Host.Tap(Centre);
        Host.Run(1.7f);
        Assert.True(l.finalUI.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0, data.Gold);

        data.Medal = 3;
        // The next chests are built into the same scene without a reload, and each one sets the
        // price again: medal 3 gives 100.
        TowerChest();
        Assert.Equal(100, l.reset.DiamondValue);

        PlayerPrefs.SetInt("Tower", 4);
        TowerChest();
        Transform diamond = l.finalUI.transform.GetChild(0).GetChild(2);
        Assert.Equal(0, l.reset.DiamondValue);
        // On tower 4 the price is 0, shown as FREE. The diamond icon and the gold button are
        // hidden.
        Assert.Equal("FREE", diamond.GetChild(0).GetComponent<Text>().text);
        Assert.False(diamond.GetChild(1).gameObject.activeSelf);
        Assert.False(l.finalUI.transform.GetChild(0).GetChild(1).gameObject.activeSelf);
        Assert.Contains("Cloud_Tower_Completed", Reported("social_achievements.txt"));
        Assert.Empty(Host.Errors);
    }
}
