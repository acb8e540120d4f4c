/*
 * Builds small Unity scenes in code and drives them through the test host to check three things:
 * the gold chest in the menu shop, the prize chest offered at the end of a level, and the
 * real-money chest, remove-ads and level-shop purchases. Each test first loads a save through a
 * scene builder (Save) and then builds the objects the scripts look up (Menu, Level or an inline
 * build). It then presses, releases and taps at world points, which the scene camera converts to
 * screen points. Buy picks a seed for Unity's Random before the release frame so that the draw is
 * steered. The assertions read gold, unlock flags, PlayerPrefs and chest children reached by fixed
 * child indexes, and every test ends by requiring an empty Host.Errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>J24 shop gold chest, J25 level prize chest, J28 real-money chests and remove ads.</summary>
public class GachaTests : GameTest
{
    /// <summary>
    /// Buttons are put on this layer, and the scripts get uiMask = 1 &lt;&lt; 5 = 32, so a tap's
    /// hit test only reaches objects on it.
    /// </summary>
    const int UILayer = 5;
    /// <summary>
    /// These are handed to the shop and the level board as their rarity colors, so comparing a
    /// reward's tint against them shows which rarity the script applied.
    /// </summary>
    static readonly Color CommonTint = new Color(0, 1, 0, 1), EpicTint = new Color(1, 0, 1, 1), LegendaryTint = new Color(1, 1, 0, 1);
    /// <summary>
    /// The menu camera sits at x = 8, so menu points are centred there: the buy button, the equip
    /// button, and a spot away from both that counts as a tap outside.
    /// </summary>
    static readonly Vector3 MenuBuy = new Vector3(8, -3, 0), MenuEquip = new Vector3(8, -4.5f, 0), MenuOutside = new Vector3(8, 3, 0);
    /// <summary>
    /// The same three points for the level scene, whose camera sits at x = 0.
    /// </summary>
    static readonly Vector3 LevelBuy = new Vector3(0, -3, 0), LevelEquip = new Vector3(0, -4.5f, 0), LevelOutside = new Vector3(0, 3, 0);

    /// <summary>
    /// Assigned from Save at the start of each test and read by LegendaryDuplicates, so it must be
    /// set before that helper runs.
    /// </summary>
    DataScript data;
    Camera cam;
    /// <summary>
    /// Both are created in Shared; tests read their active state to see whether input is blocked
    /// and whether the purchase overlay is showing.
    /// </summary>
    GameObject eventSystem, overlay;

    // ---- scene parts ----

    static GameObject Inactive(string name, Transform parent = null)
    {
        // The object is created and then deactivated, so scripts can hold a reference to it while
        // it stays hidden until they show it.
        GameObject go = Make(name, null, parent);
        go.SetActive(false);
        return go;
    }

    static GameObject UiButton(string name, Vector3 position, Transform parent)
    {
        // Tagged "Button", placed on the UI layer and given a 2 by 1 collider centred on the
        // position, so a tap at that world point hits it.
        GameObject b = Make(name, "Button", parent);
        b.layer = UILayer;
        b.transform.position = position;
        b.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
        b.AddComponent<SpriteRenderer>();
        return b;
    }

    // chest: body (animator, lid, reward with labels and tint), idle effect, open effect
    static GameObject Chest(string name, Transform parent)
    {
        // The creation order fixes the child indexes the helpers below use. The chest's children
        // are Body (0), Idle (1) and Opened (2). Body's children are Lid (0) and Reward (1).
        // Reward's children are Info (0) and Tint (1). Info holds Labels, whose children are New
        // (0) and Duplicate (1).
        GameObject chest = Make(name, null, parent);
        GameObject body = Make("Body", null, chest.transform);
        body.AddComponent<Animator>();
        body.AddComponent<SpriteRenderer>();
        Make("Lid", null, body.transform);
        GameObject reward = Make("Reward", null, body.transform);
        GameObject labels = Make("Labels", null, Make("Info", null, reward.transform).transform);
        Add<TextMeshProUGUI>("Rarity", null, Make("New", null, labels.transform).transform);
        Add<Text>("Refund", null, Make("Duplicate", null, labels.transform).transform);
        Add<SpriteRenderer>("Tint", null, reward.transform);
        // The reward starts hidden; the tests expect it shown only after the opening run that
        // follows the first tap outside.
        reward.SetActive(false);
        Inactive("Idle", chest.transform);
        Inactive("Opened", chest.transform);
        return chest;
    }

    /// <summary>
    /// Body is child 0 of the chest, and Reward is child 1 of Body because Lid was made first.
    /// </summary>
    static Transform Reward(GameObject chest) => chest.transform.GetChild(0).GetChild(1);
    static Transform Labels(GameObject chest) => Reward(chest).GetChild(0).GetChild(0);
    /// <summary>
    /// The TextMeshPro text under New, into which the script writes the drawn rarity name.
    /// </summary>
    static string Rarity(GameObject chest) => Labels(chest).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// Reward's child 1 holds the SpriteRenderer whose color shows the rarity.
    /// </summary>
    static Color Tint(GameObject chest) => Reward(chest).GetChild(1).GetComponent<SpriteRenderer>().color;

    // select-screen entry: button, sprite and animator, preview sprite, three badges
    static GameObject Item(string name, Transform parent)
    {
        // A select-screen entry has Gfx as child 0 and Badge1 to Badge3 as children 1 to 3. The
        // sprite under Gfx/Anim carries its own StartingColor.
        GameObject item = Make(name, null, parent);
        item.AddComponent<Image>();
        item.AddComponent<Button>();
        item.AddComponent<StartingColor>();
        GameObject gfx = Make("Gfx", null, item.transform);
        gfx.AddComponent<SpriteRenderer>();
        gfx.AddComponent<Animator>();
        GameObject anim = Make("Anim", null, gfx.transform);
        anim.AddComponent<Animator>();
        Add<SpriteRenderer>("Sprite", null, anim.transform).gameObject.AddComponent<StartingColor>();
        for (int i = 1; i <= 3; i++) Inactive("Badge" + i, item.transform);
        return item;
    }

    static List<GameObject> Items(string name, int count)
    {
        Transform parent = Make(name + "s").transform;
        // All entries share one parent named with an added "s", and they are named name0 up to
        // name(count - 1); for example, Items("Chara", 9) gives Chara0 to Chara8 under Charas.
        return Enumerable.Range(0, count).Select(i => Item(name + i, parent)).ToList();
    }

    /// <summary>
    /// Creates the objects that both the menu and the level scripts find by tag: event system, menu
    /// sounds with three audio sources, gold counter, loading overlay, purchaser and main camera.
    /// It must run inside a Host.Build callback before the scene-specific objects are added.
    /// </summary>
    void Shared(float camX)
    {
        eventSystem = Make("EventSystem", "EventSystem");
        MenuSounds sounds = Add<MenuSounds>("MenuSounds", "MenuSounds");
        sounds.gameObject.AddComponent<AudioSource>();
        Add<AudioSource>("Source2", null, sounds.transform);
        Add<AudioSource>("Source3", null, sounds.transform);
        // Every single-clip sound field gets the same blank clip, and reward gets three blanks, so
        // no sound lookup finds an empty slot.
        sounds.Select = sounds.Board = sounds.Unlock = sounds.Cancel = sounds.Tap = sounds.Open = sounds.turn = sounds.Halo = new AudioClip();
        sounds.reward = Blanks<AudioClip>(3);
        GameObject counter = Make("GoldCounter");
        counter.AddComponent<Animator>();
        Add<Text>("Gold", "Gold", counter.transform);
        // The overlay is an inactive child of the object tagged LoadingPurchase; the purchase
        // tests expect it shown while a purchase is pending and hidden afterwards.
        overlay = Inactive("Overlay", Make("Loading", "LoadingPurchase").transform);
        Add<Purchaser>("Purchaser", "Purchaser");
        cam = Add<Camera>("Camera", "MainCamera");
        // z = -100 keeps the camera in front of everything built at z = 0, and camX picks the menu
        // (8) or level (0) layout.
        cam.transform.position = new Vector3(camX, 0, -100);
    }

    // the save object as it arrives from the splash scene
    static DataScript Save(int gold, string scene)
    {
        // data is assigned inside the builder lambda, so the returned value depends on LoadScene
        // having run the builder registered for that scene name.
        DataScript data = null;
        Host.SceneBuilders[scene] = () => data = GameData(gold);
        Host.LoadScene(scene);
        return data;
    }

    static string GoldText() => GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>().text;

    void Tap(Vector3 world) => Host.Tap(cam.WorldToScreenPoint(world));

    // taps a buy button; the draw in the release frame rolls a weapon or a character and a rarity value in [from, to)
    void Buy(Vector3 world, bool weapon, float from, float to)
    {
        // The press is sent and stepped before the seed is chosen. The seed is set just before the
        // release, so the seeded sequence starts in the release frame.
        Vector2 p = cam.WorldToScreenPoint(world);
        Host.Press(p);
        Host.Step();
        // The search has no upper bound on seeds; it stops at the first seed that fits.
        for (int seed = 1; ; seed++)
        {
            var r = new System.Random(seed);
            float kind = (float)r.NextDouble(), rarity = (float)r.NextDouble();
            // kind <= 0.5 is taken to mean a weapon. For example, with weapon = true, from = 0.7
            // and to = 0.95, a seed is accepted only when its first System.Random value is at most
            // 0.5 and its second lies in [0.7, 0.95). Passing to = 1 accepts any rarity value at
            // or above from.
            if (kind <= 0.5f == weapon && rarity >= from && rarity < to)
            {
                Random.InitState(seed);
                break;
            }
        }
        Host.Release(p);
        Host.Step();
    }

    // menu: the shop with three chests, its select screen and the menu camera
    ShopScript Menu(int gold)
    {
        // The save has one daily reward of 100 and FirstCharaChest set; tests that need the
        // first-chest path clear FirstCharaChest afterwards.
        data = Save(gold, "SettingsMenu");
        data.ListOfDailyRewards = new List<int> { 100 };
        data.FirstCharaChest = true;
        ShopScript shop = null;
        Host.Build(() =>
        {
            Shared(8);
            shop = Add<ShopScript>("Shop");
            shop.CommonColor = CommonTint;
            shop.EpicColor = EpicTint;
            shop.LegendaryColor = LegendaryTint;
            shop.Chests = new List<GameObject>();
            shop.BoardInfo = new List<GameObject>();
            // Each of the three chests gets a board entry whose child 0/child 0 is the Price text;
            // the too-little-gold test reads that text's color through this path.
            for (int i = 0; i < 3; i++)
            {
                shop.Chests.Add(Chest("Chest" + i, null));
                GameObject info = Make("Info" + i);
                Add<Text>("Price", null, Make("Row", null, info.transform).transform);
                shop.BoardInfo.Add(info);
            }
            // The chest shown by default is the first one; the paid-chest test expects BuyChest(1)
            // to show Chests[1] and hide Chests[0].
            shop.chest = shop.Chests[0];
            shop.Chestscale = new Vector3(0.5f, 0.5f, 1);
            shop.board = Make("Board");
            shop.button = UiButton("BuyButton", MenuBuy, Make("Buy", null, shop.board.transform).transform);
            shop.button.AddComponent<Pulsate>();
            shop.EquipButton = UiButton("Equip", MenuEquip, null);
            shop.sprtbutton = new Sprite();
            shop.sprtbutton_pressed = new Sprite();
            // 1 << 5 = 32 is the mask for UILayer, so only the buy and equip buttons are hit by
            // taps.
            shop.uiMask = 1 << UILayer;
            shop.dailyButton = Add<SpriteRenderer>("DailyButton").gameObject;
            shop.dailyBoard = Inactive("DailyBoard");
            shop.GradientChestOpening = Inactive("Gradient");
            shop.TriangleTuto = Inactive("TutoTriangle");
            shop.gradientTuto = Make("TutoGradient");
            shop.buttonTuto = new List<Button>();
            shop.CharaNotif = Inactive("CharaNotif");
            shop.gradientAchievement = Inactive("AchievementGradient");
            shop.AdsTokens = new List<GameObject> { Make("AdToken"), Make("AdToken") };
            shop.RewardGot = new List<GameObject> { Make("Day1") };
            shop.RewardDay = new List<TextMeshProUGUI>();
            shop.GemChestButton = Enumerable.Range(0, 4).Select(i => Add<SpriteRenderer>("Gem" + i).gameObject).ToList();
            shop.CountdownReward = Add<TextMeshProUGUI>("Countdown");
            shop.CountdownReward02 = Add<TextMeshProUGUI>("Countdown02");
            shop.RewardSelected = Make("DaySelected");
            shop.RewardTextButton = Add<Text>("DailyGold");
            Add<Text>("Shadow", null, shop.RewardTextButton.transform);
            shop.RewardTextChest = Add<Text>("DailyChestGold");

            SelectCharacter select = Add<SelectCharacter>("Select");
            ChangeGear gear = select.gameObject.AddComponent<ChangeGear>();
            gear.chara = Add<CreateSword>("CharaGear");
            gear.sword = Add<CreateSword>("SwordGear");
            gear.shield = Add<CreateSword>("ShieldGear");
            // Nine character entries and nine weapon entries, enough for the ids 0 to 7 used by
            // the pools in these tests.
            select.Characters = Items("Chara", 9);
            select.Weapons = Items("Weapon", 9);
            select.randomCharaBtn = Item("RandomChara", null);
            select.randomWeaponBtn = Item("RandomWeapon", null);
            select.selectionBorder = new List<GameObject> { Make("Border0"), Make("Border1") };
            select.board = Inactive("UnlockBoard");
            select.button = Make("UnlockButton");
            select.stars = Make("Stars");
            select.PriceText = Add<Text>("UnlockPrice");
            shop.unlockCharaScript = select;

            MenuCamera menuCam = cam.gameObject.AddComponent<MenuCamera>();
            menuCam.shopScript = shop;
            menuCam.ScreenLeftpos = Make("ScreenLeft");
            // ScreenLeftpos is placed at the camera's own position (x = 8), so the menu camera
            // starts at rest on the shop.
            menuCam.ScreenLeftpos.transform.position = cam.transform.position;
            menuCam.SelectChara = Make("CharaList");
            menuCam.eventSystem = eventSystem;
            menuCam.settingsScreen = Inactive("Settings");

            // The board and equip button are hidden at the end of the build, so each test starts
            // with them closed.
            shop.board.SetActive(false);
            shop.EquipButton.SetActive(false);
        });
        // Runs 0.2 seconds so the start-up code of the built scripts has run before the test acts.
        Host.Run(0.2f);
        return shop;
    }

    // level: the score screen (its own work, J20, is not this job's) hands out the prize board prefab
    OverGame Level(int gold, List<int> charaPool, List<int> weaponPool)
    {
        // Builds the prize board as a prefab asset, which OverGame.GetUnlockBoard instantiates,
        // plus a scene holding only the shared objects and a disabled OverGame.
        data = Save(gold, "Dungeon");
        data.FirstCharaChest = true;
        GameObject prefab = Host.Asset(() =>
        {
            LevelGacha g = Add<LevelGacha>("UnlockBoard", "LevelGacha");
            g.board = Make("Board", null, g.transform);
            g.button = UiButton("BuyButton", LevelBuy, Make("Buy", null, g.board.transform).transform);
            g.chest = Chest("Chest", g.transform);
            g.reward = Reward(g.chest).gameObject;
            g.GradientChestOpening = Inactive("Gradient", g.transform);
            g.EquipButton = UiButton("Equip", LevelEquip, g.transform);
            g.EquipButton.SetActive(false);
            g.CommonColor = CommonTint;
            g.EpicColor = EpicTint;
            g.LegendaryColor = LegendaryTint;
            g.Noduplicate = new List<int>();
            // Each rarity pool holds one id: index 0 of the given list is common, 1 is epic and 2
            // is legendary.
            g.CharactersCommon = new List<int> { charaPool[0] };
            g.CharactersEpic = new List<int> { charaPool[1] };
            g.CharactersLegendary = new List<int> { charaPool[2] };
            g.WeaponsCommon = new List<int> { weaponPool[0] };
            g.WeaponsEpic = new List<int> { weaponPool[1] };
            g.WeaponsLegendary = new List<int> { weaponPool[2] };
            // The tests use rarity values below 0.5 for common, 0.5 to 0.9 for epic and from 0.9
            // for legendary, matching these two thresholds.
            g.chanceCommon = 0.5f;
            g.chanceEpic = 0.9f;
            // With a price of 1000, a save holding 1200 drops to 200 after one buy, and one
            // holding 999 cannot buy.
            g.Price = 1000;
            g.Chestscale = new Vector3(0.5f, 0.5f, 1);
            g.uiMask = 1 << UILayer;
            g.sprtbutton = new Sprite();
            g.sprtbutton_pressed = new Sprite();
            return g.gameObject;
        });
        OverGame over = null;
        Host.Build(() =>
        {
            Shared(0);
            CamFollow follow = cam.gameObject.AddComponent<CamFollow>();
            // CamFollow and OverGame are left disabled, so the test itself calls GetUnlockBoard
            // and no per-frame logic moves the camera.
            follow.enabled = false;
            follow.camShake = Add<Camera>("Shake", null, cam.transform);
            over = Add<OverGame>("GameOver", "GameOver");
            over.enabled = false;
            over.UnlockBoardprefab = prefab;
        });
        Host.Step();
        return over;
    }

    // with every pool owned (legendary character 6 and weapon 7 too), a legendary roll of either type draws its
    // legendary item again and refunds 500
    void LegendaryDuplicates(System.Action open, GameObject chest, Vector3 buy, float legendary, Vector3 outside)
    {
        // Owning legendary character 6 and weapon 7 makes every pool fully owned, so the legendary
        // draw can only be a duplicate.
        data.CharactersUnlocked[6] = data.WeaponUnlocked[7] = true;
        data.GetNumbChara();
        // Runs a character roll first and then a weapon roll. Each costs 1000 and refunds 500, so
        // the two together lower gold by 1000.
        foreach (bool weapon in new[] { false, true })
        {
            open();
            Buy(buy, weapon, legendary, 1);
            Assert.Equal("x500", Labels(chest).GetChild(1).GetChild(0).GetComponent<Text>().text);
            Assert.Equal(LegendaryTint, Tint(chest));
            // The first outside tap starts the reveal, which the 1-second run lets finish; the
            // second tap closes the board.
            Tap(outside);
            Host.Run(1f);
            Tap(outside);
            Host.Run(0.2f);
        }
    }

    // ---- J24 shop gold chest ----

    [Fact]
    public void ShopGoldChestSpendsGoldRevealsANewCharacterAndEquipsIt()
    {
        ShopScript shop = Menu(1500);
        // Cleared so this chest takes the regular pools set below instead of the first-character
        // path.
        data.FirstCharaChest = false;
        shop.CharactersCommon = new List<int> { 1 };
        shop.CharactersEpic = new List<int> { 2 };
        shop.CharactersLegendary = new List<int> { 3 };
        // Only one character per rarity (1, 2, 3) and the single weapon 4 are available, so the
        // drawn character's id also names its rarity.
        shop.WeaponsCommon = shop.WeaponsEpic = shop.WeaponsLegendary = new List<int> { 4 };

        Assert.True(Host.Click(() => shop.OpenBoardFirstChest()));
        Host.Run(0.1f);
        Assert.True(shop.board.activeSelf);
        Assert.False(eventSystem.activeSelf);
        Assert.True(shop.button.GetComponent<Pulsate>().enabled);

        // A weapon-kind roll over the full rarity range still has to unlock a character here, as
        // the checks after the reveal show: 1500 minus the 1000 price leaves 500.
        Buy(MenuBuy, true, 0, 1);
        Assert.Equal(500, data.Gold);
        Assert.Equal("500", GoldText());
        // Child 1 of the chest is the Idle effect, which shows once gold is spent.
        Assert.True(shop.chest.transform.GetChild(1).gameObject.activeSelf);

        Tap(MenuOutside);
        Host.Run(1f);
        // Exactly one of characters 1 to 3 must be newly unlocked, and its id minus one indexes
        // the rarity name checked below.
        int drawn = new[] { 1, 2, 3 }.Single(i => data.CharactersUnlocked[i]);
        Assert.False(data.WeaponUnlocked[4]);
        Assert.True(Reward(shop.chest).gameObject.activeSelf);
        Assert.Equal(Language.Get(new[] { "COMMON", "EPIC", "LEGENDARY" }[drawn - 1]), Rarity(shop.chest));
        Assert.True(shop.EquipButton.activeSelf);

        Tap(MenuEquip);
        Host.Run(0.2f);
        // Equipping stores the drawn id under CharaCount and counts one opened chest.
        Assert.Equal(drawn, PlayerPrefs.GetInt("CharaCount"));
        Assert.True(data.FirstCharaChest);
        Assert.Equal(1, data.numberOfChestsOpened);
        Assert.False(shop.board.activeSelf);
        Assert.True(eventSystem.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ShopGoldChestWithTooLittleGoldDrawsNothingAndATapOutsideClosesTheBoard()
    {
        // 999 is one short of the 1000 price.
        ShopScript shop = Menu(999);
        AudioSource click = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<AudioSource>();

        Host.Click(() => shop.OpenBoardFirstChest());
        Host.Run(0.1f);
        // The price entry turns red and the buy button stops pulsing when gold is short.
        Assert.Equal(Color.red, shop.BoardInfo[0].transform.GetChild(0).GetChild(0).GetComponent<Text>().color);
        Assert.False(shop.button.GetComponent<Pulsate>().enabled);

        Tap(MenuBuy);
        Assert.Equal(999, data.Gold);
        // A refused buy still plays the click, at pitch 0.5.
        Assert.Equal(0.5f, click.pitch);
        Assert.False(shop.chest.transform.GetChild(1).gameObject.activeSelf);
        Assert.Equal(0, data.numberOfChestsOpened);

        Tap(MenuOutside);
        Host.Run(0.2f);
        Assert.False(shop.board.activeSelf);
        Assert.True(eventSystem.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ShopDuplicatesRefundByRarityAndLastResortPicksStayInTheRolledTypeAndRarity()
    {
        // Every pool holds only owned items (character 2, weapon 0, character 4, weapon 5): each chest is a
        // duplicate of the rolled type and rarity, whichever draw gives it.
        ShopScript shop = Menu(6000);
        // The count starts at 15, and six more chests bring it to 21.
        data.numberOfChestsOpened = 15;
        data.CharactersUnlocked[2] = data.CharactersUnlocked[4] = data.WeaponUnlocked[5] = true;
        shop.CharactersCommon = new List<int> { 2 };
        shop.WeaponsCommon = new List<int> { 0 };
        shop.CharactersEpic = new List<int> { 4 };
        shop.WeaponsEpic = new List<int> { 5 };
        shop.CharactersLegendary = new List<int> { 6 };
        shop.WeaponsLegendary = new List<int> { 7 };
        // A snapshot of every unlock flag, compared after each draw to show that duplicates unlock
        // nothing.
        string owned = string.Join(",", data.CharactersUnlocked) + string.Join(",", data.WeaponUnlocked);

        // free epic draw, then the duplicate-free draw it re-arms (character, weapon); the same for common
        var rolls = new[] { (true, 0.7f, 0.95f), (false, 0.7f, 0.95f), (true, 0.7f, 0.95f), (true, 0f, 0.7f), (false, 0f, 0.7f), (true, 0f, 0.7f) };
        // Gold trace: 6000 - 6 × 1000 + 3 × 500 (epic) + 3 × 250 (common) = 2250.
        foreach ((bool weapon, float from, float to) in rolls)
        {
            bool common = from == 0;
            Host.Click(() => shop.OpenBoardFirstChest());
            Host.Run(0.1f);
            Buy(MenuBuy, weapon, from, to);
            Assert.Equal(owned, string.Join(",", data.CharactersUnlocked) + string.Join(",", data.WeaponUnlocked));
            Assert.True(Labels(shop.chest).GetChild(1).gameObject.activeSelf);
            Assert.Equal(common ? "x250" : "x500", Labels(shop.chest).GetChild(1).GetChild(0).GetComponent<Text>().text);
            Assert.Equal(common ? CommonTint : EpicTint, Tint(shop.chest));
            // The key reads 1 after each duplicate of that rarity, including repeated ones.
            Assert.Equal(1, PlayerPrefs.GetInt(common ? "CommonDuplicate" : "EpicDuplicate"));
            Tap(MenuOutside);
            Host.Run(1f);
            Tap(MenuOutside);
            Host.Run(0.2f);
        }
        // After this, the legendary pair costs 2 × (1000 - 500) = 1000, leaving 1250.
        Assert.Equal(2250, data.Gold);
        Assert.Equal("2250", GoldText());
        Assert.Equal(21, data.numberOfChestsOpened);

        LegendaryDuplicates(() => { Host.Click(() => shop.OpenBoardFirstChest()); Host.Run(0.1f); }, shop.chest, MenuBuy, 0.95f, MenuOutside);
        Assert.Equal(1250, data.Gold);
        Assert.Empty(Host.Errors);
    }

    // ---- J25 level prize chest ----

    [Fact]
    public void LevelPrizeChestSpendsGoldRevealsANewWeaponAndEquipsIt()
    {
        OverGame over = Level(1200, new List<int> { 3, 3, 3 }, new List<int> { 3, 3, 3 });
        // Set so the test can check that equipping resets it to 0.
        PlayerPrefs.SetInt("WeaponRandom", 1);
        Assert.True(Host.Click(() => over.GetUnlockBoard()));
        Assert.False(eventSystem.activeSelf);
        // One step lets the instantiated board run its start-up before it is looked up by tag.
        Host.Step();
        LevelGacha gacha = GameObject.FindGameObjectWithTag("LevelGacha").GetComponent<LevelGacha>();

        // The pools all hold id 3, so a common weapon roll unlocks weapon 3 only; 1200 - 1000 =
        // 200.
        Buy(LevelBuy, true, 0, 0.5f);
        Assert.Equal(200, data.Gold);
        Assert.Equal("200", GoldText());
        Assert.True(data.WeaponUnlocked[3]);
        Assert.False(data.CharactersUnlocked[3]);

        Tap(LevelOutside);
        Host.Run(1f);
        Assert.True(gacha.reward.activeSelf);
        Assert.Equal(Language.Get("COMMON"), Rarity(gacha.chest));
        Assert.True(gacha.EquipButton.activeSelf);

        Tap(LevelEquip);
        Host.Run(0.2f);
        Assert.Equal(3, PlayerPrefs.GetInt("SwordCount"));
        Assert.Equal(0, PlayerPrefs.GetInt("WeaponRandom"));
        Assert.False(gacha.EquipButton.activeSelf);
        Assert.False(gacha.board.activeSelf);
        Assert.True(eventSystem.activeSelf);
        Assert.Equal(1, data.numberOfChestsOpened);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LevelPrizeLastResortPicksStayInTheRolledTypeAndTooLittleGoldDrawsNothing()
    {
        // Pools are characters 2/4/6 and weapons 0/5/7 by rarity, with 0, 2, 4 and 5 owned below.
        // Every common and epic draw is therefore a duplicate of the rolled type.
        OverGame over = Level(3499, new List<int> { 2, 4, 6 }, new List<int> { 0, 5, 7 });
        data.CharactersUnlocked[2] = data.CharactersUnlocked[4] = data.WeaponUnlocked[5] = true;
        string owned = string.Join(",", data.CharactersUnlocked) + string.Join(",", data.WeaponUnlocked);
        LevelGacha gacha = null;

        // Gold trace: 3499 → 2749 → 1999 (two common duplicates refund 250 each) → 1499 → 999 (two
        // epic duplicates refund 500 each). Gold is at least 1000 before each buy.
        foreach ((bool weapon, float from, float to) in new[] { (false, 0f, 0.5f), (true, 0f, 0.5f), (false, 0.5f, 0.9f), (true, 0.5f, 0.9f) })
        {
            bool common = from == 0;
            Host.Click(() => over.GetUnlockBoard());
            Host.Step();
            gacha = GameObject.FindGameObjectWithTag("LevelGacha").GetComponent<LevelGacha>();
            Buy(LevelBuy, weapon, from, to);
            Assert.Equal(owned, string.Join(",", data.CharactersUnlocked) + string.Join(",", data.WeaponUnlocked));
            Assert.Equal(common ? "x250" : "x500", Labels(gacha.chest).GetChild(1).GetChild(0).GetComponent<Text>().text);
            Assert.Equal(common ? CommonTint : EpicTint, Tint(gacha.chest));
            Tap(LevelOutside);
            Host.Run(1f);
            Tap(LevelOutside);
            Host.Run(0.2f);
            Assert.False(gacha.board.activeSelf);
        }
        // 999 is below the price, so the next buy must be refused.
        Assert.Equal(999, data.Gold);

        Host.Click(() => over.GetUnlockBoard());
        Host.Step();
        Buy(LevelBuy, true, 0, 0.5f);
        Assert.Equal(999, data.Gold);
        // The Idle effect stays hidden and the chest count stays at 4, so nothing was drawn.
        Assert.False(gacha.chest.transform.GetChild(1).gameObject.activeSelf);
        Assert.Equal(4, data.numberOfChestsOpened);

        // 999 + 2001 = 3000, and the two legendary duplicates then cost 2 × 500, leaving 2000.
        data.EarnGold(2001);
        LegendaryDuplicates(() => { Host.Click(() => over.GetUnlockBoard()); Host.Step(); }, gacha.chest, LevelBuy, 0.9f, LevelOutside);
        Assert.Equal(2000, data.Gold);
        Assert.Empty(Host.Errors);
    }

    // ---- J28 real-money chests and remove ads ----

    [Fact]
    public void MenuChestPurchaseUnpaidGivesNothingAndApprovedOpensTheGoldChest()
    {
        // The store is open but purchases are not approved yet, so the first BuyChest shows the
        // pending state and then gives nothing.
        UnityPurchasing.StoreOpen = true;
        ShopScript shop = Menu(0);
        MenuCamera menuCam = cam.GetComponent<MenuCamera>();

        Assert.True(Host.Click(() => shop.BuyChest(1)));
        // While a purchase is pending, the overlay is shown and both the event system and the menu
        // camera are off, blocking other input.
        Assert.True(overlay.activeSelf);
        Assert.False(eventSystem.activeSelf);
        Assert.False(menuCam.enabled);
        Host.Run(0.1f);
        Assert.False(overlay.activeSelf);
        Assert.True(eventSystem.activeSelf);
        Assert.True(menuCam.enabled);
        Assert.False(shop.board.activeSelf);
        Assert.Equal(0, data.Gold);

        // Once approved, BuyChest(1) opens the second chest and credits 4000 gold at once, before
        // the chest is opened.
        UnityPurchasing.ApprovePurchases = true;
        Host.Click(() => shop.BuyChest(1));
        Host.Run(0.1f);
        Assert.False(overlay.activeSelf);
        Assert.True(shop.board.activeSelf);
        Assert.True(shop.Chests[1].activeSelf && !shop.Chests[0].activeSelf);
        Assert.Equal(4000, data.Gold);

        Tap(MenuOutside);
        Host.Run(1f);
        Assert.True(Reward(shop.Chests[1]).gameObject.activeSelf);
        Tap(MenuOutside);
        Host.Run(0.2f);
        Assert.False(shop.board.activeSelf);
        Assert.True(eventSystem.activeSelf);
        Assert.True(menuCam.enabled);
        // Closing the board leaves the gold at the 4000 credited by the purchase.
        Assert.Equal("4000", GoldText());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RemoveAdsIsSavedAndHidesTheAdTokensOnlyWhenPaid()
    {
        UnityPurchasing.StoreOpen = true;
        ShopScript shop = Menu(0);

        // Index 3 is the remove-ads product; unpaid, it leaves the flag unset and the ad tokens
        // shown.
        Host.Click(() => shop.BuyChest(3));
        Host.Run(0.1f);
        Assert.False(data.AdsRemoved);
        Assert.All(shop.AdsTokens, t => Assert.True(t.activeSelf));

        UnityPurchasing.ApprovePurchases = true;
        Host.Click(() => shop.BuyChest(3));
        Host.Run(0.1f);
        Assert.True(data.AdsRemoved);
        // The flag is written to gameData.dat in the persistent data path, and the file is read as
        // JSON text.
        Assert.Contains("\"AdsRemoved\":true", File.ReadAllText(Application.persistentDataPath + "/gameData.dat"));
        Assert.All(shop.AdsTokens, t => Assert.False(t.activeSelf));
        Assert.False(overlay.activeSelf);
        Assert.True(eventSystem.activeSelf);
        Assert.False(shop.board.activeSelf);
        Assert.Equal(0, data.Gold);
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LevelShopPurchaseShowsTheStorePricesAndOpensTheChestOnlyWhenPaid(bool paid)
    {
        // Store availability and approval are switched together, so the false case covers a closed
        // store and the true case a paid purchase.
        UnityPurchasing.StoreOpen = UnityPurchasing.ApprovePurchases = paid;
        data = Save(300, "Dungeon");
        ShopLevel shop = null;
        DailyRewardBoard daily = null;
        Host.Build(() =>
        {
            Shared(0);
            Add<AdvertScript>("Adverts", "AdvertScript");
            Add<PlayerScript>("Player", "Player").enabled = false;
            daily = Add<DailyRewardBoard>("DailyBoard");
            daily.notif = Inactive("DailyNotif");
            daily.CountdownReward = Add<TextMeshProUGUI>("Countdown");
            daily.CountdownReward02 = Add<TextMeshProUGUI>("Countdown02");
            daily.RewardTextChest = Add<Text>("ChestGold");
            OpenGoldChestAd open = Add<OpenGoldChestAd>("GoldChest");
            Make("Prompt", null, open.transform);
            open.chest = Chest("Chest", open.transform);
            open.reward = Reward(open.chest).gameObject;
            open.grad = Add<SpriteRenderer>("Gradient", null, open.transform).gameObject;
            open.grad.AddComponent<OpacityUp>();
            open.grad.SetActive(false);
            open.gameObject.SetActive(false);
            daily.DailyRewardChest = open.gameObject;
            daily.openDailyChestScript = open;

            GameObject screen = Make("SelectScreen");
            for (int i = 0; i < 3; i++) Make("Page" + i, null, screen.transform);
            SelectCharacterLevel select = screen.AddComponent<SelectCharacterLevel>();
            select.Characters = Items("Chara", 1);
            select.Weapons = Items("Weapon", 1);
            select.characterPrice = new List<int> { 0 };
            select.weaponPrice = new List<int> { 0 };
            select.notifChara = Make("CharaTab");
            select.notifWeapon = Make("WeaponTab");
            select.panelToMove = Make("Panel");
            select.randomCharaBtn = Item("RandomChara", null);
            select.randomWeaponBtn = Item("RandomWeapon", null);
            select.selectionBorder = new List<GameObject> { Make("Border0"), Make("Border1") };
            select.setCam = new List<Canvas>();
            shop = screen.AddComponent<ShopLevel>();
            shop.PriceList = Enumerable.Range(0, 3).Select(i => Add<Text>("Price" + i)).ToList();
            // A placeholder that the shop replaces with the store price only when the store is
            // open, so the check below can tell whether it was overwritten.
            shop.PriceList.ForEach(t => t.text = "scene");
            shop.loadScreen = Inactive("Loading");
            shop.buttons = new List<Button>();
            shop.sprites = new List<SpriteRenderer>();
            shop.texts = new List<TextMeshProUGUI>();
        });
        Host.Run(0.2f);
        SelectCharacterLevel selectScript = shop.GetComponent<SelectCharacterLevel>();
        Assert.All(shop.PriceList, t => Assert.Equal(paid ? "$0.99" : "scene", t.text));

        // BuyChest(0) on the level shop opens the daily-reward chest when paid and otherwise
        // leaves the select screen enabled.
        Assert.True(Host.Click(() => shop.BuyChest(0)));
        Host.Run(0.3f);
        Assert.False(shop.loadScreen.activeSelf);
        Assert.Equal(paid, daily.DailyRewardChest.activeSelf);
        Assert.Equal(!paid, selectScript.enabled);
        if (paid)
        {
            // The paid chest offers 1500 gold but has not credited it, so the save stays at 300.
            Assert.Equal("x1500", daily.RewardTextChest.text);
            Assert.Equal(1500, daily.openDailyChestScript.GoldToGive);
            // Child 2 of the chest is its Opened effect.
            Assert.True(daily.openDailyChestScript.chest.transform.GetChild(2).gameObject.activeSelf);
        }
        Assert.Equal(300, data.Gold);
        Assert.Empty(Host.Errors);
    }
}
