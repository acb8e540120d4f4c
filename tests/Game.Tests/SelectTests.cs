/*
 * Drives the game's run start, tower carousel and map, character and weapon select screens, and
 * leaderboards by building scenes in code and stepping them through the Host harness. The static
 * helpers assemble the objects each screen reads: upgrade sheet, menu sounds, select entries, gear
 * previews, cameras, tower carousel and transition map. Scene registers a builder that Host runs
 * when it loads that scene name, and the builder first creates the save data with the given gold.
 * Tests set PlayerPrefs and register builders before loading, then click, tap or run simulated
 * time. They then assert on prefs, save data, object activity and positions, and on an empty
 * Host.Errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J5-J8: start a run, choose and buy characters and weapons (menu and in-level), leaderboards.</summary>
public class SelectTests : GameTest
{
    /// <summary>
    /// Screen point the tests tap to hit whatever sits in the middle of the view: the menu price
    /// board or the in-level quest board.
    /// </summary>
    static readonly Vector2 Centre = new Vector2(540, 960);
    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for an unset key, so a pref the code never wrote reads as 0 in
    /// the Select-based assertions.
    /// </summary>
    static int Pref(string key) => PlayerPrefs.GetInt(key);
    /// <summary>
    /// Reads the child's own activeSelf flag, not its hierarchy state. Entry puts the art first, so
    /// badge children start at index 1.
    /// </summary>
    static bool On(Transform t, int child) => t.GetChild(child).gameObject.activeSelf;

    // ---- scene parts ----

    /// <summary>Loads a scene whose objects (the save among them) the builder makes, as the game reaches the menu or a floor.</summary>
    static DataScript Scene(string name, int gold, System.Action build)
    {
        // The builder's closure fills this in. It stays null until Host.LoadScene runs the
        // builder.
        DataScript data = null;
        // GameData runs before build, so the save exists by the time the built components start.
        // Registering under the scene name also replaces any earlier builder for that name.
        Host.SceneBuilders[name] = () => { data = GameData(gold); build(); };
        Host.LoadScene(name);
        return data;
    }

    /// <summary>
    /// Objects the code under test switches on and off; tests later assert on their activeSelf.
    /// </summary>
    static GameObject Hidden(string name, Transform parent = null)
    {
        GameObject go = Make(name, null, parent);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Templates built through Host.Asset and later instantiated by the game, which is why tests
    /// look for "(Clone)" names. Sword and shield templates get a SpriteRenderer on the root; the
    /// others get a Body child.
    /// </summary>
    static GameObject Asset(string name, bool sprite = false) => Host.Asset(() =>
    {
        GameObject go = Make(name);
        if (sprite) go.AddComponent<SpriteRenderer>();
        else Make("Body", null, go.transform);
        return go;
    });

    /// <summary>UpgradeSheet with n of each item; weapon 1 carries shield 2.</summary>
    static UpgradeScript Sheet(int n)
    {
        // Tagged UpgradeSheet so the quest test can find the same sheet by tag.
        UpgradeScript sheet = Add<UpgradeScript>("UpgradeSheet", "UpgradeSheet");
        for (int i = 0; i < n; i++)
        {
            sheet.Characters.Add(Asset("Chara" + i));
            sheet.CharaUI.Add(Asset("CharaUI" + i));
            sheet.Swords.Add(Asset("Sword" + i, true));
            sheet.Shields.Add(Asset("Shield" + i, true));
            // Weapon 1 maps to shield index 2 and the others map to 0. The weapon test expects a
            // Shield2 clone in the shield preview after choosing weapon 1.
            sheet.ShieldSelect.Add(i == 1 ? 2 : 0);
            // A fresh one-clip array per character. The quest test checks that PlayerAudioScript
            // ends up holding the very same array reference.
            sheet.CharacterSounds.Add(new PlayerSounds { LaunchLow = Blanks<AudioClip>(1) });
            sheet.SwordSounds.Add(new PlayerSounds { Weapon = Blanks<AudioClip>(1) });
        }
        return sheet;
    }

    /// <summary>
    /// Side and Loop AudioSources go on child objects, while the AudioSource returned here sits on
    /// the MenuSounds root. Tests find that root by tag and read its pitch after a purchase that
    /// fails.
    /// </summary>
    static AudioSource Sounds()
    {
        MenuSounds sounds = Add<MenuSounds>("MenuSounds", "MenuSounds");
        Add<AudioSource>("Side", null, sounds.transform);
        Add<AudioSource>("Loop", null, sounds.transform);
        sounds.reward = Blanks<AudioClip>(3);
        return sounds.gameObject.AddComponent<AudioSource>();
    }

    static GameObject Tinted(string name, Transform parent)
    {
        // Sprite art carrying a StartingColor, used for the Weapon and Sprite children of select
        // entries.
        GameObject go = Add<SpriteRenderer>(name, null, parent).gameObject;
        go.AddComponent<StartingColor>();
        return go;
    }

    /// <summary>An entry of a select list: Image, Button, base colour, then the art and `extra` badge children.</summary>
    static GameObject Entry(string name, Transform parent, bool weapon, int extra)
    {
        // Child order matters. Index 0 is the art (a Weapon sprite, or Holder > Anim > Sprite for
        // characters) and badges follow from index 1, which is why tests read children 1 and 2.
        GameObject b = Make(name, null, parent);
        b.AddComponent<Image>();
        b.AddComponent<Button>();
        b.AddComponent<StartingColor>().baseColor = Color.white;
        // Weapon art gets its Animator on the sprite itself; character art nests the Animator one
        // level above the sprite.
        if (weapon) Tinted("Weapon", b.transform).AddComponent<Animator>();
        else
        {
            GameObject anim = Make("Anim", null, Make("Holder", null, b.transform).transform);
            anim.AddComponent<Animator>();
            Tinted("Sprite", anim.transform);
        }
        // Badges start hidden. Level entries get two for characters (indices 1–2) and three for
        // weapons (indices 1–3); menu entries get none.
        for (int i = 0; i < extra; i++) Hidden("Badge" + i, b.transform);
        return b;
    }

    static ChangeGear Gear(GameObject root)
    {
        // ChangeGear reads these three CreateSword previews. The flags set which kind of preview
        // each one builds, and tests check the clone placed under each after a choice.
        ChangeGear gear = root.AddComponent<ChangeGear>();
        gear.chara = Add<CreateSword>("CharaPreview", null, root.transform);
        gear.chara.character = true;
        gear.sword = Add<CreateSword>("SwordPreview", null, root.transform);
        gear.sword.sword = gear.sword.UI = true;
        gear.shield = Add<CreateSword>("ShieldPreview", null, root.transform);
        gear.shield.shield = gear.shield.UI = true;
        return gear;
    }

    /// <summary>
    /// The camera is tagged MainCamera at z −10. The quest test reaches the quest board through
    /// this camera's first child.
    /// </summary>
    static Camera Cam()
    {
        GameObject go = Make("Camera", "MainCamera");
        go.transform.position = new Vector3(0, 0, -10);
        return go.AddComponent<Camera>();
    }

    static MenuCamera MenuCam(GameObject events)
    {
        // ScreenLeftpos sits at the camera's own position. The EventSystem object is handed over
        // so the screen can switch it off while a board is open.
        MenuCamera mc = Cam().gameObject.AddComponent<MenuCamera>();
        mc.ScreenLeftpos = Make("Left");
        mc.ScreenLeftpos.transform.position = mc.transform.position;
        mc.SelectChara = Make("CharaScroll");
        mc.settingsScreen = Hidden("MenuSettings");
        mc.CharaNotif = Make("CharaNotif");
        mc.eventSystem = events;
        return mc;
    }

    /// <summary>The menu's character screen: SelectCharacter with n characters and weapons and its price board.</summary>
    static SelectCharacter MenuSelect(int n)
    {
        // Tagged so tests can check it: FindGameObjectWithTag does not return inactive objects, so
        // a null result means the screen disabled it.
        GameObject events = Make("EventSystem", "EventSystem");
        Sheet(n);
        Sounds();
        MenuCamera cam = MenuCam(events);
        // The gold label sits under an Animator panel and is tagged Gold for GoldText.
        Add<Text>("Gold", "Gold", Add<Animator>("GoldPanel").transform);
        GameObject root = Make("Select");
        SelectCharacter select = root.AddComponent<SelectCharacter>();
        Gear(root);
        for (int i = 0; i < n; i++)
        {
            select.Characters.Add(Entry("Chara" + i, root.transform, false, 0));
            select.Weapons.Add(Entry("Weapon" + i, root.transform, true, 0));
        }
        select.randomCharaBtn = Entry("RandomChara", root.transform, false, 0);
        select.randomWeaponBtn = Entry("RandomWeapon", root.transform, false, 0);
        select.selectionBorder = new List<GameObject> { Make("Border0"), Make("Border1") };
        // The board is parented to the camera at local z +10. With the camera at (0,0,−10), that
        // puts it at the world origin in the middle of the view, where Centre taps land.
        select.board = Hidden("Board", cam.transform);
        select.board.transform.localPosition = new Vector3(0, 0, 10);
        // The confirm button has a collider on layer 5, and uiMask 1 << 5 = 32 selects layer 5
        // alone, so a 2D physics query through this mask can hit it.
        select.button = Make("Confirm", "Button", select.board.transform);
        select.button.AddComponent<SpriteRenderer>();
        select.button.AddComponent<BoxCollider2D>();
        select.button.layer = 5;
        select.uiMask = 1 << 5;
        select.stars = Hidden("Stars");
        select.PriceText = Add<Text>("Price", null, select.board.transform);
        select.sprtbutton = new Sprite();
        select.sprtbutton_pressed = new Sprite();
        return select;
    }

    /// <summary>The in-level select screen (inactive until opened) with n items, the player and the screen's opener.</summary>
    static SelectCharacterLevel LevelSelect(int n, out OpenSelectScreen opener)
    {
        // This screen has no MenuCamera, and its Gold label sits at the top level.
        Make("EventSystem", "EventSystem");
        Sheet(n);
        Sounds();
        Cam();
        Add<Text>("Gold", "Gold");
        GameObject root = Make("SelectScreen");
        SelectCharacterLevel select = root.AddComponent<SelectCharacterLevel>();
        // The children are created in a fixed order: CharaList is child 0, SwordList child 1 and
        // Intro child 2. The tab test relies on these indices.
        GameObject charaList = Make("CharaList", null, root.transform);
        GameObject swordList = Make("SwordList", null, root.transform);
        Make("Intro", null, root.transform);
        Gear(root);
        // Swipes start out moving the character list; TabScript later switches the target.
        select.panelToMove = charaList;
        for (int i = 0; i < n; i++)
        {
            GameObject c = Entry("Chara" + i, charaList.transform, false, 2);
            // Every entry gets Goal −1, and every price set just below is 0. The quest test raises
            // one entry's goal to 1000, and the gold test sets real prices.
            c.AddComponent<CheckQuest>().Goal = -1;
            select.Characters.Add(c);
            select.characterPrice.Add(0);
            GameObject w = Entry("Weapon" + i, swordList.transform, true, 3);
            w.AddComponent<CheckQuest>().Goal = -1;
            select.Weapons.Add(w);
            select.weaponPrice.Add(0);
        }
        select.randomCharaBtn = Entry("RandomChara", root.transform, false, 1);
        select.randomWeaponBtn = Entry("RandomWeapon", root.transform, false, 1);
        select.selectionBorder = new List<GameObject> { Make("Border0"), Make("Border1") };
        select.notifChara = Hidden("NotifChara");
        select.notifWeapon = Hidden("NotifWeapon");
        select.unlockExplosion = Hidden("Explosion");
        select.unlockAnimator = new RuntimeAnimatorController();
        // The quest board's Panel holds Bar (Image, child 0), Quest (TMP text, child 1) and Count
        // (Text, child 2). The quest test reads those indices for the fill, description and
        // "400/1000".
        select.boardPrefab = Host.Asset(() =>
        {
            GameObject board = Make("QuestBoard");
            Transform panel = Make("Panel", null, board.transform).transform;
            Add<Image>("Bar", null, panel);
            Add<TextMeshProUGUI>("Quest", null, panel);
            Add<Text>("Count", null, panel);
            return board;
        });
        // The in-dungeon player. After the screen closes, the quest test expects it to hold
        // exactly one child, the chosen character's clone.
        CreateSword player = Add<CreateSword>("Player");
        player.DungeonChara = true;
        Add<PlayerAudioScript>("PlayerAudio", "PlayerAudio");
        opener = Add<OpenSelectScreen>("SelectButton");
        opener.selectScreen = root;
        opener.playerChara = player;
        // The screen starts inactive and is shown by opener.Open.
        root.SetActive(false);
        return select;
    }

    /// <summary>
    /// The path template's children are Line (0), Digit1 (1), Digit2 (2) and Digit3 (3). Digit3
    /// starts hidden, so a one-digit label shows in Digit2, and Label decodes Digit2/Digit3.
    /// </summary>
    static TowerMap Map(Transform parent, bool active)
    {
        GameObject go = Make("Map", null, parent);
        go.AddComponent<AudioSource>();
        TowerMap map = go.AddComponent<TowerMap>();
        map.floorObj = Host.Asset(() => Make("Floor"));
        map.pathObj = Host.Asset(() =>
        {
            GameObject path = Make("Path");
            Make("Line", null, path.transform);
            for (int i = 1; i < 4; i++) Make("Digit" + i, null, path.transform).AddComponent<SpriteRenderer>();
            path.transform.GetChild(3).gameObject.SetActive(false);
            return path;
        });
        map.UIFloor = Make("Floors", null, go.transform);
        map.finalFloor = Make("Final", null, go.transform);
        map.marker = Make("Marker", null, go.transform);
        // Ten sprites, so a digit's value equals its sprite's index in this list.
        map.numbers = Blanks<Sprite>(10);
        // One background, foreground and cloud layer per tower index 0–3, all hidden until the map
        // shows the one for the chosen tower.
        for (int i = 0; i < 4; i++)
        {
            map.Backgrounds.Add(Hidden("Background" + i, go.transform));
            map.Foregrounds.Add(Hidden("Foreground" + i, go.transform));
            map.Clouds.Add(Hidden("Clouds" + i, go.transform));
        }
        // The launcher passes false, so the transition map stays hidden until a run starts. The
        // map tests pass true so it builds at once.
        go.SetActive(active);
        return map;
    }

    /// <summary>The tower carousel (SelectTower on the root, towers 20 degrees apart) with Startgame, the transition map and music.</summary>
    static Startgame Launcher(SelectCharacter select, out TowerMap map)
    {
        // Tower i is rotated −20·i degrees and then moved 20 along its own local up, so it lands
        // at (20·sin(20i°), 20·cos(20i°)). Tower 2 sits at about (12.86, 15.32), and rotating the
        // root by +40° brings it to (0, 20).
        GameObject root = Make("Towers");
        SelectTower carousel = root.AddComponent<SelectTower>();
        // 60 degrees is three 20° steps, so right moves clamp at tower 3.
        carousel.maxAngle = 60;
        for (int i = 0; i < 4; i++)
        {
            GameObject tower = Make("Tower" + i, null, root.transform);
            tower.transform.eulerAngles = new Vector3(0, 0, -20 * i);
            tower.transform.Translate(new Vector3(0, 20, 0));
            carousel.Towers.Add(tower);
        }
        Startgame start = root.AddComponent<Startgame>();
        start.selectchara = select;
        start.settingsScreen = Hidden("Settings");
        start.dots = Hidden("Dots");
        start.gradient = Hidden("Gradient");
        start.diff = Hidden("DifficultyPanel");
        // The button carries a BoxCollider2D as well; the difficulty test expects both the button
        // and its collider to be disabled while the panel is open.
        start.chooseDifbtn = Add<Button>("ChooseDifficulty");
        start.chooseDifbtn.gameObject.AddComponent<BoxCollider2D>();
        start.Gold = Add<Text>("StartGold");
        // The map is nested under a Transition-tagged object's Panel and starts inactive.
        map = Map(Make("Panel", null, Make("Transition", "Transition").transform).transform, false);
        // Tagged AudioAmbiance; the run-start test expects its volume to reach 0 during the
        // transition.
        AudioAmbiance music = Add<AudioSource>("Ambiance", "AudioAmbiance").gameObject.AddComponent<AudioAmbiance>();
        music.MenuMusic = Blanks<AudioClip>(1);
        return start;
    }

    /// <summary>
    /// Converts Unity's 0–360 euler z to a signed angle, e.g. 340 becomes −20, so assertions can
    /// compare against small signed values.
    /// </summary>
    static float Z(Transform t) => t.eulerAngles.z > 180 ? t.eulerAngles.z - 360 : t.eulerAngles.z;

    // ---- J5 choose a tower and start a run ----

    [Fact]
    public void StartInfiniteTowerStoresTheRunPicksRandomGearShowsTheMapAndLoadsTheDungeon()
    {
        // The run fields are set to nonzero values beforehand so the test can see the start reset
        // Level, Health and Continue to 0. CharaRandom 1 asks for a random character.
        PlayerPrefs.SetInt("CharaRandom", 1);
        PlayerPrefs.SetInt("SwordCount", 1);
        PlayerPrefs.SetInt("Level", 5);
        PlayerPrefs.SetInt("Health", 2);
        PlayerPrefs.SetInt("Continue", 1);
        bool loaded = false;
        Host.SceneBuilders["Infinite_Dungeon"] = () => loaded = true;
        Startgame start = null;
        TowerMap map = null;
        DataScript data = Scene("SettingsMenu", 0, () => start = Launcher(MenuSelect(4), out map));
        // Character 0 is locked and 2 and 3 are unlocked, so the random pick has characters 2 and
        // 3 to draw from.
        data.CharactersUnlocked[0] = false;
        data.CharactersUnlocked[2] = data.CharactersUnlocked[3] = true;
        data.WeaponUnlocked[1] = true;
        Host.Run(0.2f);

        // A seed whose first draw takes the second unlocked character (3), which the menu's 1 s preview cycle has not shown yet.
        int seed = 0;
        // Searches for a seed whose first Random.Range(0, 2) draw is 1, then seeds again with it
        // so the game's own draw repeats that result and picks the second candidate.
        do Random.InitState(++seed); while (Random.Range(0, 2) != 1);
        Random.InitState(seed);
        Assert.True(Host.Click(() => start.StartInfiniteTower(2)));

        // Expected values in key order: Tower 2, Level 0, Health 0, NumberFloors 1, Continue 0,
        // CharaCount 3, SwordCount 1.
        Assert.Equal(new[] { 2, 0, 0, 1, 0, 3, 1 }, new[] { "Tower", "Level", "Health", "NumberFloors", "Continue", "CharaCount", "SwordCount" }.Select(Pref));
        Assert.True(map.gameObject.activeSelf && start.dots.activeSelf && start.gradient.activeSelf);
        // The scene load must happen between 1.5 s and 2.1 s after the click. It is not done after
        // 1.5 s, and RunUntil allows 0.6 s more.
        Host.Run(1.5f);
        Assert.False(loaded);
        Assert.True(map.Backgrounds[2].activeSelf);
        // With Level reset to 0 and NumberFloors 1, the final floor sits at y 1, matching the
        // first map-test row, where 12 floors put it at 12.
        Assert.Equal(1, map.finalFloor.transform.localPosition.y);
        // The ambience has faded to 0, checked to three decimal places.
        Assert.Equal(0, GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioSource>().volume, 3);
        Assert.True(Host.RunUntil(() => loaded, 0.6f));
        Assert.Equal("Infinite_Dungeon", SceneManager.GetActiveScene().name);
        // CharaCount stays at the drawn character 3 through the load.
        Assert.Equal(3, Pref("CharaCount"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EscapeStartsTowerZeroOnlyWhileSettingsAreClosed()
    {
        // Tower starts at 3 so that a reset to 0 is visible.
        PlayerPrefs.SetInt("Tower", 3);
        Startgame start = null;
        TowerMap map = null;
        Scene("SettingsMenu", 0, () => start = Launcher(MenuSelect(1), out map));
        Host.Run(0.2f);
        start.settingsScreen.SetActive(true);
        Host.Key(KeyCode.Escape);
        // Host.Step after the key press lets an Update read it before the assertion.
        Host.Step();
        Assert.Equal(3, Pref("Tower"));
        Assert.False(map.gameObject.activeSelf);

        // Once settings close, Escape starts tower 0 and opens the transition.
        start.settingsScreen.SetActive(false);
        Host.Key(KeyCode.Escape);
        Host.Step();
        Assert.Equal(0, Pref("Tower"));
        Assert.True(map.gameObject.activeSelf && start.dots.activeSelf);
    }

    [Fact]
    public void CarouselStepsWithinItsRangeAndSettlesWithTheChosenTowerOnTop()
    {
        Startgame start = null;
        Scene("SettingsMenu", 0, () => start = Launcher(MenuSelect(1), out _));
        SelectTower carousel = start.GetComponent<SelectTower>();
        Host.Step();
        // At angle 0 a left move stays at 0, the lower clamp.
        carousel.MOVELeft();
        Assert.Equal(0, carousel.angle);
        // Four right moves reach 60, not 80, because of maxAngle.
        for (int i = 0; i < 4; i++) carousel.MOVERight();
        Assert.Equal(60, carousel.angle);
        // One left move from 60 gives 40. FixA and 1.5 s of settling then bring the root to z 40
        // and tower 2 to the top at (0, 20).
        carousel.MOVELeft();
        carousel.FixA();
        Host.Run(1.5f);
        Assert.Equal(40, Z(carousel.transform), 2);
        Vector3 top = carousel.Towers[2].transform.position;
        Assert.Equal(0, top.x, 2);
        Assert.Equal(20, top.y, 2);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DifficultyPanelFreezesTheCarouselUntilClosed()
    {
        Startgame start = null;
        Scene("SettingsMenu", 0, () => start = Launcher(MenuSelect(1), out _));
        SelectTower carousel = start.GetComponent<SelectTower>();
        Host.Run(0.2f);
        // ChooseDiff opens the difficulty panel with the gradient and disables both the button and
        // its collider.
        Assert.True(Host.Click(start.ChooseDiff, start.chooseDifbtn));
        Assert.False(start.chooseDifbtn.interactable || start.chooseDifbtn.GetComponent<BoxCollider2D>().enabled);
        Assert.True(start.diff.activeSelf && start.gradient.activeSelf);
        Host.Run(0.5f);
        // A step requested while the panel is open leaves the root at 0° for as long as it stays
        // open.
        carousel.MOVERight();
        Host.Run(0.5f);
        Assert.Equal(0, Z(carousel.transform), 2);

        Assert.True(Host.Click(start.Close));
        Assert.False(start.diff.activeSelf || start.gradient.activeSelf);
        // After Close, the button turns interactable again and the earlier step shows up as a 20°
        // rotation within 1 s.
        Host.Run(1f);
        Assert.True(start.chooseDifbtn.interactable);
        Assert.Equal(20, Z(carousel.transform), 1);
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Decodes a path's number from its digit sprites. If Digit3 is hidden, Digit2 alone is the
    /// value; otherwise the value is Digit2 × 10 + Digit3, so sprites 1 and 0 give 10. IndexOf
    /// yields −1 for a sprite not in numbers.
    /// </summary>
    static int Label(TowerMap map, Transform path)
    {
        int tens = map.numbers.IndexOf(path.GetChild(2).GetComponent<SpriteRenderer>().sprite);
        return path.GetChild(3).gameObject.activeSelf ? tens * 10 + map.numbers.IndexOf(path.GetChild(3).GetComponent<SpriteRenderer>().sprite) : tens;
    }

    /// <summary>
    /// Columns: Level, NumberFloors, expected count of built paths, final-floor y, marker y,
    /// UIFloor y after scrolling, and the label of the path at local y 1.
    /// </summary>
    [Theory]
    [InlineData(0, 12, 11, 12, 0, 0, 2)]   // first map: one floor per level, no scroll (C6)
    [InlineData(3, -1, 12, 13, 3, 0, 2)]   // endless: ten floors beyond the level
    [InlineData(8, 20, 19, 20, 8, -8, 2)]  // block start: previous block shown, then scrolled down 8
    [InlineData(9, 20, 13, 12, 1, 0, 10)]  // inside the second block: two floors kept below, labels from 10
    public void TowerMapBuildsNumberedFloorsFromLevelAndFloorCount(int level, int floors, int paths, int finalY, int markerY, int floorsY, int firstLabel)
    {
        PlayerPrefs.SetInt("Level", level);
        PlayerPrefs.SetInt("NumberFloors", floors);
        PlayerPrefs.SetInt("Tower", 1);
        TowerMap map = null;
        // A map built active on its own, with no launcher, reads the prefs set above when it
        // starts.
        Host.Build(() => map = Map(null, true));
        // 1.5 s lets any scroll of the floor column finish before positions are checked.
        Host.Run(1.5f);

        var built = new List<Transform>();
        // Only instantiated path copies count toward the expected path total; other children of
        // UIFloor are ignored.
        foreach (Transform t in map.UIFloor.transform)
            if (t.name == "Path(Clone)") built.Add(t);
        Assert.Equal(paths, built.Count);
        Assert.Equal(finalY, map.finalFloor.transform.localPosition.y);
        Assert.Equal(markerY, map.marker.transform.localPosition.y, 1);
        Assert.Equal(floorsY, map.UIFloor.transform.localPosition.y, 1);
        // The path at local y 1 is the lowest one shown. Find returns null if there is none, and
        // Label would then throw.
        Transform first = built.Find(t => t.localPosition.y == 1);
        Assert.Equal(firstLabel, Label(map, first));
        // Child 1 of the path is expected to show numbers[2] in every row.
        Assert.Same(map.numbers[2], first.GetChild(1).GetComponent<SpriteRenderer>().sprite);
        // Tower 1's background is expected for levels up to 8 but not at level 9; the foreground
        // is expected in every row.
        Assert.Equal(level <= 8, map.Backgrounds[1].activeSelf);
        Assert.True(map.Foregrounds[1].activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TowerMapHidesPastTheFinalFloor()
    {
        // Level 5 is past the three-floor total, so the map is expected to switch itself off
        // without building any floors.
        PlayerPrefs.SetInt("Level", 5);
        PlayerPrefs.SetInt("NumberFloors", 3);
        TowerMap map = null;
        Host.Build(() => map = Map(null, true));
        Host.Step();
        Assert.False(map.gameObject.activeSelf);
        Assert.Equal(0, map.UIFloor.transform.childCount);
    }

    // ---- J6 menu select and gold unlock ----

    static Text GoldText() => GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();

    [Fact]
    public void MenuSelectEquipsOwnedItemsAndGoldUnlocksALockedOne()
    {
        SelectCharacter select = null;
        // The menu starts with 500 gold and character 1 owned.
        DataScript data = Scene("SettingsMenu", 500, () => select = MenuSelect(3));
        data.CharactersUnlocked[1] = true;
        Host.Run(0.2f);
        CreateSword preview = select.GetComponent<ChangeGear>().chara;

        Assert.True(Host.Click(() => select.CharacterButton(1)));
        Host.Step();
        // Choosing an owned character builds its UI clone as the preview's single child. The
        // chosen entry's button becomes non-interactable while the others stay clickable.
        Assert.Equal("CharaUI1(Clone)", preview.transform.Cast<Transform>().Single().name);
        Assert.True(select.Characters[0].GetComponent<Button>().interactable && !select.Characters[1].GetComponent<Button>().interactable);

        // SetPrice runs before the locked character is pressed, so the board opens at once. The
        // price of 300 shows in white because 500 covers it.
        Assert.True(Host.Click(() => { select.SetPrice(300); select.CharacterButton(2); }));
        Host.Run(0.1f);
        Assert.True(select.board.activeSelf && select.PriceText.text == "300" && select.PriceText.color == Color.white);
        // While the board is open, the EventSystem is off, so other UI ignores clicks.
        Assert.Null(GameObject.FindGameObjectWithTag("EventSystem"));

        // A tap on the confirm button spends 300, leaving 200. It unlocks character 2, shows the
        // stars and writes the save file as JSON with the unlock and totalGoldSpent 300.
        Host.Tap(Centre);
        Assert.Equal(200, data.Gold);
        Assert.Equal("200", GoldText().text);
        Assert.True(data.CharactersUnlocked[2] && select.stars.activeSelf);
        var saved = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Application.persistentDataPath + "/gameData.dat")).RootElement;
        Assert.True(saved.GetProperty("CharactersUnlocked")[2].GetBoolean());
        Assert.Equal(300, saved.GetProperty("totalGoldSpent").GetInt32());
        Host.Run(0.3f);
        Assert.False(select.board.activeSelf);
        // Buying does not equip: CharaCount stays 1 until character 2 is pressed again.
        Assert.Equal(1, Pref("CharaCount"));
        Assert.True(Host.Click(() => select.CharacterButton(2)));
        Assert.Equal(2, Pref("CharaCount"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PriceBoardWaitsForAPriceSpendsNothingWhenShortAndClosesOnATapOutside()
    {
        SelectCharacter select = null;
        AudioSource click = null;
        DataScript data = Scene("SettingsMenu", 100, () => { select = MenuSelect(3); click = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<AudioSource>(); });
        Host.Run(0.2f);

        // Weapon 2 is locked, and no price has been set yet.
        Assert.True(Host.Click(() => select.WeaponButton(2)));
        Host.Run(0.2f);
        Assert.False(select.board.activeSelf);
        // The board waits for SetPrice and appears on the next step. The 300 shows red because 100
        // gold is short.
        select.SetPrice(300);
        Host.Step();
        Assert.True(select.board.activeSelf);
        Assert.Equal(Color.red, select.PriceText.color);

        // A confirm tap with too little gold spends nothing, keeps the weapon locked, drops the
        // click pitch to 0.5 and leaves the board open.
        Host.Tap(Centre);
        Assert.Equal(100, data.Gold);
        Assert.False(data.WeaponUnlocked[2]);
        Assert.Equal(0.5f, click.pitch);
        Assert.True(select.board.activeSelf);

        // A tap away from the board resets Price to 0, closes the board within 0.3 s and switches
        // the EventSystem back on.
        Host.Tap(new Vector2(100, 100));
        Assert.Equal(0, select.Price);
        Host.Run(0.3f);
        Assert.False(select.board.activeSelf);
        Assert.NotNull(GameObject.FindGameObjectWithTag("EventSystem"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void WeaponChoiceRebuildsSwordAndShieldAndRandomModeCyclesUntilAChoice()
    {
        SelectCharacter select = null;
        DataScript data = Scene("SettingsMenu", 0, () => select = MenuSelect(3));
        data.CharactersUnlocked[1] = data.WeaponUnlocked[1] = true;
        Host.Run(0.2f);
        ChangeGear gear = select.GetComponent<ChangeGear>();

        // Weapon 1 maps to shield 2 in the sheet's ShieldSelect, so the shield preview rebuilds
        // with a Shield2 clone.
        Assert.True(Host.Click(() => select.WeaponButton(1)));
        Host.Step();
        Assert.Equal(1, Pref("SwordCount"));
        Assert.Equal("Shield2(Clone)", gear.shield.transform.Cast<Transform>().Single().name);

        // Random mode sets CharaRandom to 1 and disables the random button. CharaCount then steps
        // through the owned characters once per second, 0 then 1 here.
        Assert.True(Host.Click(() => select.RandomCharaWeapon(0)));
        Assert.Equal(1, Pref("CharaRandom"));
        Assert.False(select.randomCharaBtn.GetComponent<Button>().interactable);
        Assert.Equal(0, Pref("CharaCount"));
        Host.Run(1.05f);
        Assert.Equal(1, Pref("CharaCount"));

        // Choosing a character ends random mode: the flag clears, the pick is kept and the random
        // button turns interactable again.
        Assert.True(Host.Click(() => select.CharacterButton(0)));
        Host.Run(2f);
        Assert.Equal(0, Pref("CharaRandom"));
        Assert.Equal(0, Pref("CharaCount"));
        Assert.True(select.randomCharaBtn.GetComponent<Button>().interactable);
        Assert.Empty(Host.Errors);
    }

    // ---- J7 in-level select screen ----

    [Fact]
    public void QuestItemShowsProgressUnlocksOnceMetAndClosingRebuildsThePlayer()
    {
        // changeChara is static and persists between tests, so it is cleared first.
        OpenSelectScreen.changeChara = false;
        SelectCharacterLevel select = null;
        OpenSelectScreen opener = null;
        UpgradeScript sheet = null;
        DataScript data = Scene("Infinite_Dungeon", 0, () =>
        {
            select = LevelSelect(3, out opener);
            sheet = GameObject.FindGameObjectWithTag("UpgradeSheet").GetComponent<UpgradeScript>();
            // Price −1 together with a 1000 goal and a quest string is the setup under which the
            // test expects the quest board rather than a gold purchase.
            select.characterPrice[1] = -1;
            CheckQuest quest = select.Characters[1].GetComponent<CheckQuest>();
            quest.Goal = 1000;
            quest.questString = "Climb 1000 m";
        });
        // 400 of 1000 meters is set before opening, so the board should show "400/1000" and a 0.4
        // fill.
        data.metersTraveled = 400;
        Transform player = opener.playerChara.transform;
        Assert.True(Host.Click(opener.Open));
        Assert.True(OpenSelectScreen.isOpen);
        Host.Run(0.2f);

        Assert.True(Host.Click(() => select.CharacterButton(1)));
        Host.Run(0.1f);
        // The quest board's instance is the camera's first child, and its Panel is that instance's
        // first child.
        Transform panel = GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetChild(0);
        Assert.Equal("400/1000", panel.GetChild(2).GetComponent<Text>().text);
        Assert.Equal(0.4f, panel.GetChild(0).GetComponent<Image>().fillAmount, 3);
        Assert.Equal("Climb 1000 m", panel.GetChild(1).GetComponent<TextMeshProUGUI>().text);
        Assert.False(data.CharactersUnlocked[1]);
        // A tap closes the board and switches the EventSystem back on; the character stays locked.
        Host.Tap(Centre);
        Assert.False(panel.parent.gameObject.activeSelf);
        Assert.NotNull(GameObject.FindGameObjectWithTag("EventSystem"));

        // With the goal met, the badge and the character notification are expected to appear when
        // the screen is reopened.
        data.metersTraveled = 1000;
        Assert.True(Host.Click(opener.Close));
        Assert.True(Host.Click(opener.Open));
        Assert.True(On(select.Characters[1].transform, 1));
        Host.Run(0.1f);
        Assert.True(select.notifChara.activeSelf);
        // The press unlocks the character at once. After 0.8 s the character is equipped,
        // changeChara is set and the badge is cleared.
        Assert.True(Host.Click(() => select.CharacterButton(1)));
        Assert.True(data.CharactersUnlocked[1]);
        Host.Run(0.8f);
        Assert.Equal(1, Pref("CharaCount"));
        Assert.True(OpenSelectScreen.changeChara);
        Assert.False(On(select.Characters[1].transform, 1));

        // Closing with changeChara set rebuilds the player with the chosen character's clone and
        // hands its sound set to PlayerAudio, then clears both static flags.
        Assert.True(Host.Click(opener.Close));
        Host.Run(0.1f);
        Assert.False(OpenSelectScreen.isOpen || OpenSelectScreen.changeChara);
        Assert.Equal("Chara1(Clone)", player.Cast<Transform>().Single().name);
        Assert.Same(sheet.CharacterSounds[1].LaunchLow, GameObject.FindGameObjectWithTag("PlayerAudio").GetComponent<PlayerAudioScript>().LaunchLow);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LevelScreenBuysWithEnoughGoldAndBadgesWhatCanBeAfforded()
    {
        OpenSelectScreen.changeChara = false;
        SelectCharacterLevel select = null;
        OpenSelectScreen opener = null;
        AudioSource click = null;
        DataScript data = Scene("Infinite_Dungeon", 300, () =>
        {
            select = LevelSelect(3, out opener);
            click = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<AudioSource>();
            // With 300 gold, weapon 2 at 200 is affordable and character 2 at 500 is not. That
            // shows in their badges and in the weapon-only notification.
            select.weaponPrice[2] = 200;
            select.characterPrice[2] = 500;
        });
        Assert.True(Host.Click(opener.Open));
        Host.Run(0.2f);
        Assert.True(On(select.Weapons[2].transform, 2));
        Assert.False(On(select.Characters[2].transform, 1));
        Assert.True(select.notifWeapon.activeSelf && !select.notifChara.activeSelf);

        // A character the gold does not cover stays locked, costs nothing and drops the click
        // pitch to 0.5.
        Assert.True(Host.Click(() => select.CharacterButton(2)));
        Assert.Equal(300, data.Gold);
        Assert.False(data.CharactersUnlocked[2]);
        Assert.Equal(0.5f, click.pitch);

        // The weapon buy takes effect on the click: 300 − 200 leaves 100 gold, shown in the Gold
        // label. Equipping follows within 0.8 s.
        Assert.True(Host.Click(() => select.WeaponButton(2)));
        Assert.Equal(100, data.Gold);
        Assert.Equal("100", GoldText().text);
        Assert.True(data.WeaponUnlocked[2]);
        Host.Run(0.8f);
        Assert.Equal(2, Pref("SwordCount"));
        Assert.Equal("Sword2(Clone)", select.GetComponent<ChangeGear>().sword.transform.GetChild(0).name);
        Assert.True(OpenSelectScreen.changeChara);
        Assert.False(On(select.Weapons[2].transform, 2) || select.notifWeapon.activeSelf);
        Assert.True(Host.Click(opener.Close));
        Host.Run(0.1f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TabsSwitchTheSwipedListAndEachListKeepsItsPage()
    {
        SelectCharacterLevel select = null;
        OpenSelectScreen opener = null;
        TabScript charaTab = null, swordTab = null;
        Scene("Infinite_Dungeon", 0, () =>
        {
            select = LevelSelect(1, out opener);
            // CharaList and SwordList are found by the child order set up in LevelSelect.
            GameObject chara = select.transform.GetChild(0).gameObject, swords = select.transform.GetChild(1).gameObject;
            var tabs = new List<GameObject>();
            for (int i = 0; i < 2; i++)
            {
                TabScript tab = Add<TabScript>("Tab" + i, null, select.transform);
                tab.gameObject.AddComponent<Button>();
                tab.TabSelect = new List<GameObject> { chara, swords };
                // Both tabs hold the same list object, so the tab added afterwards is visible to
                // the first one as well.
                tab.Tabs = tabs;
                tab.charaListObj = chara;
                tab.swordListObj = swords;
                tabs.Add(tab.gameObject);
                if (i == 0) charaTab = tab; else swordTab = tab;
            }
        });
        Transform swordsList = select.transform.GetChild(1), charaList = select.transform.GetChild(0);
        Assert.True(Host.Click(opener.Open));
        Host.Run(0.2f);

        // A leftward swipe of 300 pixels. Press, drag and release each get their own step so every
        // phase is seen, and 1.5 s lets the list settle.
        void Swipe()
        {
            Host.Press(new Vector2(800, 960));
            Host.Step();
            Host.Drag(new Vector2(500, 960));
            Host.Step();
            Host.Release(new Vector2(500, 960));
            Host.Run(1.5f);
        }
        // Switching to the sword tab shows the sword list, hides the character list and disables
        // that tab's button.
        Assert.True(Host.Click(() => swordTab.Tab(1)));
        Assert.True(swordsList.gameObject.activeSelf && !charaList.gameObject.activeSelf);
        Assert.False(swordTab.GetComponent<Button>().interactable);
        Swipe();
        // One swipe moves the sword list one page, to −4.7, while the character list stays at 0.
        Assert.Equal(-4.7f, swordsList.localPosition.x, 2);
        Assert.Equal(0, charaList.localPosition.x, 2);

        Assert.True(Host.Click(() => charaTab.Tab(0)));
        Assert.True(swordTab.GetComponent<Button>().interactable);
        // After switching away and back, the sword list still sits at its page, and a second swipe
        // takes it to −9.4.
        Assert.True(Host.Click(() => swordTab.Tab(1)));
        Swipe();
        Assert.Equal(-9.4f, swordsList.localPosition.x, 2);
        Assert.True(Host.Click(opener.Close));
        Assert.Empty(Host.Errors);
    }

    // ---- J8 leaderboards ----

    static long Kept(string board)
    {
        var leaderboard = Social.CreateLeaderboard();
        leaderboard.id = board;
        leaderboard.LoadScores(ok => { });
        return leaderboard.scores.Length == 0 ? -1 : leaderboard.scores[0].value;
    }

    [Fact]
    public void ShowLeaderboardSignsInAndReportsTheBestsToThePlayersBoards()
    {
        // DoNotSignIn keeps the user signed out at start, so the test can see ShowLeaderboard sign
        // in.
        PlayerPrefs.SetInt("DoNotSignIn", 1);
        LeaderboardScript board = null;
        DataScript data = Scene("SettingsMenu", 0, () =>
        {
            Make("EventSystem", "EventSystem");
            board = Add<LeaderboardScript>("Leaderboard");
        });
        data.BestScore = 1234;
        data.BestDistance = 567;
        Host.Step();
        Assert.False(Social.localUser.authenticated);
        Assert.True(Host.Click(board.ShowLeaderboard));
        Assert.True(Social.localUser.authenticated);
        // The best score goes to the best board and the best distance to the global board.
        Assert.Equal(1234, Kept("YOUR_BEST_LEADERBOARD_ID"));
        Assert.Equal(567, Kept("YOUR_GLOBAL_LEADERBOARD_ID"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MenuBoardSortsRivalsYouAndFriends()
    {
        MenuLeaderboardScript menu = null;
        MenuCamera cam = null;
        DataScript data = Scene("SettingsMenu", 0, () =>
        {
            Sounds();
            cam = MenuCam(Make("EventSystem", "EventSystem"));
            CreateDungeonScores friends = Add<CreateDungeonScores>("Friends", "FriendsScores");
            // Two cached friends, one above and one below the player's 8000, so the sort has to
            // place the player between them.
            friends.cachedBestScores["Ann"] = 20000;
            friends.cachedBestScores["Bob"] = 500;
            menu = Add<MenuLeaderboardScript>("Leaderboard");
            menu.AllBoards = Make("Boards");
            menu.BarSprites = Blanks<Sprite>(5);
            menu.BubbleSprites = Blanks<Sprite>(5);
            menu.CrownSprites = Blanks<Sprite>(3);
            // Board template: Texts holds Score, Name, Friend and Rank (each with a Shadow child),
            // with Friend and Rank hidden. It also has a Bubble whose Crown holds a Shine.
            menu.Board = Host.Asset(() =>
            {
                GameObject b = Make("Board");
                b.AddComponent<SpriteRenderer>();
                Transform texts = Make("Texts", null, b.transform).transform;
                foreach (string name in new[] { "Score", "Name", "Friend", "Rank" })
                {
                    // Friend uses legacy Text and the others use TMP. The parent of the Shadow
                    // text is the named text object itself.
                    Transform t = name == "Friend" ? Add<Text>("Shadow", null, Add<Text>(name, null, texts).transform).transform.parent
                        : Add<TextMeshProUGUI>("Shadow", null, Add<TextMeshProUGUI>(name, null, texts).transform).transform.parent;
                    t.gameObject.SetActive(name == "Score" || name == "Name");
                }
                Transform bubble = Add<SpriteRenderer>("Bubble", null, b.transform).transform;
                Transform crown = Add<SpriteRenderer>("Crown", null, bubble).transform;
                Hidden("Shine", crown);
                crown.gameObject.SetActive(false);
                return b;
            });
        });
        data.BestScore = 8000;
        Host.Step();

        Transform boards = menu.AllBoards.transform;
        // The test expects 12 boards with YmaxLeader 6. Ann leads at index 0, the player is at
        // index 4 with rank 5, and Bob is last at index 11 with rank 12.
        Assert.Equal(12, boards.childCount);
        Assert.Equal(6, cam.YmaxLeader);
        Transform ann = boards.GetChild(0), you = boards.GetChild(4), bob = boards.GetChild(11);
        Assert.Equal("Ann", ann.GetChild(0).GetChild(2).GetComponent<Text>().text);
        // A friend's board shows the Friend text instead of the Name text, and the top board's
        // crown is shown.
        Assert.False(ann.GetChild(0).GetChild(1).gameObject.activeSelf);
        Assert.True(ann.GetChild(1).GetChild(0).GetChild(0).gameObject.activeSelf);
        Assert.Equal(Language.Get("LEADERBOARD_PLAYER_01"), boards.GetChild(1).GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(Language.Get("YOU"), you.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("5", you.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text);
        Assert.Same(menu.BarSprites[0], you.GetComponent<SpriteRenderer>().sprite);
        Assert.Same(menu.BubbleSprites[1], you.GetChild(1).GetComponent<SpriteRenderer>().sprite);
        // Boards step down 0.9 from y 2, so the fifth board sits at 2 − 0.9·4 = −1.6.
        Assert.Equal(2 - 0.9f * 4, you.localPosition.y, 3);
        // The player's board uses bar sprite 0 and bubble 1; other boards, such as Bob's, use bar
        // 1.
        Assert.Same(menu.BarSprites[1], bob.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal("12", bob.GetChild(0).GetChild(3).GetComponent<TextMeshProUGUI>().text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DungeonLoadPlacesOneBestDistanceMarkerOnceThereIsADistance()
    {
        // Marker template: Part0–2 are children 0–2, and Label (child 3) holds Name (TMP) and
        // Distance (Text), each with a Shadow.
        GameObject medal = Host.Asset(() =>
        {
            GameObject m = Make("MedalLine", "Medal");
            for (int i = 0; i < 3; i++) Make("Part" + i, null, m.transform);
            Transform label = Make("Label", null, m.transform).transform;
            Add<TextMeshProUGUI>("Shadow", null, Add<TextMeshProUGUI>("Name", null, label).transform);
            Add<Text>("Shadow", null, Add<Text>("Distance", null, label).transform);
            return m;
        });
        // The medal and the high-score line share one template, so a single Medal-tagged marker
        // tells the test that one line was placed.
        CreateDungeonScores NewScores() { CreateDungeonScores s = Add<CreateDungeonScores>("DungeonScores"); s.MedalLine = medal; s.Highscoreline = medal; return s; }
        // In the menu, with no best distance yet, no marker is expected.
        DataScript data = Scene("SettingsMenu", 0, () => NewScores());
        Host.Step();
        Assert.Empty(GameObject.FindGameObjectsWithTag("Medal"));

        data.BestDistance = 455;
        // The dungeon builder adds nothing, so the marker must come from the scores object created
        // earlier.
        Host.SceneBuilders["Infinite_Dungeon"] = () => { };
        Host.LoadScene("Infinite_Dungeon");
        Host.Step();
        GameObject[] markers = GameObject.FindGameObjectsWithTag("Medal");
        Assert.Single(markers);
        // A best distance of 455 puts the marker at y 45 and labels it "455m".
        Assert.Equal(45, markers[0].transform.position.y);
        Assert.Equal(Language.Get("MAX_DISTANCE"), markers[0].transform.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("455m", markers[0].transform.GetChild(3).GetChild(1).GetChild(0).GetComponent<Text>().text);

        Host.SceneBuilders["SettingsMenu"] = () => { };
        // Returning to the menu is expected to leave no marker.
        Host.LoadScene("SettingsMenu");
        Host.Step();
        Assert.Empty(GameObject.FindGameObjectsWithTag("Medal"));
        Assert.Empty(Host.Errors);
    }
}
