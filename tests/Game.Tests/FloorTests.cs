/*
 * Exercises the dungeon floor in a simulated scene host. The tests cover which dungeon or castle
 * section is built, how its blocks are dressed and later culled, how enemies and props fall
 * through holes and pits, how the pit rises, and how coins, traps, themes and low-end detection
 * behave. Each test first calls Dungeon, which registers a builder for the "Infinite_Dungeon"
 * scene and loads it, so the fields hold that scene's objects and a test's own callback adds its
 * objects last. The static helpers build prefabs whose child order the assertions index into, so
 * reordering children in a helper breaks the tests. Each test ends by requiring an empty
 * Host.Errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J9: building and dressing the floor; J13: holes and the rising pit.</summary>
public class FloorTests : GameTest
{
    /// <summary>
    /// Shared save data, assigned only when DataScript.gameData is null at build time, so a reload
    /// keeps pointing at the same save.
    /// </summary>
    DataScript data;
    /// <summary>
    /// The object tagged "Generation"; tests read its counters (EnemiesFall, GoblinDefeated,
    /// pointScore) and switch its theme and infinite flags.
    /// </summary>
    HighScore gen;
    /// <summary>
    /// Lives on the Generation object and supplies the hole sprites and bottom tint that dressed
    /// blocks are compared against.
    /// </summary>
    BackgroundSelect look;
    PlayerScript player;
    Camera cam;
    /// <summary>
    /// The two blank sprites handed to the RandomBackground prefab; walls and hole backgrounds are
    /// checked with Assert.Contains against this list.
    /// </summary>
    List<Sprite> bg;
    /// <summary>
    /// Pool parents tagged EnemyList, LootList and PointsList; tests count their children to see
    /// spawns and score popups.
    /// </summary>
    GameObject enemies, loot, points;

    /// <summary>
    /// The dungeon scene: the save kept from the splash, camera, the player's ball (its own throw job, J10, is
    /// not run: its script stays disabled and the test moves it), the Generation object, the pools and the spare floor.
    /// </summary>
    void Dungeon(Action build = null)
    {
        // The builder runs on every load of the scene, not only the first (the low-end test counts
        // three runs), so the fields always refer to the latest load's objects.
        Host.SceneBuilders["Infinite_Dungeon"] = () =>
        {
            // The guard lets a reload keep the existing save (Medal, lowEndDevice,
            // numbCheckLowEnd) instead of replacing it.
            if (DataScript.gameData == null)
            {
                data = GameData();
                data.FirstDailyChest = true;
            }
            cam = Add<Camera>("Camera", "MainCamera");
            player = Add<PlayerScript>("Player", "Player");
            player.enabled = false;
            // Health 1 keeps the player alive; the pit test drops it to 0 to check that the pit
            // stops rising.
            player.health = 1;
            gen = Add<HighScore>("Generation", "Generation");
            // Theme 2 selects the FaceDesert flags in the block prefab, so Face1 is the face
            // expected active on every block.
            gen.theme = 2;
            gen.MaxNumber = 100;
            look = gen.gameObject.AddComponent<BackgroundSelect>();
            bg = Blanks<Sprite>(2);
            // The backdrop is an asset, and its RandomBackground gets the shared bg list, so every
            // sprite it hands out can be checked against bg.
            look.background = Host.Asset(() => Add<RandomBackground>("Backdrop").gameObject);
            look.background.AddComponent<SpriteRenderer>();
            look.background.GetComponent<RandomBackground>().BG = bg;
            look.HoleBottom = new Sprite();
            look.HoleUp = new Sprite();
            // Red makes the bottom half's tint distinguishable from the default colour.
            look.HoleBottomColor = Color.red;
            foreach (string t in new[] { "Gold", "Score", "TowerScore" }) Add<Text>(t, t);
            foreach (string t in new[] { "BGList", "PropList" }) Make(t, t);
            enemies = Make("EnemyList", "EnemyList");
            loot = Make("LootList", "LootList");
            points = Make("PointsList", "PointsList");
            GameObject empty = Make("EmptyFloor", "EmptyFloor");
            // Parked at y -50, so the floor test can prove it was moved to the origin once the
            // player climbed.
            empty.transform.position = new Vector3(0, -50, 0);
            // Left is child 0 and Right child 1; the floor test reads them by index and expects
            // both to take bg[1].
            Add<SpriteRenderer>("Left", null, empty.transform);
            Add<SpriteRenderer>("Right", null, empty.transform);
            // Runs after the shared scene exists, so a test's callback can use data, gen, enemies
            // and the other fields.
            build?.Invoke();
        };
        Host.LoadScene("Infinite_Dungeon");
    }

    /// <summary>
    /// Registers an empty prefab whose name and tag are both name; dungeon picks are later
    /// identified by finding an instance by that tag.
    /// </summary>
    static GameObject Bare(string name) => Host.Asset(() => Make(name, name));

    /// <summary>
    /// Searches direct children only and returns the first match, or null when none has that name,
    /// so a misspelt or nested name surfaces as a NullReferenceException in the calling assertion.
    /// </summary>
    static Transform Child(Transform t, string name)
    {
        foreach (Transform c in t) if (c.name == name) return c;
        return null;
    }

    /// <summary>A block prefab: two traps, theme faces, a hole with its two halves, a spawn point, start pillars and a wall.</summary>
    static GameObject Block(GameObject goblin)
    {
        // Child order matters: Hole holds HoleBottom then HoleUp, which the floor test reads as
        // GetChild(0) and GetChild(1). Spawn sits at local (2, 3); inside the mirrored dungeon and
        // a block at y 10, it lands at world (-2, 13).
        GameObject b = Make("Block");
        Traps(b.AddComponent<BlockScript>(), 2);
        BlockFace face = b.AddComponent<BlockFace>();
        for (int i = 0; i < 2; i++) face.Faces.Add(Make("Face" + i, null, b.transform));
        // Each flag list runs parallel to Faces: entry i says whether Faces[i] shows in that
        // theme.
        face.FacePrairie = new List<bool> { true, false };
        face.FaceDesert = new List<bool> { false, true };
        GameObject hole = Make("Hole", "Hole", b.transform);
        // Only the bottom half sets HoleBottom, which tells the two HoleSprite components apart.
        Add<SpriteRenderer>("HoleBottom", null, hole.transform).gameObject.AddComponent<HoleSprite>().HoleBottom = true;
        Add<SpriteRenderer>("HoleUp", null, hole.transform).gameObject.AddComponent<HoleSprite>();
        CreateEnemy spawn = Add<CreateEnemy>("Spawn", null, b.transform);
        spawn.Enemylist = true;
        spawn.enemy = goblin;
        spawn.transform.localPosition = new Vector3(2, 3, 0);
        Add<StartPillars>("Pillars", null, b.transform);
        Add<SpriteRenderer>("Wall", null, b.transform).gameObject.AddComponent<BGFlip>();
        return b;
    }

    /// <summary>
    /// Every trap starts inactive, so a trap seen active was switched on by BlockScript; Traps[i]
    /// lines up with the child named "Trap" + i.
    /// </summary>
    static void Traps(BlockScript b, int count)
    {
        for (int i = 0; i < count; i++)
        {
            b.Traps.Add(Make("Trap" + i, null, b.transform));
            b.Traps[i].SetActive(false);
        }
    }

    /// <summary>A castle prefab: four quarter dungeons and the last one, each building the floor from block.</summary>
    static CloudDungeon Castle(string tag, GameObject block) => Host.Asset(() =>
    {
        // Indices 0 to 3 are the quarter dungeons and 4 is the last one. The castle test expects
        // level 8 of 8 floors to pick Dungeon4, level 0 of 8 to pick Dungeon0, and level 13 of 14
        // or 16 to pick Dungeon3.
        CloudDungeon cd = Add<CloudDungeon>("Castle", tag);
        for (int i = 0; i < 5; i++) cd.Dungeons.Add(DungeonPrefab("Dungeon" + i, block));
        return cd.gameObject;
    }).GetComponent<CloudDungeon>();

    /// <summary>A castle dungeon prefab (inactive, mirrored) whose child 0 builds the floor from the given blocks.</summary>
    static GameObject DungeonPrefab(string name, params GameObject[] blocks) => Host.Asset(() =>
    {
        GameObject d = Make(name, name);
        // Child 0 of the dungeon is the Generation that lays out the given blocks; the tests read
        // it with GetChild(0).
        Add<Generation>("Gen", null, d.transform).Blocks = new List<GameObject>(blocks);
        // The x scale of -1 mirrors everything under the dungeon, which is why spawned enemies end
        // at x -2 and hole backgrounds report a negative lossyScale.
        d.transform.localScale = new Vector3(-1, 1, 1);
        // Kept inactive as a prefab; tests inspect the instance that the castle exposes through
        // dung.
        d.SetActive(false);
        return d;
    });

    [Fact]
    public void FloorFollowsTowerLevelAndMedalAndItsBlocksAreDressedThenCulled()
    {
        // Tower 1, level 2 of 8 floors; with Medal 2 set below, the pick is expected from
        // DungeonMedium, whose second entry is the castle.
        PlayerPrefs.SetInt("Tower", 1);
        PlayerPrefs.SetInt("Level", 2);
        PlayerPrefs.SetInt("NumberFloors", 8);
        GameObject goblin = Host.Asset(() => Make("Goblin"));
        GameObject block = Host.Asset(() => Block(goblin));
        CloudDungeon castle = Castle("Castle", block);
        // Two entries in level_03 yield the two blocks counted in the floor.
        castle.level_03 = new List<int> { 0, 0 };
        Dungeon(() =>
        {
            data.Medal = 2;
            // The pool is filled from goblin before the blocks spawn; the later count of three
            // children against two active enemies leaves one pooled copy unused.
            enemies.AddComponent<CreateDuplicateChildren>().list.Add(goblin);
            CreateDungeon maker = Add<CreateDungeon>("CreateDungeon");
            maker.DungeonEasy = new List<GameObject> { Bare("E0"), Bare("E1") };
            maker.DungeonMedium = new List<GameObject> { Bare("M0"), castle.gameObject };
            maker.DungeonHard = new List<GameObject> { Bare("H0"), Bare("H1") };
            maker.TutoDungeon = Bare("Tuto");
        });
        // Half a second lets the dungeon, castle and floor build and lets the blocks dress
        // themselves before anything is checked.
        Host.Run(0.5f);

        // Only the chosen castle exists; no other candidate prefab was instantiated, so nothing
        // carries their tags.
        foreach (string other in new[] { "E1", "M0", "H1", "Tuto" }) Assert.Null(GameObject.FindGameObjectWithTag(other));
        GameObject dung = GameObject.FindGameObjectWithTag("Castle").GetComponent<CloudDungeon>().dung;
        // Level 2 of 8 falls in the second quarter, so the second quarter dungeon, Dungeon1, is
        // expected.
        Assert.Equal("Dungeon1(Clone)", dung.name);
        Generation floor = dung.transform.GetChild(0).GetComponent<Generation>();
        Assert.Equal(2, floor.transform.childCount);
        for (int i = 0; i < 2; i++)
        {
            Transform b = floor.transform.GetChild(i);
            // Blocks stack 10 units apart from y 0, so block i sits at y i * 10.
            Assert.Equal(i * 10, b.position.y, 3);
            // Of the two traps, Trap1 is the one expected active.
            Assert.True(Child(b, "Trap1").gameObject.activeSelf);
            Assert.False(Child(b, "Face0").gameObject.activeSelf);
            Assert.True(Child(b, "Face1").gameObject.activeSelf);
            // Both pillars and the spawn point are expected inactive once dressing and spawning
            // finish.
            Assert.False(Child(b, "Pillars").gameObject.activeSelf);
            Assert.False(Child(b, "Spawn").gameObject.activeSelf);
            Assert.Contains(Child(b, "Wall").GetComponent<SpriteRenderer>().sprite, bg);
            Transform hole = Child(b, "Hole");
            SpriteRenderer bottom = hole.GetChild(0).GetComponent<SpriteRenderer>(), up = hole.GetChild(1).GetComponent<SpriteRenderer>();
            Assert.Same(look.HoleBottom, bottom.sprite);
            Assert.Equal(Color.red, bottom.color);
            Assert.Same(look.HoleUp, up.sprite);
            Transform back1 = bottom.transform.GetChild(0), back2 = up.transform.GetChild(0);
            Assert.Contains(back1.GetComponent<SpriteRenderer>().sprite, bg);
            // The two halves of a hole share one background sprite.
            Assert.Same(back1.GetComponent<SpriteRenderer>().sprite, back2.GetComponent<SpriteRenderer>().sprite);
            // The backgrounds are mirrored with the flipped block, like the hole they sit in.
            Assert.True(back1.lossyScale.x < 0 && back2.lossyScale.x < 0);
        }
        // The two spawn points took copies from the pool that CreateDuplicateChildren filled, mirrored and shrunk.
        Assert.Equal(3, enemies.transform.childCount);
        var placed = new List<float>();
        foreach (Transform e in enemies.transform)
        {
            // Skips the pooled copy that stayed inactive.
            if (!e.gameObject.activeSelf) continue;
            placed.Add(e.position.y);
            Assert.Equal(-2, e.position.x, 3);
            // The 0.9 shrink keeps its mirrored x sign from the flipped dungeon.
            Assert.Equal(new Vector3(-0.9f, 0.9f, 0.9f), e.localScale);
        }
        placed.Sort();
        // A y of 3 and 13 is the spawn's local y of 3 added to each block's height of 0 and 10.
        Assert.Equal(new List<float> { 3, 13 }, placed);

        // At y 18 the player is above both blocks; after 1.1 s only block 0 at y 0 is expected to
        // be culled, while block 1 at y 10 stays.
        player.transform.position = new Vector3(0, 18, 0);
        Host.Run(1.1f);
        Assert.False(floor.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(floor.transform.GetChild(1).gameObject.activeSelf);
        GameObject empty = GameObject.FindGameObjectWithTag("EmptyFloor");
        // EmptyFloor has moved from its parked y -50 to the origin, and both side sprites took
        // bg[1].
        Assert.Equal(Vector3.zero, empty.transform.position);
        Assert.Same(bg[1], empty.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite);
        Assert.Same(bg[1], empty.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ASpawnPointPlacesTheSpecialObjectOncePerRunAndItsOwnEnemyOnReuse()
    {
        // The default scene, with the spawn added afterwards through Host.Build.
        Dungeon();
        CreateEnemy spawn = null;
        Host.Build(() =>
        {
            spawn = Add<CreateEnemy>("Spawn");
            spawn.Enemylist = spawn.specialGen = true;
            // With specialGen set and a chance of -1, the first activation is expected to place
            // Ball, and reactivating the same spawn places Goblin.
            spawn.specialGenChance = -1;
            spawn.enemy = Bare("Goblin");
            spawn.specialObj = Bare("Ball");
        });
        // The first run lets the spawn act on creation.
        Host.Run(0.2f);
        // Reactivating the spawn makes it act a second time, as it would when reused.
        spawn.gameObject.SetActive(true);
        Host.Run(0.2f);
        // The pool order Ball then Goblin shows the special object appeared once and the plain
        // enemy followed.
        Assert.Equal(new[] { "Ball", "Goblin" }, enemies.transform.Cast<Transform>().Select(t => t.name));
        Assert.Empty(Host.Errors);
    }

    /// <summary>A pooled faller under parent: a ball with a rigidbody, and a sprite with followBall and two hole sensors.</summary>
    static GameObject Faller(string spriteTag, Transform parent, Action<GameObject> body)
    {
        // The children of Sprite are Art (0), SensorL (1) and SensorR (2), and BothSensors and the
        // tests index them that way. Each sensor gets its partner in other.
        GameObject root = Make("Faller", null, parent);
        GameObject ball = Make("Ball", null, root.transform);
        ball.AddComponent<Rigidbody2D>();
        // The body callback customises the ball, with enemy or prop scripts, while root, sprite
        // and sensors are the same for both uses.
        body(ball);
        GameObject sprite = Make("Sprite", spriteTag, root.transform);
        sprite.AddComponent<followBall>().ball = ball;
        Make("Art", null, sprite.transform);
        Falling left = Add<Falling>("SensorL", null, sprite.transform), right = Add<Falling>("SensorR", null, sprite.transform);
        left.gameObject.AddComponent<BoxCollider2D>();
        right.gameObject.AddComponent<BoxCollider2D>();
        left.other = right.gameObject;
        right.other = left.gameObject;
        return root;
    }

    static GameObject Hole(string tag, float z)
    {
        GameObject hole = Make(tag, tag);
        hole.AddComponent<BoxCollider2D>();
        // The z value places the hole in depth; a sprite that falls into it is expected to take
        // that z.
        hole.transform.position = new Vector3(0, 0, z);
        return hole;
    }

    static void BothSensors(GameObject faller, GameObject hole)
    {
        Transform sprite = Child(faller.transform, "Sprite");
        // Fires the enter trigger on SensorL, then SensorR, against the same hole.
        Host.Trigger(sprite.GetChild(1).gameObject, hole);
        Host.Trigger(sprite.GetChild(2).gameObject, hole);
    }

    [Fact]
    public void EnemyFallsWhenBothSensorsTouchAndOnlyAHoleFallCounts()
    {
        GameObject goblin = null, hole = null, pit = null;
        EnemyScript enemy = null;
        Dungeon(() =>
        {
            GameObject coin = Host.Asset(() => Make("Coin"));
            GameObject popup = Host.Asset(() =>
            {
                GameObject p = Make("Points");
                Text value = Add<Text>("Value", null, p.transform);
                Add<TextMeshProUGUI>("Shadow", null, Add<TextMeshProUGUI>("Combo", null, value.transform).transform);
                Add<Text>("Value2", null, Make("Back", null, value.transform).transform);
                return p;
            });
            goblin = Faller("EnemySprite", enemies.transform, ball =>
            {
                ball.AddComponent<CircleCollider2D>();
                ball.AddComponent<AudioSource>();
                enemy = ball.AddComponent<EnemyScript>();
                enemy.anim = ball.AddComponent<Animator>();
                // One blank clip for the falling sound.
                enemy.audioFalling = Blanks<AudioClip>(1);
                enemy.health = 1;
                enemy.healthScript = Add<HealthScript>("Hearts", null, ball.transform.parent);
                enemy.healthScript.enemy = enemy;
                // A single coin asset serves as heart, broken heart and loot.
                enemy.healthScript.heart = enemy.healthScript.heartBroken = coin;
                DropLoot drop = ball.AddComponent<DropLoot>();
                drop.Goblin = true;
                drop.points = 10;
                drop.Loot.Add(coin);
                drop.PointDrop = popup;
            });
            // The plain hole at z 2 and the pit at z 5 both sit at the origin; their tags decide
            // which kind of fall it is.
            hole = Hole("Hole", 2);
            pit = Hole("HolePit", 5);
        });
        Host.Run(0.2f);
        GameObject ball = enemy.gameObject, sprite = Child(goblin.transform, "Sprite").gameObject;

        // One sensor touching is not enough: Falling stays false until the second sensor also
        // touches.
        Host.Trigger(sprite.transform.GetChild(1).gameObject, pit);
        Assert.False(enemy.anim.GetBool("Falling"));
        Host.Trigger(sprite.transform.GetChild(2).gameObject, pit);
        Assert.True(enemy.anim.GetBool("Falling"));
        // The fall disables the ball's collider.
        Assert.False(ball.GetComponent<CircleCollider2D>().enabled);
        Host.Step();
        // One step later the sprite has moved to the pit's depth of 5.
        Assert.Equal(5, sprite.transform.position.z, 3);
        // 3.6 s lets the fall finish and the faller return to the pool inactive.
        Host.Run(3.6f);
        Assert.False(goblin.activeSelf);
        // A pit fall counts nothing: no EnemiesFall, no score and no popup.
        Assert.Equal(0, gen.EnemiesFall);
        Assert.Equal(0, gen.pointScore);
        Assert.Equal(0, points.transform.childCount);

        // Reused from the pool, the same enemy now falls into a plain hole: a counted kill with the hole bonus.
        goblin.SetActive(true);
        // Lets the reactivated faller settle before it touches the plain hole.
        Host.Run(0.2f);
        BothSensors(goblin, hole);
        Host.Run(0.2f);
        Assert.Equal(1, gen.EnemiesFall);
        Assert.Equal(1, gen.GoblinDefeated);
        // The expected 30 exceeds drop.points of 10, and the popup shows the same amount.
        Assert.Equal(30, gen.pointScore);
        // GetChild(0).GetChild(0) reaches the Value text of the first popup under PointsList.
        Assert.Equal("+30", points.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PitRisesTowardTheCameraWhileThePlayerLivesAndItsArtFollows()
    {
        MovingPIT pit = null;
        followPit art = null;
        Dungeon(() =>
        {
            pit = Add<MovingPIT>("Pit", "Pit");
            // Speed 50 with maxpos 20, starting at y -10; the art starts 2 units lower.
            pit.speed = 50;
            pit.maxpos = 20;
            pit.transform.position = new Vector3(0, -10, 0);
            art = Add<followPit>("PitArt");
            art.PIT = pit.gameObject;
            art.transform.position = new Vector3(0, -12, 0);
        });
        // For the first 0.9 s the pit is expected not to move.
        Host.Run(0.9f);
        Assert.Equal(-10, pit.transform.position.y, 3);
        Host.Run(1f);
        // One more second raises it by roughly 4 to 5 units.
        Assert.InRange(pit.transform.position.y, -6f, -5f);
        // The art trails the pit: above its start of -12 but not past the pit.
        Assert.InRange(art.transform.position.y, -11.9f, pit.transform.position.y);
        Host.Run(3f);
        // Three more seconds bring it near -1.5, a slower climb than in its first second.
        Assert.InRange(pit.transform.position.y, -1.55f, -1.45f);

        // With the camera moved up and the player dead, the pit is expected to hold its height.
        cam.transform.position = new Vector3(0, 10, 0);
        player.health = 0;
        Host.Run(0.5f);
        Assert.InRange(pit.transform.position.y, -1.55f, -1.45f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DungeonChoiceFollowsModeScoreAndMedal()
    {
        Dungeon();
        GameObject section = Bare("Section");
        GameObject[] all = { Bare("E"), Bare("M"), Bare("H"), Bare("Tuto") };
        // Only the easy candidate carries InfiniteDungeon, with section as its one entry.
        all[0].AddComponent<InfiniteDungeon>().InfiniteDungeons.Add(section);
        PlayerPrefs.SetInt("NumberFloors", 2);
        // Pick makes a fresh CreateDungeon with one candidate per list and steps twice so it
        // builds. It finds the single candidate present by tag and returns that tag. Deactivating
        // the result stops FindGameObjectWithTag from seeing it in the next call.
        string Pick(bool infinite, int level, int medal, bool firstChest)
        {
            PlayerPrefs.SetInt("Level", level);
            data.Medal = medal;
            data.FirstDailyChest = firstChest;
            CreateDungeon maker = Add<CreateDungeon>("CreateDungeon");
            maker.Infinite = infinite;
            maker.DungeonEasy = new List<GameObject> { all[0] };
            maker.DungeonMedium = new List<GameObject> { all[1] };
            maker.DungeonHard = new List<GameObject> { all[2] };
            maker.TutoDungeon = all[3];
            Host.Step();
            Host.Step();
            GameObject made = all.Select(a => GameObject.FindGameObjectWithTag(a.tag)).Single(g => g != null);
            made.SetActive(false);
            if (infinite)
            {
                made.GetComponent<InfiniteDungeon>().OneMoreDungeon(); // past the list's end it starts over
                // Child 1 is the extra section added by OneMoreDungeon.
                Assert.Equal("Section(Clone)", made.transform.GetChild(1).name);
            }
            return made.tag;
        }
        // Infinite mode takes the easy dungeon even with medal 4.
        Assert.Equal("E", Pick(true, 0, 4, false));
        // At level 0 without the first daily chest the tutorial is built; with the chest, the easy
        // dungeon.
        Assert.Equal("Tuto", Pick(false, 0, 4, false));
        Assert.Equal("E", Pick(false, 0, 0, true));
        // With medal 0, level 4 gives hard and level 2 medium; at level 1 the medal decides, with
        // 4 giving hard and 2 medium.
        Assert.Equal("H", Pick(false, 4, 0, true));
        Assert.Equal("M", Pick(false, 2, 0, true));
        Assert.Equal("H", Pick(false, 1, 4, true));
        Assert.Equal("M", Pick(false, 1, 2, true));
        // With FlagNow at 300, level 1 with medal 0 is expected to give hard.
        PlayerPrefs.SetInt("FlagNow", 300);
        Assert.Equal("H", Pick(false, 1, 0, true));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CastlePicksItsDungeonByFloorQuarterAndItsBlocksByLevel()
    {
        Dungeon();
        CloudDungeon castle = Castle("Castle", Bare("Blk"));
        // Level 0 and level 13 builds yield 1 and 3 blocks, matching the lengths of level_01 and
        // level_04.
        castle.level_01 = new List<int> { 0 };
        castle.level_04 = new List<int> { 0, 0, 0 };
        (string, int, int) Build(int level, int floors)
        {
            PlayerPrefs.SetInt("Level", level);
            PlayerPrefs.SetInt("NumberFloors", floors);
            // Instantiating the castle asset starts its build; two steps let it create its dungeon
            // and floor.
            CloudDungeon cd = UnityEngine.Object.Instantiate(castle).GetComponent<CloudDungeon>();
            Host.Step();
            Host.Step();
            Generation g = cd.dung.transform.GetChild(0).GetComponent<Generation>();
            return (cd.dung.name, g.transform.childCount, g.chooselevel);
        }
        // Each tuple is the dungeon name, the number of blocks laid, and the chooselevel value.
        Assert.Equal(("Dungeon0(Clone)", 1, 1), Build(0, 8));
        Assert.Equal(("Dungeon3(Clone)", 3, 1), Build(13, 16));
        // Level 8 of 8 picks the last dungeon, which lays no blocks and reports chooselevel 9.
        Assert.Equal(("Dungeon4(Clone)", 0, 9), Build(8, 8));
        // Level 13 of 14 lands in the same quarter as 13 of 16 and gives the same result.
        Assert.Equal(("Dungeon3(Clone)", 3, 1), Build(13, 14));
        Assert.Empty(Host.Errors);
    }

    static List<GameObject> FirstTraps(int blocks, bool forced)
    {
        // Each block gets three inactive traps and quest entry 0, then one step lets it choose;
        // only each block's first trap is returned.
        var firsts = new List<GameObject>();
        for (int n = 0; n < blocks; n++)
        {
            BlockScript b = Add<BlockScript>("Block");
            b.CHOOSETRAP = forced;
            b.GoblinQuest.Add(0);
            Traps(b, 3);
            firsts.Add(b.Traps[0]);
        }
        Host.Step();
        return firsts;
    }

    [Fact]
    public void QuestWeightsTrapsUnlessTheDailyTimerRunsAndAForcedTrapWins()
    {
        // QuestSelected 5 is set before the scene's objects are built.
        Dungeon(() => data.QuestSelected = 5);
        int questTraps = FirstTraps(30, false).Count(t => t.activeSelf);
        // Quest weighting is random: across 30 blocks, some but not all first traps are expected
        // active, so all or none fails.
        Assert.InRange(questTraps, 1, 29);
        // With the daily reset date one past the last login, no first trap is expected active.
        data.ResetDailyChestDate = data.LastLogin + 1;
        Assert.DoesNotContain(FirstTraps(30, false), t => t.activeSelf);
        // CHOOSETRAP forces the first trap on for every block.
        Assert.All(FirstTraps(2, true), t => Assert.True(t.activeSelf));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ConnectionsHideAndWallsLeapOnceThePlayerClimbsFarEnough()
    {
        Connection_Disappear link = null;
        moveWall wall = null;
        Dungeon(() =>
        {
            link = Add<Connection_Disappear>("Link");
            wall = Add<moveWall>("Wall");
        });
        // At y 17, 2.1 s later, the link stays and the wall stays at y 0; at y 201 the link hides
        // and the wall jumps to y 600.
        player.transform.position = new Vector3(0, 17, 0);
        Host.Run(2.1f);
        Assert.True(link.gameObject.activeSelf);
        Assert.Equal(0, wall.transform.position.y);
        player.transform.position = new Vector3(0, 201, 0);
        Host.Run(2.1f);
        Assert.False(link.gameObject.activeSelf);
        Assert.Equal(600, wall.transform.position.y);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CoinsShowOnlyOnSpotsClearOfHolesAndNeverMoreThanTwo()
    {
        var patterns = new List<CoinPattern>();
        Dungeon(() =>
        {
            GameObject hole = Make("Hole", "Hole");
            // Layer 9 matches the mask 1 << 9 given to each pattern, so only this collider counts
            // as a hole.
            hole.layer = 9;
            hole.AddComponent<BoxCollider2D>();
            for (int n = 0; n < 20; n++)
            {
                CoinPattern p = Add<CoinPattern>("Coins");
                p.holeLayer = 1 << 9;
                // The spot at x 0.7 is nearest the hole at the origin, and the test expects it
                // hidden in every pattern.
                foreach (float x in new[] { 0.7f, 3f, 5f, 7f })
                {
                    GameObject spot = Make("Coin", null, p.transform);
                    spot.transform.position = new Vector3(x, 0, 0);
                    spot.SetActive(false);
                }
                patterns.Add(p);
            }
        });
        Host.Run(0.2f);
        int shown = 0;
        foreach (CoinPattern p in patterns)
        {
            Assert.False(p.transform.GetChild(0).gameObject.activeSelf);
            int on = p.CoinsCluster.Count(c => c.activeSelf);
            Assert.InRange(on, 0, 2);
            // The pattern's numberOfCoins must equal the spots it actually showed.
            Assert.Equal(p.numberOfCoins, on);
            shown += on;
        }
        // Across 20 patterns at least one coin must show, so a pattern that never shows coins
        // fails.
        Assert.True(shown > 0);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ThemePicksBlockFacesAndEasesTheBackdropColour()
    {
        BlockFace face = null;
        ChangeColorGradient tower = null;
        var colors = new List<Color> { Color.white, Color.black, Color.red };
        Dungeon(() =>
        {
            // Theme 1 selects the FaceForest flags: A off and B on.
            gen.theme = 1;
            face = Add<BlockFace>("Block");
            face.Faces = new List<GameObject> { Make("A", null, face.transform), Make("B", null, face.transform) };
            face.FacePrairie = new List<bool> { true, false };
            face.FaceForest = new List<bool> { false, true };
            tower = Add<SpriteRenderer>("Backdrop").gameObject.AddComponent<ChangeColorGradient>();
            // The tower backdrop is expected to ease to colors[1], black, within 2 s.
            tower.listColors = colors;
        });
        Host.Run(2f);
        Assert.False(face.Faces[0].activeSelf);
        Assert.True(face.Faces[1].activeSelf);
        // Comparing through ToString rounds each channel, so a colour eased to within rounding of
        // black still matches.
        Assert.Equal(Color.black.ToString(), tower.GetComponent<SpriteRenderer>().color.ToString());
        gen.theme = 0;
        // Toggling the block re-applies the faces under theme 0, where the FacePrairie flags show
        // A and hide B.
        face.gameObject.SetActive(false);
        face.gameObject.SetActive(true);
        Assert.True(face.Faces[0].activeSelf);
        Assert.False(face.Faces[1].activeSelf);

        // In infinite mode the colour follows height: white at y 0 and black once moved to y 60.
        gen.infinite = true;
        ChangeColorGradient endless = Add<SpriteRenderer>("Endless").gameObject.AddComponent<ChangeColorGradient>();
        endless.listColors = colors;
        Host.Run(1f);
        Assert.Equal(Color.white.ToString(), endless.GetComponent<SpriteRenderer>().color.ToString());
        endless.transform.position = new Vector3(0, 60, 0);
        Host.Run(2f);
        Assert.Equal(Color.black.ToString(), endless.GetComponent<SpriteRenderer>().color.ToString());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SlowFramesMarkALowEndDeviceThatReloadsWithoutBlendEffects()
    {
        BlendModeToGrab kept = null, hidden = null;
        Material plain = new Material(null);
        Sprite flat = new Sprite();
        int builds = 0;
        BlendModeToGrab Blend(string name)
        {
            GameObject go = Add<SpriteRenderer>(name).gameObject;
            go.AddComponent<BlendModes.BlendModeEffect>();
            return go.AddComponent<BlendModeToGrab>();
        }
        Dungeon(() =>
        {
            // Counts builder runs, including loads the scene triggers itself.
            builds++;
            Add<DetectLowEnd>("LowEnd");
            kept = Blend("Glow");
            kept.deactivateBlend = true;
            kept.spriteDefault = plain;
            kept.spriteAndroid = flat;
            kept.newColor = Color.red;
            hidden = Blend("Light");
        });
        // A normal 5 s run: the device stays unmarked, the plain blend object stays active, and
        // kept still uses the BmNormal keyword.
        Host.Run(5f);
        Assert.False(data.lowEndDevice);
        Assert.True(hidden.gameObject.activeSelf);
        Assert.True(kept.GetComponent<SpriteRenderer>().material.IsKeywordEnabled("BmNormal"));

        // Reloads and runs 3 s with 0.05 as Run's second argument, the slow-frame case, after
        // which the save marks the device low-end.
        Host.LoadScene("Infinite_Dungeon");
        Host.Run(3f, 0.05f);
        Assert.True(data.lowEndDevice);
        // Three builds: the first load, the explicit reload, and one more load the scene performed
        // after marking the device.
        Assert.Equal(3, builds);
        Assert.Equal(2, data.numbCheckLowEnd);
        SpriteRenderer glow = kept.GetComponent<SpriteRenderer>();
        // With deactivateBlend set, kept swaps to its plain material, flat sprite and red colour
        // and loses its effect, while hidden, without that flag, is deactivated.
        Assert.False(kept.GetComponent<BlendModes.BlendModeEffect>().enabled);
        Assert.Same(plain, glow.material);
        Assert.Same(flat, glow.sprite);
        Assert.Equal(Color.red, glow.color);
        Assert.False(hidden.gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PropSpriteFollowsItsBallAndFallsOnlyOnTwoHeldTouchesAfterItsFirstTenth()
    {
        GameObject pot = null, pit = null;
        Cactus prop = null;
        Dungeon(() =>
        {
            // The prop pool parent is created inside the builder and has no tag.
            pot = Faller("PropSprite", Make("PropList2").transform, ball =>
            {
                ball.AddComponent<BoxCollider2D>();
                prop = ball.AddComponent<Cactus>();
                ball.AddComponent<DropLoot>().Pot = true;
            });
            pit = Hole("HolePit", 0);
        });
        Transform sprite = Child(pot.transform, "Sprite");
        // One step, then both sensors touch: the prop is still within its first tenth of a second,
        // so it does not fall.
        Host.Step();
        BothSensors(pot, pit);
        Assert.False(prop.fall);

        Rigidbody2D body = prop.GetComponent<Rigidbody2D>();
        // Moving left, the sprite keeps within 0.05 of the ball and its art is mirrored; moving
        // right flips it back.
        body.velocity = new Vector2(-2, 0);
        Host.Run(0.2f);
        Assert.InRange(sprite.position.x - prop.transform.position.x, 0f, 0.05f);
        Assert.True(sprite.GetChild(0).lossyScale.x < 0);
        body.velocity = new Vector2(2, 0);
        Host.Step();
        Assert.True(sprite.GetChild(0).lossyScale.x > 0);
        body.velocity = Vector2.zero;

        GameObject left = sprite.GetChild(1).gameObject, right = sprite.GetChild(2).gameObject;
        // The left sensor enters and leaves before the right enters, so only one is held; the left
        // entering again makes both held and the prop falls.
        Host.Trigger(left, pit);
        Host.Trigger(left, pit, "Exit");
        Host.Trigger(right, pit);
        Assert.False(prop.fall);
        Host.Trigger(left, pit);
        Assert.True(prop.fall);
        // The fall flags DropLoot.Pit and disables the ball's collider; 3.1 s later the pot is
        // back in the pool inactive.
        Assert.True(prop.GetComponent<DropLoot>().Pit);
        Assert.False(prop.GetComponent<BoxCollider2D>().enabled);
        Host.Run(3.1f);
        Assert.False(pot.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void StillPitWaitsForATapAboveTheStartAndIsPulledWithinReachOfThePlayer()
    {
        MovingPIT pit = null;
        followPit revive = null, art = null;
        Dungeon(() =>
        {
            pit = Add<MovingPIT>("Pit", "Pit");
            // No speed is set, so the pit starts still.
            pit.maxpos = 20;
            pit.transform.position = new Vector3(0, -10, 0);
            art = Add<followPit>("PitArt");
            art.PIT = pit.gameObject;
            art.transform.position = new Vector3(0, -12, 0);
            revive = Add<followPit>("ReviveArt");
            revive.PIT = pit.gameObject;
            revive.revive = true;
        });
        // With player.fall set, the pit and its art hold still while the revive art sits just
        // above the pit, between -10.01 and -9.
        player.fall = true;
        Host.Run(1.2f);
        Assert.Equal(-10, pit.transform.position.y, 3);
        Assert.Equal(-12, art.transform.position.y, 3);
        Assert.InRange(revive.transform.position.y, -10.01f, -9f);
        player.transform.position = new Vector3(0, -1, 0);
        // A tap with the player at y -1 leaves speed 0; the same tap with the player at y 1 sets
        // speed to 1.
        Host.Tap(new Vector2(540, 960));
        Assert.Equal(0, pit.speed);
        player.transform.position = new Vector3(0, 1, 0);
        Host.Tap(new Vector2(540, 960));
        Assert.Equal(1, pit.speed);
        // While squish is set, the pit keeps its height.
        player.squish = true;
        float y = pit.transform.position.y;
        Host.Run(0.5f);
        Assert.Equal(y, pit.transform.position.y, 4);
        // With the player at 45, one step pulls the pit to 25, which is 45 minus maxpos 20.
        player.transform.position = new Vector3(0, 45, 0);
        Host.Step();
        Assert.Equal(25, pit.transform.position.y, 3);
        Assert.Empty(Host.Errors);
    }
}
