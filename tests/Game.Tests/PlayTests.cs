/*
 * Plays dungeon turns end to end on a hand-built Infinite_Dungeon scene and checks the outcome.
 * Floor registers and loads the scene (save, sounds, touch control, camera, clock and pit, score,
 * game-over screen and the player). Enemy, Prop and inline Host.Build blocks then add pooled
 * bodies and hazards to the loaded floor. Each fact waits in Start until the player is ready and
 * still, throws with Sling or calls game methods directly, and forces contacts with Host.Collide
 * and Host.Trigger. It then asserts on health, turn state, scores, pools and PlayerPrefs, usually
 * ending with no errors in Host.Errors.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J10-J12: aim and throw, the enemy turn, props, bombs, flames and hazards, on a dungeon floor joined as the scene joins it.</summary>
public class PlayTests : GameTest
{
    /// <summary>
    /// Layers used both on the objects and in the masks built from them as 1 &lt;&lt; layer.
    /// </summary>
    const int PlayerLayer = 8, CharaLayer = 9, WallLayer = 10;
    PlayerScript player;
    Rigidbody2D body;
    ClockScript clock;
    HighScore score;
    OverGame over;
    DataScript data;
    Camera view;
    GameObject lootList, pointsList;
    /// <summary>
    /// Prefabs made in Floor before the scene loads; Hearts and Pooled read them when building
    /// bodies.
    /// </summary>
    GameObject heart, brokenHeart, coin, pointDrop;

    static List<AudioClip> Clips(int n = 1) => Blanks<AudioClip>(n);

    /// <summary>
    /// A root with empty named children, made through Host.Asset, for the fields that take a
    /// prefab.
    /// </summary>
    static GameObject Prefab(string name, params string[] children) => Host.Asset(() =>
    {
        GameObject root = Make(name);
        foreach (string child in children) Make(child, null, root.transform);
        return root;
    });

    static Flash FlashOn(Transform parent)
    {
        GameObject go = Make("Flash", null, parent);
        // The flash reads a material from the renderer, so a blank material is given.
        go.AddComponent<SpriteRenderer>().material = new Material(null);
        Flash flash = go.AddComponent<Flash>();
        flash.Sprites = new List<GameObject>();
        return flash;
    }

    /// <summary>
    /// A heart bar under parent using the shared heart prefabs; the same prefab serves as the
    /// spare-heart image.
    /// </summary>
    HealthScript Hearts(Transform parent)
    {
        HealthScript hearts = Add<HealthScript>("Hearts", null, parent);
        hearts.heart = heart;
        hearts.heartBroken = brokenHeart;
        hearts.heartTemp = heart;
        hearts.AllHeartsTemp = new List<GameObject>();
        hearts.dist = 0.3f;
        return hearts;
    }

    /// <summary>A dungeon floor: the player at the origin, camera, clock, pit, score, game-over screen and pools.</summary>
    void Floor()
    {
        heart = Prefab("Heart");
        brokenHeart = Prefab("HeartBroken");
        coin = Prefab("Coin", "Shadow", "Gold");
        // The point popup: a Label text with a TextMeshPro combo and its shadow under it, plus a
        // Copy/Text child. The kill test reads the Label text through the popup's first child.
        pointDrop = Host.Asset(() =>
        {
            GameObject root = Make("Points");
            Text label = Add<Text>("Label", null, root.transform);
            TextMeshProUGUI combo = Add<TextMeshProUGUI>("Combo", null, label.transform);
            Add<TextMeshProUGUI>("Shadow", null, combo.transform);
            Add<Text>("Text", null, Make("Copy", null, label.transform).transform);
            return root;
        });
        Host.SceneBuilders["Infinite_Dungeon"] = () =>
        {
            data = GameData();
            Make("EventSystem", "EventSystem");
            Make("Flash", null, Make("DamageScreen", "DamageScreen").transform);
            // One PlayerSounds with one empty clip per list, used for both the character and the
            // sword.
            var sounds = new PlayerSounds { LaunchLow = Clips(), LaunchMedium = Clips(), LaunchHigh = Clips(), GetHit = Clips(), Fall = Clips(), Death = Clips(), Bounce = Clips(), PrepLaunch = Clips(), Weapon = Clips(), WeaponParticle = Clips() };
            UpgradeScript sheet = Add<UpgradeScript>("UpgradeSheet", "UpgradeSheet");
            sheet.CharacterSounds = new List<PlayerSounds> { sounds };
            sheet.SwordSounds = new List<PlayerSounds> { sounds };
            PlayerAudioScript pas = Add<PlayerAudioScript>("PlayerAudio", "PlayerAudio");
            // All four player sources share one AudioSource, so the launch test can read the
            // chosen clip from any of them.
            pas.soundAudioBounce = pas.soundAudioLaunch = pas.soundAudioAttack = pas.soundAudioAttackParticle = pas.gameObject.AddComponent<AudioSource>();
            // Three basic launch clips: the hard throw in the launch test expects LaunchBasic[1],
            // and the soft one expects LaunchLow[0].
            pas.LaunchBasic = Clips(3);
            pas.Revive = new AudioClip();
            GameObject touch = Make("Control", null, Make("TouchControl", "TouchControl").transform);
            Make("Start", null, touch.transform);
            Make("End", null, touch.transform);
            Add<LineRenderer>("Line", null, touch.transform);
            // The player's heart bar is found by its HeartPlayer tag; it starts disabled.
            HealthScript bar = Hearts(Make("HeartsBar").transform);
            bar.gameObject.tag = "HeartPlayer";
            bar.enabled = false;
            Add<RecordingScript>("Recording", "Recording");
            Add<AudioSource>("Music", "AudioAmbiance").gameObject.AddComponent<AudioAmbiance>();

            // The follow camera holds the view camera as its shake child; Screen converts world
            // points through view, so taps land on the player.
            GameObject camObj = Make("Camera", "MainCamera");
            camObj.AddComponent<Camera>();
            CamFollow follow = camObj.AddComponent<CamFollow>();
            view = Add<Camera>("View", null, camObj.transform);
            follow.camShake = view;
            follow.camDestination = Make("CamDestination");
            follow.enabled = false;

            foreach (string tag in new[] { "Gold", "Score", "TowerScore" }) Add<Text>(tag, tag);
            score = Add<HighScore>("Generation", "Generation");
            // The pit starts 6 units below the player, may rise at most to 100 and moves 0.5 per
            // turn; the turn test checks both values.
            score.MaxNumber = 100;
            lootList = Make("LootList", "LootList");
            pointsList = Make("PointsList", "PointsList");

            clock = Add<ClockScript>("Clock", "Clock");
            clock.timer = Make("Timer");
            for (int i = 0; i < 3; i++) Add<Text>("Digits", null, clock.timer.transform);
            clock.pit = Make("Pit", "Pit");
            clock.pit.transform.position = new Vector3(0, -6, 0);
            clock.pit.AddComponent<MovingPIT>().maxpos = 100;
            clock.pitSpeed = 0.5f;
            clock.enemiesIN = new List<GameObject>();

            // The game-over screen starts disabled; the player's death must enable it.
            over = Add<OverGame>("GameOver", "GameOver");
            Make("ContinuePanel", null, over.transform);
            Make("ScorePanel", null, over.transform);
            over.moneyScore = Make("Money");
            over.IphoneXHide = Add<SpriteRenderer>("Notch");
            over.banner = Make("Banner");
            over.banner.AddComponent<DailyChest>();
            over.banner.SetActive(false);
            over.enabled = false;

            // The player sits under PlayerRoot, next to the Scale/Sprite art and its Animator, on
            // the player layer with drag 3.
            GameObject root = Make("PlayerRoot");
            Make("Sprite", null, Make("Scale", null, root.transform).transform);
            GameObject p = Make("Player", "Player", root.transform);
            p.layer = PlayerLayer;
            body = p.AddComponent<Rigidbody2D>();
            body.drag = 3;
            p.AddComponent<CircleCollider2D>();
            player = p.AddComponent<PlayerScript>();
            player.anim = Add<Animator>("Anim", null, root.transform);
            player.traj = Make("Trajectory");
            for (int i = 0; i < 6; i++) Make("Dot", null, player.traj.transform);
            // Base strengths of move 5, attack 1 and push 1; the item test expects attack 1 + 2 =
            // 3.
            player.strenghMove = 5;
            player.strenghAttack = 1;
            player.strenghPush = 1;
        };
        Host.LoadScene("Infinite_Dungeon");
    }

    /// <summary>A pooled body: the pool parent at the spot, the body (collider, sounds, loot) at its origin.</summary>
    GameObject Pooled(string name, string tag, Vector3 at, int points)
    {
        GameObject go = Make(name, tag, Make(name + "Pool").transform);
        go.transform.parent.position = at;
        go.transform.localPosition = Vector3.zero;
        go.layer = CharaLayer;
        go.AddComponent<Rigidbody2D>().drag = 3;
        go.AddComponent<CircleCollider2D>();
        go.AddComponent<AudioSource>();
        Add<AudioSource>("Voice", null, go.transform);
        DropLoot loot = go.AddComponent<DropLoot>();
        loot.Loot = new List<GameObject> { coin };
        loot.PointDrop = pointDrop;
        // Points awarded on defeat: 10 for a goblin and 5 for a pot in the score checks.
        loot.points = points;
        return go;
    }

    EnemyScript Enemy(Vector3 at, int health = 1)
    {
        EnemyScript enemy = null;
        Host.Build(() =>
        {
            GameObject go = Pooled("Goblin", "Enemy", at, 10);
            Add<AudioSource>("Mouth", null, go.transform);
            go.GetComponent<DropLoot>().Goblin = true;
            enemy = go.AddComponent<EnemyScript>();
            enemy.health = health;
            enemy.anim = go.AddComponent<Animator>();
            enemy.flash = FlashOn(go.transform);
            enemy.healthScript = Hearts(go.transform.parent);
            enemy.healthScript.enemy = enemy;
            enemy.spells = new List<GameObject>();
            // The enemy hits the player on the player layer only.
            enemy.playerLayer = 1 << PlayerLayer;
            // One list of a single empty clip serves all six sound fields.
            enemy.audioFalling = enemy.audioDash = enemy.audioAttack = enemy.audioDamaged = enemy.audioDestroyed = enemy.audioDisappear = Clips();
            enemy.audioMouthOpen = new List<AudioClip>();
            enemy.bounce = new AudioClip();
        });
        return enemy;
    }

    Cactus Prop(Vector3 at, int health = 1)
    {
        Cactus prop = null;
        Host.Build(() =>
        {
            GameObject go = Pooled("Pot", "Props", at, 5);
            go.GetComponent<DropLoot>().Pot = true;
            prop = go.AddComponent<Cactus>();
            prop.health = health;
            prop.Anim = go.AddComponent<Animator>();
            prop.flash = FlashOn(go.transform);
            prop.healthScript = Hearts(go.transform.parent);
            prop.healthScript.kaktus = prop;
            prop.audioDamaged = new AudioClip();
            prop.audioDestroyed = prop.audioDisappear = Clips();
            prop.fuse = prop.Explode = new AudioClip();
            prop.range = Make("Range", null, go.transform);
        });
        return prop;
    }

    /// <summary>
    /// World point to screen pixels through the view camera, for presses and taps on the player.
    /// </summary>
    Vector2 Screen(Vector3 world) => view.WorldToScreenPoint(world);

    /// <summary>
    /// Waits for the player to report started and then for its body to slow below 0.05, so each
    /// throw starts from rest.
    /// </summary>
    void Start()
    {
        Assert.True(Host.RunUntil(() => player.started, 3));
        Assert.True(Host.RunUntil(() => body.velocity.magnitude < 0.05f, 5));
        Assert.Empty(Host.Errors);
    }

    /// <summary>Presses at the player, drags by the given screen offset over a few frames and lets go.</summary>
    void Sling(Vector2 drag)
    {
        Vector2 at = Screen(player.transform.position);
        Host.Press(at);
        Host.Step();
        for (int i = 1; i <= 3; i++)
        {
            Host.Drag(at + drag * i / 3f);
            Host.Step();
        }
        Host.Release(at + drag);
        Host.Step();
        Host.Step();
    }

    [Fact]
    public void SlingThrowsAgainstTheDragRunsOneTurnAndTheSwordKillsAnEnemyThatDropsLoot()
    {
        Floor();
        EnemyScript enemy = Enemy(new Vector3(1, 4, 0));
        Make("Glow", null, Make("Body", null, enemy.flash.transform).transform); // art without a sprite, not flashed
        Start();
        Assert.False(Everyplay.IsRecording());

        // Dragging down-left 90 by 240 px throws the player up and to the right, and starts
        // recording, the turn, the timer and the sword.
        Sling(new Vector2(-90, -240));
        Assert.True(Everyplay.IsRecording());
        Assert.True(clock.turnStarted && clock.timerRun && player.sword);
        Assert.True(body.velocity.y > 10 && body.velocity.x > 0);

        Host.Step();
        Vector2 before = body.velocity;
        // The sword hit takes the enemy from 1 to 0 health and stuns it, and the player's speed is
        // divided by 1.5.
        Host.Collide(player.gameObject, enemy.gameObject);
        Assert.Equal(0, enemy.health);
        Assert.True(enemy.stunned);
        Assert.Equal(before / 1.5f, body.velocity);
        Assert.False(enemy.healthScript.AllHearts[0].activeSelf);

        // The turn closes by itself within 5 s as turn number 1. The enemy's pool then hides,
        // scoring one goblin, 10 points, one coin and a "+10" popup.
        Assert.True(Host.RunUntil(() => !clock.turnStarted, 5));
        Assert.Equal(1, clock.numberTurn);
        Assert.True(Host.RunUntil(() => !enemy.transform.parent.gameObject.activeSelf, 3));
        Assert.Equal(1, score.GoblinDefeated);
        Assert.Equal(10, score.pointScore);
        Assert.Equal(1, lootList.transform.childCount);
        Assert.Equal("+10", pointsList.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);

        // Reactivating the pool restores health to 1 and shows the heart again.
        enemy.transform.parent.gameObject.SetActive(true);
        Assert.Equal(1, enemy.health);
        Assert.True(enemy.healthScript.AllHearts[0].activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DragStrengthSetsTheLaunchAndShortOrUiTouchesThrowNothing()
    {
        Floor();
        GameObject button = null;
        Host.Build(() =>
        {
            button = Make("PauseButton");
            button.layer = LayerMask.NameToLayer("UI");
            button.AddComponent<BoxCollider2D>();
        });
        Start();

        // A 14 px drag is too short to throw: no turn and no movement.
        Sling(new Vector2(-10, -10));
        Assert.False(clock.turnStarted);
        Assert.True(body.velocity.magnitude < 0.05f);

        // The UI-layer button placed over the player stops a full drag from throwing.
        button.transform.position = player.transform.position;
        Sling(new Vector2(-60, -180));
        Assert.False(clock.turnStarted);
        button.SetActive(false);

        PlayerAudioScript pas = GameObject.FindGameObjectWithTag("PlayerAudio").GetComponent<PlayerAudioScript>();
        // Double the drag, 60 by 180 against 30 by 90, gives more than 1.8 times the speed and
        // switches from LaunchLow[0] to LaunchBasic[1].
        Sling(new Vector2(-30, -90));
        float soft = body.velocity.magnitude;
        Assert.Same(pas.LaunchLow[0], pas.soundAudioLaunch.clip);
        Sling(new Vector2(-60, -180));
        float hard = body.velocity.magnitude;
        Assert.Same(pas.LaunchBasic[1], pas.soundAudioLaunch.clip);
        Assert.True(hard > soft * 1.8f);
        // The last two drags give the same speed within 0.01, so launch speed is capped.
        Sling(new Vector2(-300, -900));
        float capped = body.velocity.magnitude;
        Sling(new Vector2(-600, -1800));
        Assert.Equal(capped, body.velocity.magnitude, 2);
        // A throw made while the last one moves closes that turn and keeps its own open until it settles.
        Assert.Equal((3, true), (clock.numberTurn, clock.turnStarted));
        Assert.True(Host.RunUntil(() => !clock.turnStarted, 5));
        Assert.Equal(4, clock.numberTurn);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AnItemAndTheChosenHitEffectShapeTheSwordHit()
    {
        // Cleared before the floor loads.
        OpenSelectScreen.isOpen = false;
        Floor();
        EnemyScript ogre = Enemy(new Vector3(1, 14, 0), 5);
        Host.Build(() =>
        {
            CreateParticle look = Add<CreateParticle>("Cosmetic");
            look.particle = Host.Asset(() => Add<FollowTarget>("Slash").gameObject);
            look.particleDist = 0.5f;
            look.particleWait = 0.2f;
            look.rotate = true;
            look.trailColor = Color.white;
            ItemScript item = Add<ItemScript>("Ring");
            item.attackUp = 2;
            item.weightUp = 1;
        });
        Start();
        // The ring's item bonus raises attack from 1 to 3 and drag from 3 to 4.
        Assert.Equal((3, 4f), (player.strenghAttack, body.drag));
        Assert.False(player.particle.activeSelf);

        Sling(new Vector2(-60, -180));
        Host.Collide(player.gameObject, ogre.gameObject);
        // A hit for 3 takes the 5-health ogre to 2.
        Assert.Equal(2, ogre.health);
        Assert.True(player.particle.activeSelf);
        Assert.Same(ogre.gameObject, player.particle.GetComponent<FollowTarget>().target);
        // The slash effect follows the ogre, closing at least 0.3 of the gap in 0.1 s, and is gone
        // 0.25 s after the hit.
        float gap = Vector3.Distance(player.particle.transform.position, ogre.transform.position);
        Host.Run(0.1f);
        Assert.True(Vector3.Distance(player.particle.transform.position, ogre.transform.position) < gap - 0.3f);
        Host.Run(0.15f);
        Assert.False(player.particle.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HitsTakeTheSpareHeartFirstThenTheLastOneEndsTheRun()
    {
        // One saved spare heart gives the bar one spare-heart object.
        PlayerPrefs.SetInt("HealthTemp", 1);
        Floor();
        EnemyScript cactus = Enemy(new Vector3(0, 2, 0));
        cactus.Kaktus = true;
        cactus.strengh = 1;
        Start();
        HealthScript hearts = player.healthScript;
        Assert.Single(hearts.AllHeartsTemp);

        // Touching the cactus while standing still leaves health at 1 and plays the Stunned
        // animation.
        Host.Collide(player.gameObject, cactus.gameObject);
        Assert.Equal(1, player.health);
        Assert.True(player.anim.GetBool("Stunned"));

        Sling(new Vector2(-60, -180));
        // Hit after a throw: the spare heart goes first, the main heart stays, and the saved
        // HealthTemp drops to 0.
        Host.Collide(player.gameObject, cactus.gameObject);
        Assert.Equal((1, 0), (player.health, player.healthTemp));
        Assert.False(hearts.AllHeartsTemp[0].activeSelf);
        Assert.True(hearts.AllHearts[0].activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("HealthTemp"));

        // A second contact straight after costs nothing.
        Host.Collide(player.gameObject, cactus.gameObject);
        Assert.Equal(1, player.health);

        // After a tap on the player, the next contact takes the last heart. It saves Health 0,
        // enables the game-over screen, plays Dead and counts one death.
        Host.Tap(Screen(player.transform.position));
        Host.Collide(player.gameObject, cactus.gameObject);
        Assert.Equal(0, player.health);
        Assert.False(hearts.AllHearts[0].activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("Health"));
        Assert.True(over.enabled);
        Assert.True(player.anim.GetBool("Dead"));
        Assert.Equal(1, data.deathTotal);
        // 0.6 s later time runs at normal speed again, and pressing on the dead player does not
        // start aiming.
        Host.Run(0.6f);
        Assert.Equal(1, Time.timeScale);
        Host.Press(Screen(player.transform.position));
        Host.Step();
        Assert.False(player.aiming);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AnEnemyOrPropKnockedDownAndLeftStaysDamagedWhileItFlies()
    {
        Floor();
        EnemyScript enemy = Enemy(new Vector3(-1, -3, 0), 3);
        Cactus pot = Prop(new Vector3(-2, -3, 0), 3);
        Start();
        // Push 5; the up-right drag throws the player down-left into the enemy and pot below it.
        player.strenghPush = 5;
        Sling(new Vector2(30, 90));
        Host.Collide(player.gameObject, enemy.gameObject);
        Host.Collide(player.gameObject, pot.gameObject);
        Host.Run(0.1f);
        // Both are knocked downward faster than 3 and stay damaged while flying, then recover
        // within 3 s.
        Assert.True(enemy.damaged && enemy.GetComponent<Rigidbody2D>().velocity.y < -3);
        Assert.True(pot.damaged && pot.GetComponent<Rigidbody2D>().velocity.y < -3);
        Assert.True(Host.RunUntil(() => !enemy.damaged && !pot.damaged, 3));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ASquishStopsTheRunningShakeAndItsOwnShakeEndsCentred()
    {
        Floor();
        Start();
        CamFollow follow = view.transform.parent.GetComponent<CamFollow>();
        // A shake of 1 for 0.2 s is interrupted after 0.1 s by the squish's own shake. By 0.6 s
        // the view is back at local zero and the shake flag is off.
        follow.StartScreenShake(1, 0.2f);
        Host.Run(0.1f);
        player.Squish();
        Host.Run(0.6f);
        Assert.Equal((Vector3.zero, false), (view.transform.localPosition, follow.shake));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EachSpareHeartRewardTopsTheSpareHeartsUpToItsCount()
    {
        PlayerPrefs.SetInt("HealthTemp", 1);
        Floor();
        Start();
        // Rewards of 2 and then 3 leave 3 spare hearts, not 1 + 2 + 3; each reward tops the count
        // up to its number.
        player.healthScript.AddTempHeart(2);
        player.healthScript.AddTempHeart(3);
        Assert.Equal(3, player.healthScript.AllHeartsTemp.Count);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UpgradeMenuFliesItsThreeDrawnOffersToTheirSlots()
    {
        ChooseUpgrades menu = null;
        GameObject[] slots = new GameObject[3];
        // Each category holds one hidden offer, and the three slots sit at x -2, 0 and 2.
        Host.Build(() =>
        {
            menu = Add<ChooseUpgrades>("Upgrades");
            menu.gameObject.AddComponent<SpriteRenderer>();
            menu.Swords = Make("Swords");
            menu.Shields = Make("Shields");
            menu.Consumables = Make("Consumables");
            for (int i = 0; i < 3; i++)
            {
                Make("Offer", null, new[] { menu.Swords, menu.Shields, menu.Consumables }[i].transform).SetActive(false);
                slots[i] = Make("Slot");
                slots[i].transform.position = new Vector3(2 * i - 2, 1, 0);
            }
            (menu.pos01, menu.pos02, menu.pos03) = (slots[0], slots[1], slots[2]);
            menu.gameObject.SetActive(false);
        });
        // The list is drawn before the menu is shown; 2 s later each drawn offer is shown in its
        // slot, in order.
        menu.GenerateRandomList();
        menu.gameObject.SetActive(true);
        Host.Run(2);
        for (int i = 0; i < 3; i++) Assert.True(menu.randomList[i].activeSelf && menu.randomList[i].transform.position == slots[i].transform.position);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EachThrowRunsATurnDashersDashStunnedOnesWaitAndThePitSpeedsUpWithDistance()
    {
        Floor();
        score.infinite = true;
        EnemyScript dasher = Enemy(new Vector3(2, 13, 0));
        EnemyScript dazed = Enemy(new Vector3(-2, 13, 0));
        foreach (EnemyScript e in new[] { dasher, dazed })
        {
            e.Dash = true;
            // Both dashers wait 0.1 s and dash at speed 5.
            e.timeMin = e.timeMax = 0.1f;
            e.strenghSpeed = 5;
        }
        Start();
        // Stunned after Start, so this one waits out the first turn and only dashes on the second.
        dazed.stunned = true;
        MovingPIT pit = clock.pit.GetComponent<MovingPIT>();
        float pitY = clock.pit.transform.position.y;

        Sling(new Vector2(-60, -180));
        Host.Run(0.3f);
        Assert.True(dasher.anim.GetBool("Attack"));
        Assert.True(dasher.GetComponent<Rigidbody2D>().velocity.magnitude > 1);
        Assert.Equal(Vector2.zero, dazed.GetComponent<Rigidbody2D>().velocity);
        Assert.False(dazed.stunned);
        Host.Run(0.4f);
        // By 0.7 s after the throw the pit has risen between pitSpeed (0.5) and 0.6, with maxpos
        // still 100.
        Assert.InRange(clock.pit.transform.position.y - pitY, clock.pitSpeed, clock.pitSpeed + 0.1f);
        Assert.Equal(100, pit.maxpos);

        Assert.True(Host.RunUntil(() => !clock.turnStarted, 5));
        // With the distance at 600, the next turn sets the pit speed to 3 and maxpos to 7.
        score.distance = 600;
        Sling(new Vector2(60, 180));
        Host.Run(0.6f);
        Assert.Equal((3f, 7f), (pit.speed, pit.maxpos));
        Assert.True(dazed.GetComponent<Rigidbody2D>().velocity.magnitude > 1);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AStoneMovesOnATurnAndCrushesWhatItPinsAgainstAWall()
    {
        Floor();
        EnemyScript pinned = Enemy(new Vector3(1.6f, 0, 0));
        pinned.dropScript = pinned.GetComponent<DropLoot>();
        // A drop chance of 1, yet a body crushed by the stone leaves no loot.
        pinned.GetComponent<DropLoot>().dropChance = 1;
        StoneScript stone = null;
        PlayStoneSounds sounds = null;
        GameObject block = Host.Asset(() =>
        {
            GameObject root = Make("Stone");
            Make("Shadow", null, root.transform);
            GameObject body = Make("Body", null, root.transform);
            body.AddComponent<Rigidbody2D>();
            sounds = body.AddComponent<PlayStoneSounds>();
            sounds.audi01 = body.AddComponent<AudioSource>();
            sounds.Squish = new AudioClip();
            sounds.Move = new AudioClip();
            sounds.hitWall = new AudioClip();
            // Two probes half a unit behind the block, 0.2 above and below its middle.
            Make("Probe", null, body.transform).transform.localPosition = new Vector3(-0.5f, 0.2f, 0);
            Make("Probe", null, body.transform).transform.localPosition = new Vector3(-0.5f, -0.2f, 0);
            return root;
        });
        Host.Build(() =>
        {
            GameObject wall = Make("Wall");
            wall.layer = WallLayer;
            wall.AddComponent<BoxCollider2D>();
            // The wall is at x 2.3, just past the pinned enemy at 1.6 and the stone's end point at
            // x 1.
            wall.transform.position = new Vector3(2.3f, 0, 0);
            stone = Add<StoneScript>("Crusher", "EnemyStone");
            stone.stone = block;
            stone.points = new List<Transform>();
            foreach (float x in new[] { -3f, 1f })
            {
                Transform point = Make("Point", null, stone.transform).transform;
                point.position = new Vector3(x, 0, 0);
                Make("Mark", null, point);
                stone.points.Add(point);
            }
            stone.speedStart = 0.3f;
            stone.walls = 1 << WallLayer;
            stone.chara = (1 << CharaLayer) | (1 << PlayerLayer);
        });
        Start();
        // The stone starts on its first point at x -3; within 0.5 s of the throw it reaches x 1.
        Assert.Equal(-3, stone.Stone.transform.position.x, 3);

        Sling(new Vector2(-60, -180));
        Host.Run(0.5f);
        Assert.Equal(1, stone.Stone.transform.position.x, 3);
        // Pinned against the wall, the enemy plays Squish, loses its collider and counts as a
        // defeated goblin, and the stone plays its Squish clip.
        Assert.True(pinned.anim.GetBool("Squish"));
        Assert.False(pinned.GetComponent<CircleCollider2D>().enabled);
        Assert.Equal(1, score.GoblinDefeated);
        Assert.Same(stone.Stone.GetComponent<PlayStoneSounds>().Squish, stone.Stone.GetComponent<AudioSource>().clip);
        Assert.True(Host.RunUntil(() => !pinned.transform.parent.gameObject.activeSelf, 2));
        Assert.Equal(0, lootList.transform.childCount);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AVolleyChainStopsOnAStunAndOnlyOneRestartsAfterTheTurn()
    {
        Floor();
        EnemyScript wizard = Enemy(new Vector3(3, 5, 0), 3);
        GameObject bolts = null;
        Host.Build(() =>
        {
            // Throws constantly every second at speed 2, turning the wand whose Tip sits 0.6
            // ahead.
            wizard.throwConstant = wizard.rotate = true;
            wizard.timeThrow = 1;
            wizard.strenghSpeed = 2;
            wizard.Spell = Prefab("Spell");
            wizard.projectile = Prefab("Bolt", "Trail", "Ball");
            wizard.projectile.transform.GetChild(1).gameObject.AddComponent<Rigidbody2D>();
            bolts = Make("Bolts");
            wizard.projectileList = bolts;
            GameObject wand = Make("Wand", null, wizard.transform);
            Make("Tip", null, wand.transform).transform.localPosition = new Vector3(0.6f, 0, 0);
            wizard.wand = new[] { wand };
        });
        Start();
        // At least one bolt is out by the end of Start, and more follow within 3 s.
        int fired = bolts.transform.childCount;
        Assert.True(fired >= 1);
        Assert.True(Host.RunUntil(() => bolts.transform.childCount > fired, 3));

        Sling(new Vector2(-60, -180));
        Host.Collide(player.gameObject, wizard.gameObject);
        // The sword hit stuns the wizard and hides its first spell.
        Assert.True(wizard.stunned);
        Assert.False(wizard.spells[0].activeSelf);
        Assert.True(Host.RunUntil(() => !clock.turnStarted, 5));
        Sling(new Vector2(-60, -180));
        // After the next throw it recovers within 1 s.
        Assert.True(Host.RunUntil(() => !wizard.stunned, 1));
        fired = bolts.transform.childCount;
        Host.Run(6.5f);
        // 3 or 4 new bolts over the next 6.5 s.
        Assert.InRange(bolts.transform.childCount - fired, 3, 4);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void APropBreaksAfterItsHitsPassesTheHitOnAndComesBackWhole()
    {
        Floor();
        Cactus pot = Prop(new Vector3(1, 14, 0), 3);
        Cactus jar = Prop(new Vector3(2, 14, 0));
        // Looping sound on the pot, checked after it comes back.
        pot.loopSound = true;
        Start();

        Sling(new Vector2(-60, -180));
        Host.Collide(player.gameObject, pot.gameObject);
        Assert.Equal(2, pot.health);
        Assert.True(pot.damaged && pot.Anim.GetBool("Damaged"));
        // One hit from 3: the hearts read on, on, off.
        Assert.Equal(new[] { true, true, false }, pot.healthScript.AllHearts.ConvertAll(h => h.activeSelf));
        // The flying pot breaks the 1-health jar and loses one health itself, leaving it at 1.
        Host.Collide(pot.gameObject, jar.gameObject);
        Assert.Equal((0, 1), (jar.health, pot.health));
        Host.Run(0.2f);
        Host.Collide(player.gameObject, pot.gameObject);
        Assert.Equal(0, pot.health);

        Assert.True(Host.RunUntil(() => !pot.transform.parent.gameObject.activeSelf && !jar.transform.parent.gameObject.activeSelf, 3));
        Assert.Equal(2, score.PotBroken);
        // Two pots broken for 15 points: 5 + 5 × 2.
        Assert.Equal(5 + 5 * 2, score.pointScore);

        // Reactivated, the pot is back to 3 health and full hearts at local zero. Its looping
        // voice, on child 0, starts only after the pool is put back at (1, 14) and a second
        // passes.
        pot.transform.parent.gameObject.SetActive(true);
        Assert.Equal(3, pot.health);
        Assert.True(pot.healthScript.AllHearts.TrueForAll(h => h.activeSelf));
        Assert.Equal(Vector3.zero, pot.transform.localPosition);
        AudioSource voice = pot.transform.GetChild(0).GetComponent<AudioSource>();
        Assert.False(voice.isPlaying);
        pot.transform.parent.position = new Vector3(1, 14, 0);
        Host.Run(1f);
        Assert.True(voice.isPlaying);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void APropWithNoBodyLootOrRoundColliderTakesFlameAndSpikesAndBreaks()
    {
        Floor();
        Cactus crate = Prop(new Vector3(1, 14, 0), 2), spiny = Prop(new Vector3(2, 14, 0)), fire = Prop(new Vector3(0, 14, 0));
        Host.Build(() =>
        {
            // Removes the rigidbody, loot and round collider so the prop runs on a box collider
            // alone.
            foreach (Component c in new Component[] { crate.GetComponent<Rigidbody2D>(), crate.GetComponent<DropLoot>(), crate.GetComponent<CircleCollider2D>() }) Object.Destroy(c);
            crate.gameObject.AddComponent<BoxCollider2D>();
        });
        // spiny and fire each deal 1 damage, and fire also counts as a flame that cannot be hurt.
        spiny.Kaktus = fire.flame = fire.invicible = true;
        spiny.strengh = fire.strengh = 1;
        Start();

        // The flame takes the crate from 2 to 1, and the spikes finish it; its pool then hides and
        // the box collider is off.
        Host.Trigger(fire.gameObject, crate.gameObject, "Stay");
        Assert.Equal(1, crate.health);
        Host.Collide(spiny.gameObject, crate.gameObject);
        Assert.Equal(0, crate.health);
        Assert.True(Host.RunUntil(() => !crate.transform.parent.gameObject.activeSelf, 3));
        Assert.False(crate.GetComponent<BoxCollider2D>().enabled);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BombsBlastWhatIsNearThemAndASquishedFuseCountsOnce()
    {
        Floor();
        // The bomb waits bombwait 1 after breaking. The targets sit 1 (near), 3 (far) and 1.2
        // (goblin) units away.
        Cactus bomb = Prop(new Vector3(0, 30, 0));
        bomb.Bomb = true;
        bomb.bombwait = 1;
        bomb.strengh = 1;
        Cactus near = Prop(new Vector3(1, 30, 0), 2);
        Cactus far = Prop(new Vector3(3, 30, 0), 2);
        EnemyScript goblin = Enemy(new Vector3(-1.2f, 30, 0), 2);
        Bomb mine = null;
        EnemyScript victim = Enemy(new Vector3(11.5f, 40, 0), 2);
        Host.Build(() =>
        {
            mine = Add<Bomb>("Mine", null, Make("MinePool").transform);
            mine.transform.position = new Vector3(10, 40, 0);
            mine.strengh = 1;
            mine.explosion = Make("Explosion", null, mine.transform);
            mine.explosion.SetActive(false);
        });
        Start();

        // Breaking the bomb counts once and shows its range; the blast has not yet reached near
        // after 0.5 s.
        bomb.Damage(1);
        Assert.Equal(1, score.BombBroken);
        Assert.True(bomb.range.activeSelf);
        Host.Run(0.5f);
        Assert.Equal(2, near.health);
        // Squishing the lit bomb does not count a second break. The blast takes 1 from near and
        // the goblin, misses far and pushes the goblin toward -x, away from the bomb.
        bomb.Squish();
        Host.Run(0.2f);
        Assert.Equal(1, score.BombBroken);
        Assert.Equal((1, 1, 2), (near.health, goblin.health, far.health));
        Assert.True(goblin.GetComponent<Rigidbody2D>().velocity.x < 0);
        Assert.True(Host.RunUntil(() => !bomb.transform.parent.gameObject.activeSelf, 2));
        Assert.False(bomb.range.activeSelf);

        // The player's touch arms the mine; the victim 1.5 units away is hit when it explodes
        // between 1.9 and 2.1 s, and the mine's pool hides within 0.5 s.
        Host.Collide(mine.gameObject, player.gameObject);
        Host.Step();
        Host.Collide(mine.gameObject, victim.gameObject);
        Host.Run(1.9f);
        Assert.False(mine.explosion.activeSelf);
        Host.Run(0.2f);
        Assert.Equal(1, victim.health);
        Assert.True(Host.RunUntil(() => !mine.transform.parent.gameObject.activeSelf, 0.5f));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AFlameBurnsWhileUpAndSetsAnEnemyOnFireOnce()
    {
        Floor();
        EnemyScript goblin = Enemy(new Vector3(-3, 20, 0), 3);
        EnemyScript later = Enemy(new Vector3(-3, 21, 0), 3);
        Cactus fire = null;
        Host.Build(() =>
        {
            GameObject flame = Make("Flame", "Props");
            flame.transform.position = new Vector3(-3, 20, 0);
            flame.AddComponent<CircleCollider2D>();
            flame.AddComponent<AudioSource>();
            Add<AudioSource>("Loop", null, flame.transform);
            fire = flame.AddComponent<Cactus>();
            fire.invicible = true;
            fire.strengh = 1;
            fire.audioDamaged = new AudioClip();
            FlameScript script = flame.AddComponent<FlameScript>();
            // Starts rising with 2 s up and 2 s down; it only burns once up, 0.4 s in.
            script.startUp = true;
            script.timeUp = script.timeDown = 2;
            script.anim = flame.AddComponent<Animator>();
            script.audioFlameUp = script.audioFlameDown = new AudioClip();
        });
        Assert.True(fire.GetComponent<FlameScript>().anim.GetBool("GoBig"));
        Assert.False(fire.flame);
        Host.Run(0.4f);
        Assert.True(fire.flame);

        // Two Stay contacts cost the goblin only 1 health; it is set on fire and its combo reads
        // 2.
        Host.Trigger(fire.gameObject, goblin.gameObject, "Stay");
        Host.Trigger(fire.gameObject, goblin.gameObject, "Stay");
        Assert.Equal(2, goblin.health);
        Assert.True(goblin.OnFire);
        Assert.Equal(2, goblin.dropScript.combo);

        // Down by 2.2 s and playing GoSmall, it no longer hurts, and 2.2 s later it is up again.
        Host.Run(1.8f);
        Assert.False(fire.flame);
        Assert.True(fire.GetComponent<FlameScript>().anim.GetBool("GoSmall"));
        Host.Trigger(fire.gameObject, later.gameObject, "Stay");
        Assert.Equal(3, later.health);
        Host.Run(2.2f);
        Assert.True(fire.flame);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HazardsMoveBetweenTheirPointsAndTimedPiecesToggle()
    {
        Floor();
        MovingHazard saw = null;
        Trap trap = null;
        SetInactive puff = null;
        StoneSpitFire ball = null;
        Animator liveEye = null, deadEye = null;
        Host.Build(() =>
        {
            saw = Add<MovingHazard>("Saw");
            saw.translate = true;
            saw.speed = 5;
            saw.wait = 1;
            saw.hazard = Prefab("Blade", "Base", "Edge");
            // The Edge child is tagged Finish so the test can find the moving blade instance by
            // tag.
            saw.hazard.transform.GetChild(1).gameObject.tag = "Finish";
            saw.points = new List<GameObject>();
            foreach (float x in new[] { 0f, 2f })
            {
                SpriteRenderer point = Add<SpriteRenderer>("Point");
                point.transform.position = new Vector3(x, 40, 0);
                saw.points.Add(point.gameObject);
            }
            trap = Add<Trap>("Spikes");
            trap.trap = Make("Blades", null, trap.transform);
            // The trap shows its blades one second in and hides them again later.
            trap.scds = 1;
            puff = Add<SetInactive>("Puff");
            ball = Add<StoneSpitFire>("Fireball");
            ball.transform.localScale = new Vector3(0.3f, 0.3f, 1);
            // The fireball grows from 0.3 to 1 on its way to the target at (0, 2).
            ball.MaxSize = 1;
            ball.trajectory = Make("Target");
            ball.trajectory.transform.position = new Vector3(0, 2, 0);
            // Two eyed cacti, one alive and one at 0 health; only the live one blinks.
            foreach (int health in new[] { 1, 0 })
            {
                GameObject root = Make("Cactus");
                Animator eye = Add<Animator>("Eye", null, Make("Face", null, root.transform).transform);
                eye.gameObject.AddComponent<EyeScript>();
                Add<Cactus>("Body", "Props", root.transform).health = health;
                if (health > 0) liveEye = eye; else deadEye = eye;
            }
        });
        Assert.True(liveEye.GetBool("Blinking"));
        Assert.False(deadEye.GetBool("Blinking"));
        Host.Step();
        GameObject blade = GameObject.FindGameObjectWithTag("Finish");
        // The saw hides its path markers, and the trap starts with its blades hidden.
        Assert.False(saw.points[0].GetComponent<SpriteRenderer>().enabled);
        Assert.False(trap.trap.activeSelf);

        Host.Run(0.7f);
        // At speed 5 the blade covers the 2 units by 0.7 s and then waits its second there. By 0.7
        // s the fireball has also reached its target at full size.
        Assert.Equal(new Vector3(2, 40, 0), blade.transform.position);
        Assert.Equal(new Vector3(0, 2, 0), ball.transform.position);
        Assert.Equal(new Vector3(1, 1, 1), ball.transform.localScale);
        Host.Run(0.4f);
        Assert.Equal(new Vector3(2, 40, 0), blade.transform.position);
        Assert.True(trap.trap.activeSelf);
        Assert.False(puff.gameObject.activeSelf);
        Host.Run(1.2f);
        // After its wait the blade is back at x 0 by 2.3 s, and the trap has hidden its blades
        // again.
        Assert.Equal(new Vector3(0, 40, 0), blade.transform.position);
        Assert.False(trap.trap.activeSelf);
        Assert.Empty(Host.Errors);
    }
}
