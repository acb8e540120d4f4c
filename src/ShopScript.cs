/*
 * Runs the menu shop's chest board. It shows one chest with its price, charges gold or grants a
 * reward, rolls a character or weapon by rarity, plays the opening over several taps and keeps the
 * daily reward countdown. Buttons fill Price, PriceType and the reward fields through the setters,
 * then ActivateBoard, GetChestNow or OpenSpecificChest select a chest and OpenChest starts it.
 * Update then reads taps in phases guarded by chestReady, rewardGot and pressed, calling Rumble,
 * further rolls or equipping, until CloseBoard resets every flag and the chest layout. Progress
 * lives in the shared DataScript, which is saved after each purchase, roll and daily claim.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Facebook.Unity;
using UnityEngine.Purchasing;
using TMPro;

public class ShopScript : MonoBehaviour
{
    /// <summary>
    /// The three rarity colours also carry the rolled rarity: UnlockCharaWeapon paints the chest
    /// sprite with one and later reads it back to pick the rarity label. The three must differ, or
    /// the first matching label wins.
    /// </summary>
    public Color CommonColor;
    public Color EpicColor;
    public Color LegendaryColor;

    /// <summary>
    /// Scratch pool rebuilt by every NoDuplicateFCT call; UnlockCharaWeapon draws its result from
    /// whatever the last call left here.
    /// </summary>
    public List<int> Noduplicate = new List<int>();

    /// <summary>
    /// Pools of character indices per rarity; an index may repeat, and each index also addresses
    /// data.CharactersUnlocked.
    /// </summary>
    public List<int> CharactersCommon = new List<int>();
    public List<int> CharactersEpic = new List<int>();
    public List<int> CharactersLegendary = new List<int>();

    /// <summary>
    /// Pools of weapon indices per rarity, addressing data.WeaponUnlocked in the same way.
    /// </summary>
    public List<int> WeaponsCommon = new List<int>();
    public List<int> WeaponsEpic = new List<int>();
    public List<int> WeaponsLegendary = new List<int>();

    /// <summary>
    /// Cumulative thresholds for one Random.value draw: below chanceCommon is common, below
    /// chanceEpic is epic, anything else is legendary. With 0.7 and 0.95 the odds are 70%, 25% and
    /// 5%.
    /// </summary>
    public float chanceCommon;
    public float chanceEpic;

    /// <summary>
    /// rdm is the last random pool position and allNum the rolled character or weapon index, kept
    /// after the roll for equipping and analytics.
    /// </summary>
    int rdm;
    int allNum;

    public AdvertScript advertScript;

    public Purchaser purchaseScript;
    public SelectCharacter unlockCharaScript;

    /// <summary>
    /// Chests and BoardInfo are parallel: a reward number selects the same index in both, so
    /// BoardInfo needs at least as many entries as Chests.
    /// </summary>
    public List<GameObject> Chests;
    public List<GameObject> BoardInfo;

    /// <summary>
    /// Entries 0 to 2 are dimmed or whitened to show whether the daily claim can be taken, and
    /// entry 3 is hidden or shown with them, so at least four entries are required.
    /// </summary>
    public List<GameObject> GemChestButton;

    /// <summary>
    /// PriceType 0 means the chest costs Price gold and rolls a character or weapon, and 2 means a
    /// reward chest that grants RewardQuantity. Rumble also treats 1 like 2 when picking the reveal
    /// sound.
    /// </summary>
    public int Price;
    public int PriceType;
    /// <summary>
    /// Number of rolls a gold chest gives. OpenChest makes the first roll, and each later tap in
    /// the reward phase makes another while the count is above 1, so 3 gives three rolls while 0 or
    /// 1 give one.
    /// </summary>
    public int MultiplierReward;
    /// <summary>
    /// RewardType 0 pays RewardQuantity gold in GetMoney; 1 pays nothing there.
    /// </summary>
    public int RewardType;
    public int RewardQuantity;

    public GameObject board;
    public GameObject dailyBoard;
    public GameObject GradientChestOpening;
    /// <summary>
    /// button is the buy button on the board and dailyButton the daily claim button; Update
    /// compares tapped objects against both.
    /// </summary>
    public GameObject button;
    public GameObject dailyButton;
    /// <summary>
    /// Normal and pressed looks, swapped on press and restored on every release.
    /// </summary>
    public Sprite sprtbutton;
    public Sprite sprtbutton_pressed;
    public GameObject chest;
    /// <summary>
    /// Set when a press starts on the buy or daily button, so a release only triggers an action if
    /// the press also began on a button.
    /// </summary>
    bool pressed;

    /// <summary>
    /// Disabled while a board is open so ordinary UI input stops and Update's raycasts handle taps;
    /// CloseBoard turns it back on.
    /// </summary>
    GameObject EventSyst;
    GameObject LoadingPurchase;

    Camera cam;
    MenuCamera menucam;

    /// <summary>
    /// Layers hit by the tap raycasts; a tap on anything outside it counts as empty space and
    /// closes the board.
    /// </summary>
    public LayerMask uiMask;

    /// <summary>
    /// gothere lets Update move the chest toward chestTarget. chestReady means the chest is shown
    /// and waiting for opening taps. rewardGot means the reward is visible and the next taps roll
    /// again, equip or close.
    /// </summary>
    bool gothere;
    bool rewardGot;
    bool chestReady;
    /// <summary>
    /// Opening taps counted while chestReady; Rumble plays the opening on the first, and Update
    /// stops counting after 7.
    /// </summary>
    int numberRumble;
    /// <summary>
    /// Holds Random.value during a roll, then is forced to exactly 1 for a character or 0 for a
    /// weapon; later code tests it against 0.5 or 1.
    /// </summary>
    float CharaOrWeapon;

    /// <summary>
    /// chestTarget is the chest's end position, 50 units in front of the camera, and Chestscale the
    /// scale it eases toward during an opening.
    /// </summary>
    Vector3 chestTarget;
    public GameObject reward;
    public Vector3 Chestscale;
    Animator animChest;

    DataScript data;
    MenuSounds menuSounds;
    /// <summary>
    /// getchest and buyingChest stop a second tap from starting the same coroutine while one is
    /// pending.
    /// </summary>
    bool getchest;
    bool buyingChest;

    public List<Text> DiamondText;

    public GameObject gradientTuto;
    public GameObject TriangleTuto;
    public List<Button> buttonTuto;

    public GameObject CharaNotif;

    public GameObject MainChestHalo;

    public List<GameObject> AdsTokens;

    public List<GameObject> RewardGot;
    public List<TextMeshProUGUI> RewardDay;

    public TextMeshProUGUI CountdownReward;
    public TextMeshProUGUI CountdownReward02;

    public GameObject RewardSelected;

    public Text RewardTextButton;
    public Text RewardTextChest;

    public GameObject gradientAchievement;

    public GameObject EquipButton;

    float magnitude = 0.15f; // This will affect how force the effect is.
    float duration = 0.15f;  // This will affect how long the effect lasts.

    /// <summary>
    /// Set by OpenSpecificChest so CloseBoard returns that chest to its small in-place layout
    /// instead of the board layout.
    /// </summary>
    bool achievement;

    /// <summary>
    /// Set by CheckAvailability once every checked character and weapon is unlocked; while true,
    /// OpenChest refuses gold chests.
    /// </summary>
    bool AllCharaWeaponAreBought;

    int gotChara;

    /// <summary>
    /// Finds the shared objects by tag, so each tag must be present in the scene or the lookups
    /// throw. Then starts the delayed setup, the unlock check and the daily reward display.
    /// </summary>
    void Start()
    {
        purchaseScript = GameObject.FindGameObjectWithTag("Purchaser").GetComponent<Purchaser>();

        menuSounds = GameObject.FindGameObjectWithTag("MenuSounds").GetComponent<MenuSounds>();
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        EventSyst = GameObject.FindGameObjectWithTag("EventSystem");

        // The loading overlay is the first child of the tagged object and is shown while a
        // purchase is pending.
        LoadingPurchase = GameObject.FindGameObjectWithTag("LoadingPurchase").transform.GetChild(0).gameObject;

        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        menucam = cam.GetComponent<MenuCamera>();

        // Default chest animator; ActivateBoard, CoGetChest and OpenSpecificChest replace it
        // whenever chest changes.
        animChest = chest.transform.GetChild(0).GetComponent<Animator>();

        StartCoroutine(CoStart());

        StartCoroutine(CheckAvailability());

        CheckDailyReward();
    }

    /// <summary>
    /// Stamps the current time into data.LastLogin, saves it and redraws the daily board: ticks for
    /// claimed days, day labels, the highlighted reward and amount, and whether the claim button is
    /// usable. It is also reached from CloseBoard, and from TimerDailyReward once the countdown
    /// passes data.nextDailyReward.
    /// </summary>
    void CheckDailyReward()
    {
        // Times are compared as GetDateAsInt numbers, which order the same way as the times
        // because each field has its own fixed block of digits.
        data.LastLogin = GetDateAsInt(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

        data.Save();

        // rewardIndex indexes RewardGot and ListOfDailyRewards and is capped at 5, so from the
        // sixth claim onward the last reward slot repeats.
        int rewardIndex = data.numberOfDailyRewardGot;

        if (rewardIndex > 5)
        {
            rewardIndex = 5;
        }

        // All ticks are cleared first so that a lower claim count leaves no stale ticks on.
        for (int i = 0; i < RewardGot.Count; i++)
        {
            RewardGot[i].SetActive(false);
        }

        // dayIndex is capped at 6, one higher than rewardIndex, so the TODAY and TOMORROW labels
        // can reach past the last fixed day.
        int dayIndex = data.numberOfDailyRewardGot;

        if (dayIndex > 6)
        {
            dayIndex = 6;
        }

        // Example with numberOfDailyRewardGot 2 and today's claim already taken: slot 1 reads
        // TODAY and slot 2 TOMORROW. If the claim is still open, slot 2 reads TODAY and slot 3
        // TOMORROW. Other slots read their day number, and the last slot reads DAY_6_ABOVE. When
        // LastLogin equals nextDailyReward exactly, no TODAY or TOMORROW branch matches, yet the
        // button logic below treats the claim as open.
        for (int i = 0; i < RewardDay.Count; i++)
        {
            // Once every day has been claimed and the next claim is still waiting, the last slot
            // reads TOMORROW, because the capped dayIndex no longer moves.
            if (i == dayIndex - 1 && i == RewardDay.Count - 1 && data.LastLogin < data.nextDailyReward)
            {
                RewardDay[i].text = Language.Get("TOMORROW");
                RewardDay[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("TOMORROW");
            }
            else if (i == dayIndex && data.LastLogin > data.nextDailyReward)
            {
                RewardDay[i].text = Language.Get("TODAY");
                RewardDay[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("TODAY");
            }
            else if (i == dayIndex + 1 && data.LastLogin > data.nextDailyReward)
            {
                RewardDay[i].text = Language.Get("TOMORROW");
                RewardDay[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("TOMORROW");
            }
            else if (i == dayIndex - 1 && data.LastLogin < data.nextDailyReward)
            {
                RewardDay[i].text = Language.Get("TODAY");
                RewardDay[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("TODAY");
            }
            else if (i == dayIndex && data.LastLogin < data.nextDailyReward)
            {
                RewardDay[i].text = Language.Get("TOMORROW");
                RewardDay[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("TOMORROW");
            }
            else if (i == RewardDay.Count - 1)
            {
                RewardDay[i].text = Language.Get("DAY_6_ABOVE");
                RewardDay[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("DAY_6_ABOVE");
            }
            else
            {
                // The DAY text holds a {0} placeholder replaced by the one-based slot number, so
                // slot 0 reads as day 1.
                RewardDay[i].text = Language.Get("DAY").Replace("{0}", (i + 1).ToString());
                RewardDay[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Language.Get("DAY").Replace("{0}", (i + 1).ToString());
            }
        }

        // Ticks one slot per claimed day up to rewardIndex, so RewardGot needs at least six
        // entries for the cap of 5.
        if (rewardIndex > 0)
        {
            for (int i = 0; i < rewardIndex; i++)
            {
                RewardGot[i].SetActive(true);
            }
        }

        // The amount shown on the button and the chest is the one GetChestNow pays for chest 12,
        // using the same cap of 5, so ListOfDailyRewards needs at least six entries.
        RewardTextButton.text = data.ListOfDailyRewards[rewardIndex].ToString();
        RewardTextButton.transform.GetChild(0).GetComponent<Text>().text = data.ListOfDailyRewards[rewardIndex].ToString();
        RewardTextChest.text = "x" + data.ListOfDailyRewards[rewardIndex].ToString();
        // The highlight sits one unit toward the camera in z over the current slot so it draws in
        // front.
        RewardSelected.transform.position = RewardGot[rewardIndex].transform.position + new Vector3(0, 0, -1);

        // When the claim is not yet due, the buttons are dimmed to half alpha, entry 3 is hidden
        // and the per-second countdown starts.
        if (data.LastLogin < data.nextDailyReward)
        {
            StartCoroutine(TimerDailyReward());
            GemChestButton[0].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
            GemChestButton[1].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
            GemChestButton[2].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
            GemChestButton[3].transform.gameObject.SetActive(false);
        }
        else
        {
            // Even when the claim is due, the buttons stay dimmed if no rewarded video is loaded
            // or the DailyReward placement is capped, since the daily button in Update starts a
            // rewarded video.
            if (IronSource.Agent.isRewardedVideoAvailable() == false || IronSource.Agent.isRewardedVideoPlacementCapped("DailyReward") == true)
            {
                GemChestButton[0].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
                GemChestButton[1].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
                GemChestButton[2].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
                GemChestButton[3].transform.gameObject.SetActive(false);
            }
            else
            {
                // Exactly Color.white matters: Update only accepts a press on dailyButton when its
                // colour equals Color.white.
                GemChestButton[0].GetComponent<SpriteRenderer>().color = Color.white;
                GemChestButton[1].GetComponent<SpriteRenderer>().color = Color.white;
                GemChestButton[2].GetComponent<SpriteRenderer>().color = Color.white;
                GemChestButton[3].transform.gameObject.SetActive(true);
                CountdownReward.text = Language.Get("READY");
                CountdownReward02.text = Language.Get("READY");
            }
        }
    }

    /// <summary>
    /// Shows the time left until local midnight, waits a second and refreshes LastLogin without
    /// saving. It then either starts itself again or, once the claim is due, hands back to
    /// CheckDailyReward. It counts to midnight, which matches nextDailyReward because GetChestNow
    /// sets that to the next midnight.
    /// </summary>
    IEnumerator TimerDailyReward()
    {
        int secondsNow = System.DateTime.Now.Hour * 3600 + System.DateTime.Now.Minute * 60 + System.DateTime.Now.Second;
        // Example: at 18:30:15 secondsNow is 66615 and diff is 19785, giving 5 hours, 19785 / 60 -
        // 300 = 29 minutes and 19785 - 18000 - 1740 = 45 seconds, shown as 05:29:45.
        int diff = 86400 - secondsNow;

        int HoursLeft = diff / 3600;
        int MinutesLeft = (diff / 60) - (HoursLeft * 60);
        int SecondsLeft = diff - (HoursLeft * 3600) - (MinutesLeft * 60);

        CountdownReward.text = HoursLeft.ToString("00") + ":" + MinutesLeft.ToString("00") + ":" + SecondsLeft.ToString("00");
        CountdownReward02.text = HoursLeft.ToString("00") + ":" + MinutesLeft.ToString("00") + ":" + SecondsLeft.ToString("00");

        yield return new WaitForSeconds(1);

        data.LastLogin = GetDateAsInt(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

        if (data.LastLogin < data.nextDailyReward)
        {
            // Each tick starts a fresh coroutine and this one then finishes, so the chain does not
            // nest.
            StartCoroutine(TimerDailyReward());
        }
        else
        {
            CheckDailyReward();            
        }
    } 

    /// <summary>
    /// Checks the first 36 entries of both unlock arrays and stops at the first locked one; only
    /// when all 72 are true does it set AllCharaWeaponAreBought. It yields only to stop, so it
    /// finishes inside the StartCoroutine call. Both arrays need at least 36 entries, and the flag
    /// is never set back to false here.
    /// </summary>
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

    /// <summary>
    /// Waits 0.1 s before reading the tutorial and ads state. While the tutorial triangle is up,
    /// the tutorial buttons are made non-interactive; Update turns them back on when the tutorial
    /// chest is opened.
    /// </summary>
    IEnumerator CoStart()
    {
        yield return new WaitForSeconds(0.1f);

        if (TriangleTuto.activeSelf == true)
        {
            for (int i = 0; i < buttonTuto.Count; i++)
            {
                buttonTuto[i].interactable = false;
            }
        }

        if (data.AdsRemoved == true)
        {
            RemoveAdsToken();
        }
    }

    public void RemoveAdsToken()
    {
        for (int i = 0; i < AdsTokens.Count; i++)
        {
            AdsTokens[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The setters only store values. ActivateBoard and OpenChest read the fields later, so callers
    /// set them before SetRewardActivate or in the same frame.
    /// </summary>
    public void SetPrice(int price)
    {
        Price = price;
    }

    public void SetPriceType(int priceType)
    {
        PriceType = priceType;
    }

    public void SetNumberReward(int numberReward)
    {
        MultiplierReward = numberReward;
    }

    public void SetCommonChance(float common)
    {
        chanceCommon = common;
    }

    public void SetEpicChance(float epic)
    {
        chanceEpic = epic;
    }

    /// <summary>
    /// ActivateBoard runs one fixed update later and reads Price and PriceType as they stand then,
    /// so setters called after this in the same frame still take effect.
    /// </summary>
    public void SetRewardActivate(int RewardNumber)
    {
        StartCoroutine(StartActivate(RewardNumber));
    }

    public void SetRewardType(int rewardType)
    {
        RewardType = rewardType;
    }

    public void SetRewardQuantity(int rewardQuant)
    {
        RewardQuantity = rewardQuant;
    }

    IEnumerator StartActivate(int rewardNumber)
    {
        yield return new WaitForFixedUpdate();

        ActivateBoard(Price, PriceType, rewardNumber);
    }

    /// <summary>
    /// Opens the daily board and hands input to Update's raycasts by disabling the event system and
    /// the menu camera script; CloseBoard undoes both.
    /// </summary>
    public void ActivateDaily()
    {
        dailyBoard.SetActive(true);

        EventSyst.SetActive(false);
        menucam.enabled = false;
    }

    /// <summary>
    /// Preset for the first chest: 1000 gold, gold payment, board chest 0, one roll, and cumulative
    /// chances 0.7 and 0.95, giving 70% common, 25% epic and 5% legendary.
    /// </summary>
    public void OpenBoardFirstChest()
    {
        SetPrice(1000);
        SetPriceType(0);
        SetRewardActivate(0);
        SetNumberReward(0);
        SetCommonChance(0.7f);
        SetEpicChance(0.95f);
    }

    /// <summary>
    /// Shows the board for chest rewardNumber. It hides every chest and info panel, shows the
    /// chosen pair and points chest, animChest and reward at it. When a gold chest costs more than
    /// data.Gold, the price turns red and the buy button stops pulsing. The chest is not opened
    /// here; a release on the buy button in Update calls OpenChest.
    /// </summary>
    public void ActivateBoard(int price, int pricetype, int rewardNumber)
    {
        if (EquipButton.activeSelf == true)
        {
            EquipButton.SetActive(false);
        }

        // During the tutorial the marker is moved onto the board at a fixed position.
        if (TriangleTuto.activeSelf == true)
        {
            gradientTuto.GetComponent<OpacityUp>().Opa();
            TriangleTuto.transform.position = new Vector3(9.1f, -0.9f, 0);
        }

        menuSounds.PlayBoardSound();

        // The camera jumps to a fixed board position; OpenChest later derives chestTarget from
        // this camera position.
        cam.transform.position = new Vector3(8, 0, -100);

        for (int i = 0; i < Chests.Count; i++)
        {
            Chests[i].SetActive(false);
            BoardInfo[i].SetActive(false);
        }

        Price = price;
        PriceType = pricetype;

        chest = Chests[rewardNumber];

        if (PriceType == 0 && data.Gold < Price)
        {
            BoardInfo[rewardNumber].transform.GetChild(0).GetChild(0).GetComponent<Text>().color = Color.red;
            button.GetComponent<Pulsate>().enabled = false;
        }
        else
        {
            BoardInfo[rewardNumber].transform.GetChild(0).GetChild(0).GetComponent<Text>().color = Color.white;
            button.GetComponent<Pulsate>().enabled = true;
        }


        animChest = chest.transform.GetChild(0).GetComponent<Animator>();

        Chests[rewardNumber].SetActive(true);
        BoardInfo[rewardNumber].SetActive(true);

        // reward is the second child of the chest's first child: Rumble shows it, Update
        // re-toggles it and CloseBoard hides it.
        reward = Chests[rewardNumber].transform.GetChild(0).GetChild(1).gameObject;

        board.SetActive(true);

        // Input moves to Update's raycasts until CloseBoard re-enables both.
        EventSyst.SetActive(false);
        menucam.enabled = false;
    }

    /// <summary>
    /// Starts a store purchase for the product ID that Purchaser.GetChestID gives for this chest.
    /// Input is disabled and the loading overlay shown, and a pending purchase blocks another.
    /// </summary>
    public void BuyChest(int chest)
    {
        if (EquipButton.activeSelf == true)
        {
            EquipButton.SetActive(false);
        }

        string ChestID = Purchaser.GetChestID(chest);

        if (buyingChest == false)
        {
            EventSyst.SetActive(false);
            menucam.enabled = false;

            LoadingPurchase.SetActive(true);
            StartCoroutine(BuyingChest(ChestID));
        }
    }

    /// <summary>
    /// buyingChest is raised before the one fixed-update wait and lowered after BuyConsumable
    /// returns, so taps in between are ignored.
    /// </summary>
    IEnumerator BuyingChest(string ChestID)
    {
        buyingChest = true;
        yield return new WaitForFixedUpdate();
        purchaseScript.BuyConsumable(ChestID);
        buyingChest = false;
    }

    /// <summary>
    /// Opens chest rewardNumber at once without the buy step; getchest blocks a second call until
    /// the coroutine has opened the chest.
    /// </summary>
    public void GetChestNow(int rewardNumber)
    {
        if (getchest == false)
            StartCoroutine(CoGetChest(rewardNumber));
    }

    /// <summary>
    /// Selects and shows the chest like ActivateBoard, but without price checks, and opens it
    /// immediately. Reward number 12 is the daily chest: it pays the capped daily amount as gold.
    /// After opening, it advances the claim count and sets the next claim to midnight of the next
    /// day.
    /// </summary>
    IEnumerator CoGetChest(int rewardNumber)
    {
        getchest = true;
        yield return new WaitForFixedUpdate();

        for (int i = 0; i < Chests.Count; i++)
        {
            Chests[i].SetActive(false);
            BoardInfo[i].SetActive(false);
        }

        chest = Chests[rewardNumber];
        animChest = chest.transform.GetChild(0).GetComponent<Animator>();

        Chests[rewardNumber].SetActive(true);
        BoardInfo[rewardNumber].SetActive(true);

        reward = Chests[rewardNumber].transform.GetChild(0).GetChild(1).gameObject;

        board.SetActive(true);


        EventSyst.SetActive(false);
        menucam.enabled = false;

        // For the daily chest, PriceType 2 sends OpenChest down the reward path and RewardType 0
        // makes GetMoney pay RewardQuantity gold. Example: with 7 claims taken, limit caps at 5
        // and the sixth list entry is paid.
        if (rewardNumber == 12)
        {
            int limit = data.numberOfDailyRewardGot;

            if (limit > 5)
            {
                limit = 5;
            }

            RewardQuantity = data.ListOfDailyRewards[limit];
            PriceType = 2;
            RewardType = 0;
        }

        // For other reward numbers, OpenChest uses whatever Price, PriceType and RewardType are
        // already set.
        OpenChest();

        getchest = false;

        if (rewardNumber == 12)
        {
            data.numberOfDailyRewardGot++;

            dailyBoard.SetActive(false);

            // The next claim time is 00:00:00 on the following day, built with the same digit
            // layout as LastLogin so the two compare directly.
            data.nextDailyReward = GetDateAsInt(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day + 1, 0, 0, 0);
            data.Save();
        }
    }

    /// <summary>
    /// Packs a time into decimal digits: the year, then two digits each for month, day, hour,
    /// minute and second, so a larger stamp is a later time. Example: hour 9, minute 5, second 7
    /// add 90000 + 500 + 7 = 90507. The first literal is a long, so the year product is computed in
    /// 64 bits.
    /// </summary>
    long GetDateAsInt(int year, int month, int day, int hour, int minute, int second) // Get time in int
    {
        return year * 10000000000 + month * 100000000 + day * 1000000 + hour * 10000 + minute * 100 + second;
    }

    /// <summary>
    /// Reads taps in three phases. On the board before opening, taps press buttons or close it.
    /// While the chest is shown and waiting, taps count toward Rumble. Once the reward is shown,
    /// taps roll again, equip or close. A short rightward raycast from the tap point on uiMask
    /// serves as the pick test in every phase.
    /// </summary>
    void Update()
    {
        if (board.activeSelf == true || dailyBoard.activeSelf == true)
        {
            // A press on empty space closes the board, except during the tutorial. A press on a
            // button only shows the pressed sprite, and the action waits for the release.
            if (Input.GetMouseButtonDown(0) && chestReady == false)
            {
                RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);
                if (!hit)
                {
                    if (TriangleTuto.activeSelf == false)
                    {
                        StartCoroutine(CloseBoard());
                    }
                }
                else if (hit.transform.tag == "Button")
                {
                    if (hit.transform.gameObject == button)
                    {
                        button.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton_pressed;
                        pressed = true;
                    }
                    else if (hit.transform.gameObject == dailyButton && dailyButton.GetComponent<SpriteRenderer>().color == Color.white)
                    {
                        // The daily button only reacts when CheckDailyReward has left it exactly
                        // white.
                        dailyButton.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton_pressed;
                        pressed = true;
                    }
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);
                // The action fires only if the press started on a button and the release lands on
                // the buy or daily button; dragging off cancels it.
                if (hit && pressed == true)
                {
                    if (hit.transform.tag == "Button" && hit.transform.gameObject == button)
                    {
                        // OpenChest itself checks price and type, and plays the wrong-button sound
                        // if the chest cannot be opened.
                        OpenChest();

                        // Opening the chest ends the tutorial and makes the tutorial buttons
                        // interactive again.
                        if (TriangleTuto.activeSelf == true)
                        {
                            TriangleTuto.SetActive(false);

                            for (int i = 0; i < buttonTuto.Count; i++)
                            {
                                buttonTuto[i].interactable = true;
                            }
                        }
                    }
                    else if (hit.transform.tag == "Button" && hit.transform.gameObject == dailyButton)
                    {
                        // Starts rewarded video 0 instead of opening a chest; the daily chest is
                        // not opened here.
                        advertScript.PlayRewardedVideo(0);
                    }
                }

                // Both buttons get their normal sprite back on every release, whatever was hit.
                button.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton;
                dailyButton.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton;
                pressed = false;
            }

            if (Input.GetKeyDown(KeyCode.Escape) && chestReady == false)
            {
                StartCoroutine(CloseBoard());
            }
        }

        // While MultiplierReward is above 1, each press rolls another character or weapon and
        // restarts the reveal. Otherwise a press on anything but a button closes the board, and a
        // press on a button shows its pressed sprite.
        if (Input.GetMouseButtonDown(0) && rewardGot == true)
        {
            RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);

            if (MultiplierReward > 1)
            {
                UnlockCharaWeapon();

                // Turning these off and on again re-runs their enable-time behaviour, so the
                // reveal plays again for the new roll.
                chest.transform.GetChild(2).gameObject.SetActive(false);
                chest.transform.GetChild(2).gameObject.SetActive(true);

                reward.SetActive(false);
                reward.SetActive(true);

                // Example: MultiplierReward 3 gives two extra rolls here, 3 to 2 and 2 to 1, so
                // three in total with OpenChest's roll.
                MultiplierReward = MultiplierReward - 1;

                if (PriceType == 0)
                {
                    if (CharaOrWeapon > 0.5f)
                    {
                        menuSounds.PlayRewardSound(0);
                    }
                    else
                    {
                        menuSounds.PlayRewardSound(1);
                    }                   
                }
            }
            else
            {
                if (!hit)
                {
                    StartCoroutine(CloseBoard());
                }
                else if (hit)
                {
                    if (hit.transform.tag != "Button")
                    {
                        StartCoroutine(CloseBoard());
                    }
                    else
                    {
                        hit.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton_pressed;
                    }
                }
            }
        }
        else if (Input.GetMouseButtonUp(0) && rewardGot == true)
        {
            // A release on a button equips the rolled item: CharaOrWeapon is exactly 1 for a
            // character or 0 for a weapon after a roll, and allNum is its index. The board then
            // closes.
            RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);
            if (hit)
            {
                if (hit.transform.tag == "Button")
                {
                    if (CharaOrWeapon == 1)
                    {
                        unlockCharaScript.CharacterButton(allNum);
                        CharaNotif.SetActive(false);
                        SendCharacterSelected(allNum);
                    }
                    else
                    {
                        unlockCharaScript.WeaponButton(allNum);
                        CharaNotif.SetActive(false);
                        SendWeaponSelected(allNum);
                    }

                    EquipButton.SetActive(false);

                    hit.transform.GetComponent<SpriteRenderer>().sprite = sprtbutton;
                    StartCoroutine(CloseBoard());
                }
            }
        }

        // Eases the chest 10% of the way toward chestTarget each frame while an opening is in
        // progress.
        if (chest.transform.position != chestTarget && transform.localScale != Chestscale && gothere == true)
        {
            // Each frame covers 10% of the remaining gap, so after 10 frames about 0.9^10, roughly
            // 35%, of the distance is left.
            chest.transform.localScale = Vector3.Lerp(chest.transform.localScale, Chestscale, 0.1f);
            chest.transform.position = Vector3.Lerp(chest.transform.position, chestTarget, 0.1f);
        }

        // Each press while the chest waits starts a Rumble, at most 7 in all until CloseBoard
        // resets the count.
        if (Input.GetMouseButtonDown(0) && chestReady == true)
        {
            if (numberRumble <= 6)
            {
                numberRumble++;

                StartCoroutine(Rumble());
            }
        }
    }

    /// <summary>
    /// Waits until the board closes, then refreshes the gold label from data.Gold and pulses it, so
    /// a duplicate payout appears only after the reveal.
    /// </summary>
    IEnumerator DuplicateMoney()
    {
        while (board.activeSelf == true)
        {
            yield return null;
        }

        Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
        Animator goldTextAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();
        goldText.text = data.Gold.ToString();
        goldTextAnim.SetTrigger("Pulse");
    }

    /// <summary>
    /// Fills Noduplicate with list minus the values in remove. List.Remove drops only the first
    /// match per value, so repeats in list partly survive: list {3, 5, 5, 8} with remove {5, 8}
    /// leaves {3, 5}. Values in remove that are not in list are ignored, and an empty result tells
    /// the caller that this pool has nothing unowned left.
    /// </summary>
    void NoDuplicateFCT(List<int> list, List<int> remove)
    {
        Noduplicate.Clear();

        for (int i = 0; i < list.Count; i++)
        {
            Noduplicate.Add(list[i]);
        }

        for (int i = 0; i < remove.Count; i++)
        {
            Noduplicate.Remove(remove[i]);
        }
    }

    /// <summary>
    /// Rolls one character or weapon and applies it. A coin flip picks character or weapon, rand
    /// against the chance thresholds picks rarity, and fallback chains look for a pool with unowned
    /// items. It then sets up the reveal, pays gold for duplicates, calls
    /// unlockCharaScript.UnlockCharaWeapon, counts the chest, sends analytics and saves. The rarity
    /// shown is carried by the colour painted on the chest sprite.
    /// </summary>
    void UnlockCharaWeapon()
    {
        CharaOrWeapon = Random.value;

        // Until the first character chest has been opened, the roll is forced to a character.
        if (data.FirstCharaChest == false)
        {
            CharaOrWeapon = 1;
        }

        float rand = Random.value;

        if (CharaOrWeapon > 0.5f) // CHARACTERS
        {
            CharaOrWeapon = 1;

            if (rand < chanceCommon) // COMMON
            {
                // Common and epic rolls avoid duplicates during the first 15 chests, or when the
                // matching duplicate counter is at least 1. The counter is then reset and goes up
                // each time a duplicate is paid below. After 15 chests, common rolls therefore
                // draw from the whole pool until one gives a duplicate, and the next common roll
                // draws only unowned items.
                if (PlayerPrefs.GetInt("CommonDuplicate") >= 1 || data.numberOfChestsOpened < 15)
                {
                    PlayerPrefs.SetInt("CommonDuplicate", 0);

                    NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
                    CharaOrWeapon = 1;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;

                    // Common characters fall back to unowned common weapons; if those are gone
                    // too, any common character is drawn, owned or not.
                    if (Noduplicate.Count == 0) // Sans doublon dans PlayerData ET dans CharactersCommon
                    {
                        NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
                        CharaOrWeapon = 0;
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                    }

                    if (Noduplicate.Count == 0) // Sans doublon dans PlayerData mais avec doublons dans CharactersCommon
                    {
                        CharaOrWeapon = 1;
                        rdm = UnityEngine.Random.Range(0, CharactersCommon.Count);
                        allNum = CharactersCommon[rdm];
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                    }
                    else
                    {
                        rdm = UnityEngine.Random.Range(0, Noduplicate.Count);
                        allNum = Noduplicate[rdm];
                    }
                }
                else
                {
                    rdm = UnityEngine.Random.Range(0, CharactersCommon.Count);
                    allNum = CharactersCommon[rdm];
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                }
            }
            else if (rand < chanceEpic) // EPIC
            {
                // Fallback order: unowned epic characters, epic weapons, common characters and
                // common weapons, then any epic character, owned or not.
                if (PlayerPrefs.GetInt("EpicDuplicate") >= 1 || data.numberOfChestsOpened < 15)
                {
                    PlayerPrefs.SetInt("EpicDuplicate", 0);

                    NoDuplicateFCT(CharactersEpic, data.NumbCharaUnlocked);
                    CharaOrWeapon = 1;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;

                    if (Noduplicate.Count == 0) // Sans doublon dans PlayerData ET dans CharactersEpic
                    {
                        NoDuplicateFCT(WeaponsEpic, data.NumbWeaponUnlocked);
                        CharaOrWeapon = 0;
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                    }

                    if (Noduplicate.Count == 0)
                    {
                        NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
                        CharaOrWeapon = 1;
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                    }

                    if (Noduplicate.Count == 0)
                    {
                        NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
                        CharaOrWeapon = 0;
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                    }

                    if (Noduplicate.Count == 0) // Sans doublon dans PlayerData mais avec doublons dans CharactersEpic
                    {
                        CharaOrWeapon = 1;
                        rdm = UnityEngine.Random.Range(0, CharactersEpic.Count);
                        allNum = CharactersEpic[rdm];
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                    }
                    else
                    {
                        rdm = UnityEngine.Random.Range(0, Noduplicate.Count);
                        allNum = Noduplicate[rdm];
                    }
                }
                else
                {
                    rdm = UnityEngine.Random.Range(0, CharactersEpic.Count);
                    allNum = CharactersEpic[rdm];
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                }
            }
            else // LEGENDARY
            {
                // Legendary rolls always avoid duplicates, falling back through legendary weapons,
                // epic characters, epic weapons, common characters and common weapons before
                // allowing any legendary character.
                NoDuplicateFCT(CharactersLegendary, data.NumbCharaUnlocked);
                chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(WeaponsLegendary, data.NumbWeaponUnlocked);
                    CharaOrWeapon = 0;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;
                }

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(CharactersEpic, data.NumbCharaUnlocked);
                    CharaOrWeapon = 1;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                }

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(WeaponsEpic, data.NumbWeaponUnlocked);
                    CharaOrWeapon = 0;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                }

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
                    CharaOrWeapon = 1;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                }

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
                    CharaOrWeapon = 0;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                }

                // When every pool is unlocked, a legendary character comes again as a duplicate.
                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(CharactersLegendary, new List<int>());
                    CharaOrWeapon = 1;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;
                }

                // Noduplicate is non-empty here as long as CharactersLegendary has entries.
                rdm = UnityEngine.Random.Range(0, Noduplicate.Count);
                allNum = Noduplicate[rdm];
            }

            // Marks the first character chest as done so later rolls flip the coin.
            if (data.FirstCharaChest == false)
            {
                data.FirstCharaChest = true;
                data.Save();
            }

            unlockCharaScript.UnlockNumber = allNum;
        }
        else // ARMES
		{
            // The weapon side mirrors the character side, with the weapon pool of each rarity
            // tried first.
            CharaOrWeapon = 0;

            if (rand < chanceCommon) // COMMON
            {
                // Same duplicate rule as for characters, sharing the same counters.
                if (PlayerPrefs.GetInt("CommonDuplicate") >= 1 || data.numberOfChestsOpened < 15)
                {
                    PlayerPrefs.SetInt("CommonDuplicate", 0);

                    NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
                    CharaOrWeapon = 0;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;

                    if (Noduplicate.Count == 0) // Sans doublon dans PlayerData ET dans WeaponsCommon
                    {
                        NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
                        CharaOrWeapon = 1;
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                    }

                    // When both common pools are exhausted, any common weapon is drawn, owned or
                    // not.
                    if (Noduplicate.Count == 0)
                    {
                        CharaOrWeapon = 0;
                        rdm = UnityEngine.Random.Range(0, WeaponsCommon.Count);
                        allNum = WeaponsCommon[rdm];
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                    }
                    else
                    {
                        rdm = UnityEngine.Random.Range(0, Noduplicate.Count);
                        allNum = Noduplicate[rdm];
                    }
                }
                else
                {
                    rdm = UnityEngine.Random.Range(0, WeaponsCommon.Count);
                    allNum = WeaponsCommon[rdm];
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                }

            }
            else if (rand < chanceEpic) // EPIC
            {
                // Fallback order: unowned epic weapons, epic characters, common weapons and common
                // characters, then any epic weapon, owned or not.
                if (PlayerPrefs.GetInt("EpicDuplicate") >= 1 || data.numberOfChestsOpened < 15)
                {
                    PlayerPrefs.SetInt("EpicDuplicate", 0);

                    NoDuplicateFCT(WeaponsEpic, data.NumbWeaponUnlocked);
                    CharaOrWeapon = 0;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;

                    if (Noduplicate.Count == 0) // Sans doublon dans PlayerData ET dans WeaponsEpic
                    {
                        NoDuplicateFCT(CharactersEpic, data.NumbCharaUnlocked);
                        CharaOrWeapon = 1;
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                    }

                    if (Noduplicate.Count == 0)
                    {
                        NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked);
                        CharaOrWeapon = 0;
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                    }

                    if (Noduplicate.Count == 0)
                    {
                        NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
                        CharaOrWeapon = 1;
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                    }

                    if (Noduplicate.Count == 0)
                    {
                        CharaOrWeapon = 0;
                        rdm = UnityEngine.Random.Range(0, WeaponsEpic.Count);
                        allNum = WeaponsEpic[rdm];
                        chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                    }
                    else
                    {
                        rdm = UnityEngine.Random.Range(0, Noduplicate.Count);
                        allNum = Noduplicate[rdm];
                    }
                }
                else
                {
                    rdm = UnityEngine.Random.Range(0, WeaponsEpic.Count);
                    allNum = WeaponsEpic[rdm];
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                }
            }
            else // LEGENDARY
            {
                // Fallback order: legendary weapons, legendary characters, epic weapons, epic
                // characters, common weapons and common characters, then any legendary weapon.
                NoDuplicateFCT(WeaponsLegendary, data.NumbWeaponUnlocked);
                chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(CharactersLegendary, data.NumbCharaUnlocked);
                    CharaOrWeapon = 1;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;
                }

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(WeaponsEpic, data.NumbWeaponUnlocked);
                    CharaOrWeapon = 0;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                }

                if (Noduplicate.Count == 0) // Sans doublon dans PlayerData ET dans WeaponsEpic
                {
                    NoDuplicateFCT(CharactersEpic, data.NumbCharaUnlocked);
                    CharaOrWeapon = 1;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = EpicColor;
                }

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(WeaponsCommon, data.NumbWeaponUnlocked); 
                    CharaOrWeapon = 0;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                }

                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(CharactersCommon, data.NumbCharaUnlocked);
                    CharaOrWeapon = 1;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = CommonColor;
                }

                // When every pool is unlocked, a legendary weapon comes again as a duplicate.
                if (Noduplicate.Count == 0)
                {
                    NoDuplicateFCT(WeaponsLegendary, new List<int>());
                    CharaOrWeapon = 0;
                    chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = LegendaryColor;
                }

                rdm = UnityEngine.Random.Range(0, Noduplicate.Count);
                allNum = Noduplicate[rdm];
            }

            // Set early for weapons; the block after the reveal sets it again from the final
            // CharaOrWeapon, since a fallback may have switched to a character.
            unlockCharaScript.charaWeaponNumber = 1;
            unlockCharaScript.UnlockNumber = allNum;
        }

        // Ownership is read before unlockCharaScript.UnlockCharaWeapon runs below, so it reflects
        // ownership before this roll.
        if (CharaOrWeapon > 0.5f) // CHARACTERS
        {
            if (data.CharactersUnlocked[allNum] == false) // Doesn't have the character (not already in cpa)
            {
                // Child 0 of this holder is the new-item panel and child 1 the duplicate panel;
                // exactly one of them is shown.
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);

                Color chestColor = chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color;
                TextMeshProUGUI Rarity = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();

                // The rarity label is recovered from the sprite colour set above; a colour that
                // matches none leaves the label as it was.
                if(chestColor == CommonColor)
				{
                    Rarity.text = Language.Get("COMMON");
                    Rarity.color = CommonColor;
                }
                else if (chestColor == EpicColor)
                {
                    Rarity.text = Language.Get("EPIC");
                    Rarity.color = EpicColor;
                }
                else if (chestColor == LegendaryColor)
                {
                    Rarity.text = Language.Get("LEGENDARY");
                    Rarity.color = LegendaryColor;
                }

                // CharaNotif marks a new item; equipping it from the reward screen in Update turns
                // it off.
                CharaNotif.SetActive(true);
            }
            else // Already got it
            {
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);

                int doubleReward;

                // The payout tests the original rand, not the pool finally used. A common roll
                // pays 250 and bumps CommonDuplicate, while epic and legendary rolls both pay 500
                // and bump EpicDuplicate.
                if (rand < chanceCommon) // Common - 250
                {
                    doubleReward = 250;
                    PlayerPrefs.SetInt("CommonDuplicate", PlayerPrefs.GetInt("CommonDuplicate") + 1);
                }
                else // Epic - 500
                {
                    doubleReward = 500;
                    PlayerPrefs.SetInt("EpicDuplicate", PlayerPrefs.GetInt("EpicDuplicate") + 1);
                }

                // Gold is added now, but the label only updates after the board closes, through
                // DuplicateMoney.
                data.EarnGold(doubleReward);

                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = "x" + doubleReward.ToString();

                StartCoroutine(DuplicateMoney());              
            }
        }
        else // WEAPONS
        {
            if (data.WeaponUnlocked[allNum] == false) // Doesn't have the weapon
            {
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);

                Color chestColor = chest.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.GetComponent<SpriteRenderer>().color;
                TextMeshProUGUI Rarity = chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();

                if (chestColor == CommonColor)
                {
                    Rarity.text = Language.Get("COMMON");
                    Rarity.color = CommonColor;
                }
                else if (chestColor == EpicColor)
                {
                    Rarity.text = Language.Get("EPIC");
                    Rarity.color = EpicColor;
                }
                else if (chestColor == LegendaryColor)
                {
                    Rarity.text = Language.Get("LEGENDARY");
                    Rarity.color = LegendaryColor;
                }

                CharaNotif.SetActive(true);
            }
            else // Already got it
            {

                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);

                int doubleReward;

                if (rand < chanceCommon) // Common - 250
                {
                    doubleReward = 250;
                    PlayerPrefs.SetInt("CommonDuplicate", PlayerPrefs.GetInt("CommonDuplicate") + 1);
                }
                else // Epic - 500
                {
                    doubleReward = 500;
                    PlayerPrefs.SetInt("EpicDuplicate", PlayerPrefs.GetInt("EpicDuplicate") + 1);
                }

                data.EarnGold(doubleReward);

                chest.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = "x" + doubleReward.ToString();

                StartCoroutine(DuplicateMoney());              
            }
        }

        // The final type decides which unlock and which analytics event follow, after any fallback
        // has switched type.
        if (CharaOrWeapon > 0.5f) // CHARACTERS
        {
            unlockCharaScript.charaWeaponNumber = 0;
        }
        else // WEAPONS
        {
            unlockCharaScript.charaWeaponNumber = 1;

        }

        // Called for duplicates too, with the same index.
        unlockCharaScript.UnlockCharaWeapon(unlockCharaScript.charaWeaponNumber, allNum);

        // Counts toward the 15-chest duplicate-protection window used above.
        data.numberOfChestsOpened++;

        if (unlockCharaScript.charaWeaponNumber == 0)
		{
            SendCharacterUnlockEvent(allNum, Price);
        }
		else
		{
            SendWeaponUnlockEvent(allNum, Price);
        }

        data.Save();
    }

    /// <summary>
    /// Sends the roll as a Unity Analytics custom event and, when the Facebook SDK is initialized,
    /// as a Facebook app event with the same name and parameters; nothing goes to Facebook before
    /// initialization.
    /// </summary>
    void SendCharacterUnlockEvent(int character, int price)
    {
        string event_name = "Character_gacha_shop";
        Analytics.CustomEvent(event_name, new Dictionary<string, object>
        {
            { "Character", character },
            { "Price", price}
        });

        if (FB.IsInitialized)
        {
            FB.LogAppEvent(
            event_name,
            null,
            new Dictionary<string, object>
            {
                { "Character", character },
                { "Price", price}
            }
            );
        }
    }

    /// <summary>
    /// Same pair of events for a weapon roll.
    /// </summary>
    void SendWeaponUnlockEvent(int weapon, int price)
    {
        string event_name = "Weapon_gacha_shop";
        Analytics.CustomEvent(event_name, new Dictionary<string, object>
        {
            { "Weapon", weapon },
            { "Price", price }
        });

        if (FB.IsInitialized)
        {
            FB.LogAppEvent(
            event_name,
            null,
            new Dictionary<string, object>
            {
                { "Weapon", weapon },
                { "Price", price}
            }
            );
        }
    }

    /// <summary>
    /// Logged when a rolled character is equipped from the reward screen.
    /// </summary>
    void SendCharacterSelected(int character)
    {
        string event_name = "Character_equip";
        Analytics.CustomEvent(event_name, new Dictionary<string, object>
        {
            { "Character", character }
        });

        if (FB.IsInitialized)
        {
            FB.LogAppEvent(
            event_name,
            null,
            new Dictionary<string, object>
            {
                { "Character", character }
            }
            );
        }
    }

    /// <summary>
    /// Logged when a rolled weapon is equipped from the reward screen.
    /// </summary>
    void SendWeaponSelected(int weapon)
    {
        string event_name = "Weapon_equip";
        Analytics.CustomEvent(event_name, new Dictionary<string, object>
        {
            { "Weapon", weapon }
        });

        if (FB.IsInitialized)
        {
            FB.LogAppEvent(
            event_name,
            null,
            new Dictionary<string, object>
            {
                { "Weapon", weapon }
            }
            );
        }
    }

    /// <summary>
    /// Pays a reward chest. RewardType 0 adds RewardQuantity gold and saves at once, but refreshes
    /// the gold label only after the board and the achievement gradient are both hidden. RewardType
    /// 1, like any other value, pays nothing here.
    /// </summary>
    IEnumerator GetMoney()
    {
        if(RewardType == 1) // Achievements
        {
            
        }
        else if (RewardType == 0) // Money
        {
            Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
            Animator goldTextAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();

            data.EarnGold(RewardQuantity);
            data.Save();

            yield return new WaitForSeconds(0.01f);

            while (board.activeSelf == true || gradientAchievement.activeSelf == true)
            {
                yield return null;
            }

            goldText.text = data.Gold.ToString();
            goldTextAnim.SetTrigger("Pulse");
        }
    }

    /// <summary>
    /// Opens a chest object passed in from outside the board list on the reward path, with
    /// PriceType 2 and the given reward. It disables input like the board does, and the achievement
    /// flag makes CloseBoard put this chest back into its small layout.
    /// </summary>
    public void OpenSpecificChest(int rewardType, int rewardQuantity, GameObject chestToOpen)
    {
        achievement = true;

        RewardType = rewardType;
        RewardQuantity = rewardQuantity;
        PriceType = 2;

        chest = chestToOpen;
        animChest = chest.transform.GetChild(0).GetComponent<Animator>();
        reward = chest.transform.GetChild(0).GetChild(1).gameObject;

        menucam.enabled = false;
        EventSyst.SetActive(false);

        OpenChest();
    }

    /// <summary>
    /// Starts an opening when allowed and otherwise plays the wrong-button sound. A gold chest
    /// needs PriceType 0, enough gold and AllCharaWeaponAreBought false; it spends Price, refreshes
    /// the label, saves and rolls at once, so the result is fixed before the first tap. A reward
    /// chest (PriceType 2) grants its reward through GetMoney. Both hide the board's first child,
    /// show the chest's second child and start the chest's move toward the camera. PriceType 1 gets
    /// the wrong-button sound.
    /// </summary>
    void OpenChest()
    {
        if (PriceType == 0 && data.Gold >= Price && AllCharaWeaponAreBought == false)
        {
            GradientChestOpening.SetActive(true);
            menuSounds.PlayUnlockLowSound();
            menuSounds.PlayHalo();

            Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
            Animator goldTextAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();

            data.SpendGold(Price);
            goldText.text = data.Gold.ToString();
            goldTextAnim.SetTrigger("Pulse");

            data.Save();

            UnlockCharaWeapon();

            board.transform.GetChild(0).gameObject.SetActive(false);
            chest.transform.GetChild(1).gameObject.SetActive(true);

            // The target is 50 units in front of the camera on the z axis; Update eases the chest
            // there.
            chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y, cam.transform.position.z + 50);
            gothere = true;
            chestReady = true;
        }
         
        else if (PriceType == 2) // Gem or other
        {
            menuSounds.PlayUnlockSound();
            menuSounds.PlayHalo();
            StartCoroutine(GetMoney());

            board.transform.GetChild(0).gameObject.SetActive(false);
            chest.transform.GetChild(1).gameObject.SetActive(true);

            // Reward chests stop one unit higher than gold chests; Rumble uses the same offsets.
            chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y + 1, cam.transform.position.z + 50);
            gothere = true;
            chestReady = true;
        }
        else
        {
            menuSounds.PlayWrongButtonSound();
        }
    }

    /// <summary>
    /// Plays the opening on the first tap. Gold chests show the equip button, and the open trigger
    /// fires. After 0.5 s the chest's second child gives way to its third and the screen shakes.
    /// After 0.1 s more the reward appears with a sound chosen by chest type, and 0.3 s later
    /// rewardGot starts the reward phase in Update. The other branch shakes the chest around
    /// chestTarget, then snaps it back.
    /// </summary>
    IEnumerator Rumble()
    {
        if (numberRumble == 1)
        {
            if (PriceType == 0)
            {
                // The equip button is only for rolled items, so reward chests never show it.
                EquipButton.SetActive(true);
                EquipButton.GetComponent<SpriteRenderer>().sprite = sprtbutton;
            }

            menuSounds.PlayOpenSound();
            menuSounds.StopLoop();

            animChest.SetTrigger("Open");
            yield return new WaitForSeconds(0.5f);

            chest.transform.GetChild(1).gameObject.SetActive(false);
            chest.transform.GetChild(2).gameObject.SetActive(true);

            cam.GetComponent<MenuCamera>().StartScreenShake(0.1f, 0.1f);

            yield return new WaitForSeconds(0.1f);

            reward.SetActive(true);

            if (PriceType == 1 || PriceType == 2)
            {
                menuSounds.PlayRewardSound(2);
            }
            else if (PriceType == 0)
			{
                if (CharaOrWeapon > 0.5f)
                {
                    menuSounds.PlayRewardSound(0);
                }
                else
                {
                    menuSounds.PlayRewardSound(1);
                }
            }           

            menucam.enabled = false;

            yield return new WaitForSeconds(0.3f);

            rewardGot = true;

        }
        else if (numberRumble <= 1) // Nombre de rumble reel (avant 6)
        {
            menuSounds.PlayTapSound();

            float elapsed = 0.0f;

            if (PriceType == 2)
            {
                chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y + 1, cam.transform.position.z + 50);
            }
            else
            {
                chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y, cam.transform.position.z + 50);
            }

            // The centre is fixed here so each frame's offset starts from the same point instead
            // of building up.
            Vector3 shakeCentre = chestTarget;

            while (elapsed < duration)
            {

                elapsed += Time.deltaTime;

                float percentComplete = elapsed / duration;
                // The damper keeps full strength for the first 75% of duration, then fades
                // linearly: at 87.5% it is 1 - (3.5 - 3) = 0.5, and at 100% it is 0.
                float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

                // map noise to [-1, 1]
                float x = Random.value * 2.0f - 1.0f;
                float y = Random.value * 2.0f - 1.0f;
                x *= magnitude * damper;
                y *= magnitude * damper;

                chest.transform.position = new Vector3(shakeCentre.x + x, shakeCentre.y + y, shakeCentre.z);

                yield return null;
            }

            yield return new WaitForSeconds(0.3f);

            // Snapping to chestTarget removes the last random offset.
            chest.transform.position = chestTarget;
        }
    }

    /// <summary>
    /// Re-checks unlocks and the daily reward and plays the cancel sound. After 0.1 s it clears all
    /// phase flags and the tap count and puts the current chest back at its board scale and
    /// position, with its first child white and its third child hidden. It then closes both boards
    /// and returns input to the event system and the menu camera.
    /// </summary>
    IEnumerator CloseBoard()
    {
        StartCoroutine(CheckAvailability());
        CheckDailyReward();

        menuSounds.PlayCancelSound();
        yield return new WaitForSeconds(0.1f);

        GradientChestOpening.SetActive(false);
        gothere = false;
        chestReady = false;
        rewardGot = false;
        numberRumble = 0;
        // Fixed board layout for the chest, restoring the scale and position that Update's easing
        // changed during the opening.
        chest.transform.localScale = new Vector3(0.428f, 0.428f, 1f);
        chest.transform.localPosition = new Vector3(0f, 0.425f, 1f);
        chest.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
        chest.transform.GetChild(2).gameObject.SetActive(false);

        board.transform.GetChild(0).gameObject.SetActive(true);
        reward.SetActive(false);
        board.SetActive(false);
        dailyBoard.SetActive(false);
        EventSyst.SetActive(true);
        menucam.enabled = true;

        // A chest opened through OpenSpecificChest instead gets a smaller scale and moves to its
        // parent's origin. It is drawn on the Default layer at order -1, and the first child of
        // its fourth ancestor is hidden.
        if (achievement == true)
        {
            chest.transform.localScale = new Vector3 (0.21f, 0.21f, 1);
            chest.transform.localPosition = new Vector3(0f, 0f, 1f);
            chest.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingOrder = -1;
            chest.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "Default";

            chest.transform.parent.parent.parent.parent.GetChild(0).gameObject.SetActive(false);

            // Turning the chest off and on re-runs its enable-time behaviour with the restored
            // layout.
            chest.SetActive(false);
            chest.SetActive(true);

            // Cleared so the next board close uses the normal layout.
            achievement = false;
        }
    }
}
